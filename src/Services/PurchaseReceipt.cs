using System;

namespace Valdaro.Services
{
	/// <summary>
	/// Receipt fields parsed from the Unity IAP receipt JSON. ProductID is filled in after parsing.
	/// </summary>
	[Serializable]
	public class PurchaseReceipt
	{
		public string Store { get; set; }

		public string TransactionID { get; set; }

		public string Payload { get; set; }

		// Our addition for convenience
		public string ProductID { get; set; }

		// Our addition for convenience
		public bool HasBeenServerConfirmed { get; set; }
	}
}
