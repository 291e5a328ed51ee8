/*
 * Drives the coin store screen. Initialize caches the services and shrinks every button, and each
 * Show fills in coin amounts and prices, hides buttons that cannot work offline, bounces them in,
 * and attaches a tap handler chosen by the button's group. Real-money groups buy through the store
 * service behind a loader, the ad group pays out through HandleAdResult, and the social groups
 * open a page and pay on a timer, each crediting AddBalance with the button's ChangeReason. Hide
 * shrinks the buttons to zero for the next Show.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using Fox.UI;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using Valdaro.Visuals;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace Valdaro.UI
{
	public class CoinStorePanel : ScreenBaseOverride
	{
		[UsedImplicitly]
		[SerializeField]
		private List<CoinStoreButton> _coinButtons;
		[UsedImplicitly]
		[SerializeField]
		private GameObject _removeAdsLabel;
		[UsedImplicitly]
		[SerializeField]
		private GameObject _purchaseFX;

		private ICoinManager _coinManager;
		private IFacebookService _facebook;
		private IAdsManager _adsManager;
		private AnalyticsManager _analyticsManager;
		private IStoreService _storeService;
		private ISoundManager _soundManager;
		private IGameManager _gameManager;
		private ValdaroScreenManager _screenManager;

		#region Lifecycle

		/// <summary>
		/// Services are cached once here because Show and the tap handlers rely on them; buttons
		/// start at 1% scale so the first Show's intro tween grows them from almost nothing.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();

			_coinManager = this.GetCoinManager();
			_adsManager = this.GetAdsManager();
			_analyticsManager = this.GetAnalyticsManager();
			_storeService = this.GetStoreService();
			_facebook = this.GetFacebookService();
			_soundManager = this.GetSoundManager();
			_gameManager = this.GetGameManager();
			_screenManager = this.GetScreenManager();

			foreach (var button in _coinButtons)
			{
				button.Button.transform.parent.localScale = new Vector3(0.01f, 0.01f, 0.01f);
				if (button.ParticlesRoot != null)
				{
					button.ParticlesRoot.localScale = new Vector3(0.01f, 0.01f, 0.01f);
				}
			}
		}

		public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
		{
			base.Show(previousPanelResult, theme, isBackNav);

			// When the screen manager reports a ProgressPanel, moving to the last sibling draws
			// this panel above it.
			if (_screenManager.WasShowingScreen<ProgressPanel>())
			{
				transform.SetAsLastSibling();
			}

			_removeAdsLabel.SetActive(!_gameManager.UserStats.AdsDisabled);

			foreach (var button in _coinButtons)
			{
				var coinSetup = _coinManager.GetCoinsForGroup(button.Group);
				// Group separators are forced to commas: cultures that format with a no-break
				// space are patched, so 12345 coins show as 12,345.
				button.CoinsLabel.text = string.Format("{0:n0}", coinSetup.Coins).Replace("\u00A0", ",");

				// A button is swapped for its no-internet placeholder when the device is offline,
				// or when a real-money group has no localized price, so a product without a price
				// is never offered.
				if (Application.internetReachability == NetworkReachability.NotReachable ||
					(button.IsRealMoneyButton && string.IsNullOrEmpty(_storeService.GetLocalizedPrice(coinSetup.StoreId))))
				{
					button.Button.gameObject.SetActive(false);
					button.NoInternetGO.SetActive(true);
				}
				else
				{
					button.Button.gameObject.SetActive(true);
					button.NoInternetGO.SetActive(false);

					if (button.IsRealMoneyButton)
					{
						button.PriceLabel.text = _storeService.GetLocalizedPrice(coinSetup.StoreId);
					}
				}

				// intro anim
				button.Button.transform.parent.DOScale(Vector3.one, 0.75f).SetEase(Ease.OutBounce).SetDelay(0.2f);
				// Buttons grow back from the 1% scale set in Initialize, or zero after Hide, over
				// 0.75 s after a 0.2 s delay.
				if (button.ParticlesRoot != null)
				{
					button.ParticlesRoot.DOScale(Vector3.one, 0.5f).SetDelay(0.2f);
				}

				// disable certain buttons when state is left in a done state
				switch (button.Group)
				{
					// Connect is disabled once logged in and share is usable only while logged in;
					// the one-time bonus groups are disabled once claimed. Only the share case
					// re-enables a button here.
					case CoinPurchaseGroup.FacebookConnect:
						if (_facebook.IsLoggedIn)
						{
							button.Disable();
						}
						break;
					case CoinPurchaseGroup.FacebookShare:
						{
							if (!_facebook.IsLoggedIn)
							{
								button.Disable();
							}
							else
							{
								button.Enable();
							}
							break;
						}
					case CoinPurchaseGroup.WatchAd:
						if (_coinManager.HasClaimedAdsBonus) button.Disable();
						break;
					case CoinPurchaseGroup.InstagramFollow:
						if (_coinManager.HasClaimedInstagramFollowBonus) button.Disable();
						break;
					case CoinPurchaseGroup.FacebookLike:
						if (_coinManager.HasClaimedFacebookLikeBonus) button.Disable();
						break;
				}

				// add corresponding even handler for each button
				CoinStoreButton localButton = button;
				// A handler is attached on every Show; it captures localButton and this Show's
				// coinSetup, so coin amounts and store ids reflect the values read when the panel
				// was opened.
				button.Button.SafeAddListenerWithTap(() => {

					switch (localButton.Group)
				{
					case CoinPurchaseGroup.FacebookConnect:
						// On success FacebookInitSucceeded disables the button and asks for
						// publish permissions; on failure an FbLoginFailed error is raised.
						_facebook.Init(() => FacebookInitSucceeded(localButton), () =>
						{
							this.HandleError(ErrorCode.FbLoginFailed);
						});
						break;
					case CoinPurchaseGroup.FacebookShare:
						{
							Debug.LogWarning("Facebook share not implemented yet");
							break;
						}
					case CoinPurchaseGroup.WatchAd:
						{
							_adsManager.ShowAd(null, (relatedSession, result) => HandleAdResult(localButton, coinSetup, relatedSession, result), true);
							break;
						}
					case CoinPurchaseGroup.InstagramFollow:
						{
							Application.OpenURL("http://instagram.com/samplegamepage");
							// The button is disabled at once and coins, sound, effect and
							// analytics follow on a one-second timer after the page opens.
							localButton.Disable();
							Delay(1f, () => {
								PlaySfx();
								PlayFX(localButton.Button.transform);
								_coinManager.AddBalance(coinSetup.Coins, localButton.ChangeReason);
								_analyticsManager.ReportInstagramFollow(coinSetup.Coins);
							});
							break;
						}
					case CoinPurchaseGroup.FacebookLike:
						{
							Application.OpenURL("http://facebook.com/samplegamepage");
							localButton.Disable();
							Delay(1f, () => {
								PlaySfx();
								PlayFX(localButton.Button.transform);
								_coinManager.AddBalance(coinSetup.Coins, localButton.ChangeReason);
								_analyticsManager.ReportFacebookLike(coinSetup.Coins);
							});
							break;
						}
					default:
						{
							// Remaining groups are real-money products: the button stays disabled
							// and a loader shows until the store reports success or failure, and
							// both callbacks re-enable it and hide the loader.
							localButton.Disable();
							_screenManager.ShowValdaroLoader(false, 0.5f);
							_storeService.BuyProduct(
								coinSetup.StoreId,
    							success => {
									localButton.Enable();
									_screenManager.HideValdaroLoader(false, 0.3f);
									Debug.Log("reason was: " + localButton.ChangeReason);
									// Any successful coin purchase also turns ads off and hides
									// the remove-ads label.
									_gameManager.DisableAds();
									_removeAdsLabel.SetActive(false);
									PlayFX(button.ParticlesRoot);
									// Coins are credited one second after the particle effect
									// starts, so the balance count-up follows the burst.
									Delay(1f, () => 
									{
										_coinManager.AddBalance(coinSetup.Coins, localButton.ChangeReason);
										_analyticsManager.ReportCoinPurchase(coinSetup.Coins);
										PlaySfx();
									});
								},
    							(product, reason) => {
									localButton.Enable();
									_screenManager.HideValdaroLoader(false, 0.3f);
								}
							);
							break;
						}
				}

				});
			}
		}

		private void HandleAdResult(CoinStoreButton coinBtn, CoinGroupSetup setup, IStageSession session, ShowResult result)
		{
			// Only a finished ad pays and disables the button; any other result leaves it enabled
			// and shows a failure popup.
			if (result == ShowResult.Finished)
			{
				PlaySfx();
				PlayFX(coinBtn.Button.transform);
				_coinManager.AddBalance(setup.Coins, coinBtn.ChangeReason);
				coinBtn.Disable();
				_analyticsManager.ReportAdWatchForCoins(setup.Coins);
			}
			else
			{
				GenericPopup popup = _screenManager.ShowPopup<GenericPopup>();
				popup.Init(
						ScriptLocalization.Popups.AdsFailedHead,
						ScriptLocalization.Popups.AdsTFailedext,
						null,
						ScriptLocalization.Popups.IAPSuccessButton
				);
			}
		}

		private void PlaySfx()
		{
			// The count-up clip is cut after 0.82 s and replaced by the closing clip; the returned
			// handle is checked for null before it is stopped.
			var countUpSfx = _soundManager.PlayClip("CoinCountUp");

			Delay(0.82f, () =>
			{
				if (countUpSfx != null)
				{
					countUpSfx.Stop();
				}
				_soundManager.PlayClip("CoinCountUpEnd");
			});
		}

		private void PlayFX(Transform t)
		{
			if (_purchaseFX == null) return;

			// Parented without keeping world position, so the local offset below places the effect
			// 160 units above the target's origin and 1 unit along z.
			var fx = Instantiate(_purchaseFX, t, false);
			fx.AddComponent<ParticleSystemDestroyer>();
			fx.transform.localPosition = new Vector3(0f, 160f, 1f);
		}

		public override void Hide(bool wasBack)
		{
			base.Hide(wasBack);

			foreach (var button in _coinButtons)
			{
				button.Button.transform.parent.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InSine);
				if (button.ParticlesRoot != null)
				{
					button.ParticlesRoot.DOScale(Vector3.zero, 0.3f);
				}
			}
		}

		#endregion

		private void FacebookInitSucceeded(CoinStoreButton storeButton)
		{
			storeButton.Disable();
			_facebook.AskForPublishPermissions();
		}


		[Serializable]
		public class CoinStoreButton
		{
			[UsedImplicitly]
			[SerializeField]
			private CoinPurchaseGroup _group;
			[UsedImplicitly]
			[SerializeField]
			private TextMeshProUGUI _currencyLabel;
			[UsedImplicitly]
			[SerializeField]
			private TextMeshProUGUI _priceLabel;
			[UsedImplicitly]
			[SerializeField]
			private TextMeshProUGUI _coinsLabel;
			[UsedImplicitly]
			[SerializeField]
			private Button _button;
			[UsedImplicitly]
			[SerializeField]
			private Transform _particlesRoot;
			[UsedImplicitly]
			[SerializeField]
			private GameObject _noInternetGO;

			public Button Button { get { return _button; } }
			public TextMeshProUGUI CoinsLabel { get { return _coinsLabel; } }
			public TextMeshProUGUI CurrencyLabel { get { return _currencyLabel; } }
			public TextMeshProUGUI PriceLabel { get { return _priceLabel; } }
			public CoinPurchaseGroup Group { get { return _group; } }
			public Transform ParticlesRoot { get { return _particlesRoot; } }
			public GameObject NoInternetGO { get { return _noInternetGO; } }
			/// <summary>
			/// Groups whose underlying enum value is 3 or less count as real-money products, so
			/// this depends on the declaration order of CoinPurchaseGroup.
			/// </summary>
			public bool IsRealMoneyButton { get { return (int) Group <= 3; } }

			public BalanceChangeReason ChangeReason
			{
				get
				{
					// Maps each group to the reason passed to AddBalance; connect, share and like
					// all report FacebookConnection, and an unlisted group throws.
					switch (Group)
					{
						case CoinPurchaseGroup.ExtraLarge:
						case CoinPurchaseGroup.Large:
						case CoinPurchaseGroup.Medium:
						case CoinPurchaseGroup.Small:
							return BalanceChangeReason.Purchase;
						case CoinPurchaseGroup.FacebookConnect:
						case CoinPurchaseGroup.FacebookShare:
							return BalanceChangeReason.FacebookConnection;
						case CoinPurchaseGroup.WatchAd:
							return BalanceChangeReason.WatchedAd;
						case CoinPurchaseGroup.InstagramFollow:
							return BalanceChangeReason.InstagramConnection;
						case CoinPurchaseGroup.FacebookLike:
							return BalanceChangeReason.FacebookConnection;
						default:
							throw new ArgumentOutOfRangeException();
					}
				}
			}

			public void Disable()
			{
				Button.interactable = false;
			}

			public void Enable()
			{
				Button.interactable = true;
			}

		}
	}
}
