/*
 * Carries a gift pickup's claim details; DidReceiveAnyLift is true whenever a lift was awarded.
 */
using Valdaro.Core;

namespace Valdaro.Gameplay
{
	public class GiftPickupEventData : IPickupEventData
	{
		public float CollectDelay { get; set; } = 0f;
		public bool WasDoubled { get; set; }
		public ILiftProfile ActualGiftedLift { get; set; }
		
		public bool DidReceiveAnyLift => ActualGiftedLift != null;
	}
}
