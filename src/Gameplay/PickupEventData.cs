/*
 * Per-collection data whose CollectDelay starts at zero; PickupItem raises it to its trail
 * duration.
 */
using Valdaro.Core;

namespace Valdaro.Gameplay
{
	public class PickupEventData : IPickupEventData
	{
		public float CollectDelay { get; set; } = 0f;
	}
}
