/*
 * Turns a pickup's percentage into a fraction (20 gives 0.2), and Consume counts its duration
 * down, reporting once it reaches zero or below.
 */
using Valdaro.Core;

namespace Valdaro.Gameplay
{
	public class SpeedChange
	{
		public SpeedChange(IPickup pickup)
		{
			RemainingTime = pickup.SpeedChangeDuration;
			Change = pickup.SpeedChangePercentage / 100f;
		}

        public float Change { get; private set; }
	    public bool IsDepleted { get { return RemainingTime <= 0f; } }
		public float RemainingTime { get; private set; }

		public bool Consume(float deltaTime)
		{
			RemainingTime -= deltaTime;
			return IsDepleted;
		}
	}
}
