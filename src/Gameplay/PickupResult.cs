/*
 * Snapshots what a pickup affects (coin balance, lives, speed, thrust and remaining time), each
 * pairing the current value with the pickup's amount, so callers can read before, after and
 * difference.
 */
using Valdaro.Core;
using UnityEngine;

namespace Valdaro.Gameplay
{
	public class PickupResult
	{
		public PickupResult(IStageSession session, IPickup pickup)
		{
            Coins = new ChangedValue(this.GetCoinManager().CurrentBalance, pickup.Coins);
			Lives = new ChangedValue(session.CurrentObjective.RemainingLives, pickup.Lives);
			// Speed is in whole percent: a multiplier of 1.2 becomes 120, and the pickup's
			// percentage is added to it.
			Speed = new ChangedValue(Mathf.RoundToInt((session.SpeedChangesMultiplier * 100f)), pickup.SpeedChangePercentage);
			// Thrust is recorded with zero change, as the current percentage only.
			Thrust = new ChangedValue(session.RemainingThrust, 0);
			Time = new ChangedValue(session.RemainingTimeInSeconds, pickup.ExtraSeconds);
        }

		public ChangedValue Coins { get; private set; }
		public ChangedValue Lives { get; private set; }
		public ChangedValue Speed { get; private set; }
		public ChangedValue Thrust { get; private set; }
		public ChangedValue Time { get; private set; }
	}
}
