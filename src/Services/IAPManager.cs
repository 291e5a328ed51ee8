using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Fox;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Valdaro.Services
{
	/// <summary>
	/// Unity IAP listener and store service. Status, controller and extensions are static, so every
	/// instance shares one store connection.
	/// </summary>
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	public class IAPManager : Singleton<IAPManager>, IStoreListener, IStoreService, ILogable
	{
		#region Serialized Fields

		[SerializeField]
		private string _productIdPrefix = "com.calteren.valdaro.";

		[SerializeField]
		private bool _autoInitialize = true;

		[UsedImplicitly]
		[SerializeField]
		private LogHelper _logger = LogHelper.CreateDefaults("IAP Manager");

		[SerializeField]
		private ProductLibrary _productLibrary;

		[SerializeField]
		private bool _drawDebugUI;

		#endregion Serialized Fields

		public static IAPStatus Status { get; private set; }

		public ProductLibrary ProductLibrary
		{
			get { return _productLibrary; }
			private set { _productLibrary = value; }
		}

		#region Private Members

		private Action<PurchaseEventArgs> _purchaseCallback;

		private Action<Product, PurchaseFailureReason> _purchaseFailedCallback;

		private static IStoreController _controller;

		private static IExtensionProvider _extensions;

		#endregion Private Members

		public bool IsInitialized
		{
			get { return Status == IAPStatus.Initialized; }
		}

		public event Action InitializationSucceeded;

		public event Action<InitializationFailureReason> InitializationFailed;

		public event Action<string, PurchaseEventArgs> PurchaseSucceeded;

		public event Action<string, Product, PurchaseFailureReason> PurchaseFailed;

		public event Action RestorationCompleted;

		public event Action RestorationFailed;

		public event Action<string, string> OwnedProductConfirmed;

		/// <summary>
		/// Runs once after initialization. Enables the debug overlay only when requested and starts
		/// the service if it is configured to initialize automatically.
		/// </summary>
		[UsedImplicitly]
		private void Start()
		{
			// Turning the component off stops only its per-frame messages, such as the debug
			// overlay.
			enabled = _drawDebugUI;
			// Each Start resets the shared status before any initialization runs.
			Status = IAPStatus.InActive;

			if (_autoInitialize)
			{
				Initialize();
			}
		}

		#region Public Members (including IStore implementation)

		/// <summary>
		/// Initializes the in-app purchase service.
		/// </summary>
		public void Initialize()
		{
			// Only the Initialized state short-circuits. While Initializing or after a failure, a
			// call builds and starts initialization again.
			if (IsInitialized)
			{
				return;
			}

			if (!Application.isEditor)
			{
				_logger.LogDebug("Initializing IAP manager");
			}

			var iapBuilder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

			foreach (var product in ProductLibrary.Products)
			{
				// Store ids are the serialized prefix plus the library id, lower-cased. For
				// example, "Gems" becomes the prefix followed by "gems".
				iapBuilder.AddProduct(GetFormattedId(product.Id), product.Type);
			}

			// The status is set before handing off, so the result later written by OnInitialized
			// or OnInitializeFailed is not overwritten.
			Status = IAPStatus.Initializing;
			UnityPurchasing.Initialize(this, iapBuilder);
		}

		/// <summary>
		/// Raises OwnedProductConfirmed for each library product that is non-consumable and holds a
		/// receipt. Every library product must be in the controller's catalogue, because a missing
		/// one comes back null.
		/// </summary>
		private void CheckForOwnedProducts()
		{
			foreach (var product in ProductLibrary.Products)
			{
				var p = GetProduct(product);

				if (p.hasReceipt && p.definition.type == ProductType.NonConsumable)
				{
					OwnedProductConfirmed.SafeInvoke(GetBaseId(product.Id), p.receipt);
				}
			}
		}

		/// <summary>
		/// Returns null when the controller has no product with the formatted id.
		/// </summary>
		private Product GetProduct(ProductInfo productInfo)
		{
			var prodId = GetFormattedId(productInfo.Id);
			return _controller.products.all.FirstOrDefault(p => p.definition.id == prodId);
		}

		/// <summary>
		/// Makes a purchase of a given product type.
		/// </summary>
		/// <param name="id">The ID of the specified product in the product library.</param>
		/// <param name="callback">A callback which is executed on a successfull purchase.</param>
		/// <param name="failedCallback">A callback which is performed in case of a purchase error.</param>
		/// <exception cref="InvalidOperationException">Throws an error if the id provided does not exist in the service
		/// catalogue.</exception>
		public void BuyProduct(string id, Action<PurchaseEventArgs> callback = null,
			Action<Product, PurchaseFailureReason> failedCallback = null)
		{
			// An empty id logs a warning and returns without running either callback.
			if (string.IsNullOrEmpty(id))
			{
				_logger.LogWarning("Product ID is None, make sure this is not happening in non-dev scenarios.");
				return;
			}

			// Needs a completed initialization, because the controller is only set in
			// OnInitialized.
			var product = _controller.products.WithID(GetFormattedId(id));
			// Only one set of callbacks is kept, so a new purchase replaces those of a pending
			// one.
			_purchaseCallback = callback;
			_purchaseFailedCallback = failedCallback;
			if (product == null)
			{
				throw new InvalidOperationException("Failed to initiate purchas of product with ID: " + id);
			}

			_controller.InitiatePurchase(product);
		}

		/// <summary>
		/// Determines whether the user already owns a non-consumable product.
		/// </summary>
		/// <param name="prodId">The ID of the specified product in the product library.</param>
		/// <returns></returns>
		public bool UserHasProduct(string prodId)
		{
			if (!IsInitialized)
			{
				throw new InvalidOperationException(
					"Trying to test product ownership before the service was initialized.");
			}

			// prodId is looked up exactly as given, without GetFormattedId.
			return _controller.products.WithID(prodId).hasReceipt;
		}

		/// <summary>
		/// Initiates a request to Apple to restore any purchases the user has made previously.
		/// </summary>
		/// <param name="succeeded">A callback which is performed once the restore is completed.</param>
		public void InitiateProductRestore(Action<bool> succeeded)
		{
			// Uses the Apple extension, which is only available after OnInitialized has stored the
			// extensions.
			_extensions.GetExtension<IAppleExtensions>()
				.RestoreTransactions(result =>
				{
					if (result)
					{
						_logger.LogInfo("Restore succeeded.");
						// Receipts are re-scanned so restored non-consumables raise
						// OwnedProductConfirmed before RestorationCompleted.
						CheckForOwnedProducts();
						RestorationCompleted.SafeInvoke();
					}
					else
					{
						_logger.LogError("Failed to restore transactions.");
						RestorationFailed.SafeInvoke();
					}

					// The caller's callback runs last, after whichever event matched the result.
					succeeded.SafeInvoke(result);
				});
		}

		/// <summary>
		/// Returns a properly formatted AppStore or Google Play product id (i.e. with the app's bundle
		/// identifier).
		/// </summary>
		/// <param name="product">The ID of the specified product in the product library.</param>
		/// <returns></returns>
		public string GetFormattedId(string product)
		{
			return (_productIdPrefix + product).ToLower();
		}

		public string GetBaseId(string product)
		{
			// Reverses GetFormattedId: it strips the prefix, matches case-insensitively and
			// returns the library's own casing. First throws when no library product matches.
			var strippedId = product.Replace(_productIdPrefix, string.Empty);
			return _productLibrary.Products.First(p => p.Id.ToLower() == strippedId.ToLower()).Id;
		}

		/// <summary>
		/// Returns the price for a specific product, localized to the user's current region.
		/// </summary>
		/// <param name="id">The ID of the specified product in the product library.</param>
		/// <returns>The localized price of the product. Empty string if failed to lookup product.</returns>
		public string GetLocalizedPrice(string id)
		{
			// Before initialization this returns empty without logging.
			if (_controller == null)
			{
				return string.Empty;
			}

			var product = _controller.products.WithID(GetFormattedId(id));
			if (product != null)
			{
				return product.metadata.localizedPriceString;
			}

			_logger.LogError("The product specified was not found: " + id);
			return string.Empty;
		}

		#endregion Public Members (including IStore implementation)

		#region IStoreListener Members

		public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
		{
			_controller = controller;
			_extensions = extensions;
			// The status is set before the events, so handlers already see IsInitialized as true.
			Status = IAPStatus.Initialized;

			InitializationSucceeded.SafeInvoke();
			CheckForOwnedProducts();
		}

		public void OnInitializeFailed(InitializationFailureReason error)
		{
			_logger.LogError($"The IAP service failed to initialize with the following error: {error}");
			Status = IAPStatus.InitializationFailed;
			InitializationFailed.SafeInvoke(error);
		}

		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
		{
			_logger.LogInfo("IAPManager: Purchase succeeded: {0} ", e.purchasedProduct.definition.id);
			var id = GetFormattedId(e.purchasedProduct.definition.id);
			PurchaseSucceeded.SafeInvoke(id, e);

			_purchaseCallback.SafeInvoke(e);

			// Complete tells Unity IAP that the purchase is finished and should not be delivered
			// again.
			return PurchaseProcessingResult.Complete;
		}

		public void OnPurchaseFailed(Product product, PurchaseFailureReason error)
		{
			_logger.LogError(
				$"The purchase of product {product.definition.id} failed with the following error: {error}");

			// Throws if the failed product is not in the product library.
			var id = GetBaseId(product.definition.id);
			PurchaseFailed.SafeInvoke(id, product, error);
			_purchaseFailedCallback.SafeInvoke(product, error);
		}

		#endregion IStoreListener Members

		#region ILogable Members

		public IEnumerable<ILogContainer> FetchLogContainers(bool autoConfiguredOnly)
		{
			// The log container is handed over, and cleared, only when auto-send is on or the
			// caller asks for every logger.
			if (_logger.AutoSendOnException || !autoConfiguredOnly)
			{
				yield return _logger.GetContainerAndClear();
			}
		}

		#endregion ILogable Members
	}
}
