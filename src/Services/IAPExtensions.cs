/*
 * Parses the product's JSON receipt into a PurchaseReceipt and stamps it with the product's store
 * ID.
 */
using Newtonsoft.Json;
using UnityEngine.Purchasing;

namespace Valdaro.Services
{
	public static class IAPExtensions
	{
		public static PurchaseReceipt CreateReceipt(this Product prod)
		{
			var receipt = JsonConvert.DeserializeObject<PurchaseReceipt>(prod.receipt);
			receipt.ProductID = prod.definition.id;

			return receipt;
		}
	}
}
