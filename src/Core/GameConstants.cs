using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Valdaro.Services;
using UnityEngine;

namespace Valdaro.Core
{
	/// <summary>
	/// Game-wide tuning: start values, coin rewards, ad frequency, revive prices and score bonuses.
	/// </summary>
	public class GameConstants : ScriptableObject
	{
		[UsedImplicitly, SerializeField]
		private StartValues _startValues;
		[UsedImplicitly, SerializeField]
		private ScoreBonuses _scoreBonuses;
		[UsedImplicitly, SerializeField]
		private CheckpointMode _checkpointMode = CheckpointMode.StartOfStage;
		[UsedImplicitly, SerializeField]
		private bool _passengersRunFromStart;
		[UsedImplicitly, SerializeField]
		private int _defaultObjectiveWeight = 1;

		[Header("Coins")]
		[UsedImplicitly, SerializeField]
		private int _dailyBonusCoins = 50;
		[UsedImplicitly, SerializeField]
		private float _hoursBetweenBonuses = 24;
		[UsedImplicitly, SerializeField]
		private int _facebookConnectionBonusCoins = 100;
		[UsedImplicitly, SerializeField]
		private List<CoinGroupSetup> _coinGroups;

		[Header("Ads and sessions")]
		[UsedImplicitly, SerializeField]
		private bool _useAdsEveryXPlay = true;
		[UsedImplicitly, SerializeField]
		private bool _useAdsEveryXRestart = true;
		[UsedImplicitly, SerializeField]
		private bool _useAdsOnStageComplete = true;
		[UsedImplicitly, SerializeField]
		private float _minutesBetweenAppSessions = 30;

		[Header("Revive")]
		[UsedImplicitly, SerializeField]
		private int _maxRevivesUsingAds = 1;
		/// <summary>
		/// Price of the n-th revive (counted from 0) per fail reason; past the end the last price holds.
		/// </summary>
		[UsedImplicitly, SerializeField]
		private List<ReviveCost> _reviveCosts;
		[UsedImplicitly, SerializeField]
		private int _livesForAdRevive = 1;
		[UsedImplicitly, SerializeField]
		private int _livesForCoinRevive = 2;
		[UsedImplicitly, SerializeField]
		private float _secondsForAdRevive = 10;
		[UsedImplicitly, SerializeField]
		private float _secondsForCoinRevive = 20;

		public StartValues StartValues => _startValues;
		public ScoreBonuses ScoreBonuses => _scoreBonuses;
		public CheckpointMode CheckpointMode => _checkpointMode;
		public bool PassengersRunFromStart => _passengersRunFromStart;
		public int DefaultObjectiveWeight => _defaultObjectiveWeight;
		public int DailyBonusCoins => _dailyBonusCoins;
		public float HoursBetweenBonuses => _hoursBetweenBonuses;
		public int FacebookConnectionBonusCoins => _facebookConnectionBonusCoins;
		public bool UseAdsEveryXPlay => _useAdsEveryXPlay;
		public bool UseAdsEveryXRestart => _useAdsEveryXRestart;
		public bool UseAdsOnStageComplete => _useAdsOnStageComplete;
		public float MinutesBetweenAppSessions => _minutesBetweenAppSessions;
		public int MaxRevivesUsingAds => _maxRevivesUsingAds;

		/// <summary>
		/// Null when no setup has this group.
		/// </summary>
		public CoinGroupSetup GetCoinsForGroup(CoinPurchaseGroup group)
		{
			return _coinGroups.FirstOrDefault(g => g.Group == group);
		}

		/// <summary>
		/// For example costs 50, 100, 200 for a reason give 100 for the second revive and 200 for
		/// every later one. A reason without a price list costs nothing.
		/// </summary>
		public int GetCostForRevive(FailReason reason, int reviveCount)
		{
			var cost = _reviveCosts.FirstOrDefault(c => c.Reason == reason);
			if (cost == null || cost.Costs.Length == 0)
			{
				return 0;
			}
			return cost.Costs[Mathf.Clamp(reviveCount, 0, cost.Costs.Length - 1)];
		}

		/// <summary>
		/// Never more than the objective's own life limit.
		/// </summary>
		public int GetLivesForReviveMethod(ReviveMethod method, Objective objective)
		{
			var lives = method == ReviveMethod.WatchedAd ? _livesForAdRevive : _livesForCoinRevive;
			return Mathf.Min(lives, objective.MaximumDeathCount);
		}

		public float GetSecondsForReviveMethod(ReviveMethod method)
		{
			return method == ReviveMethod.WatchedAd ? _secondsForAdRevive : _secondsForCoinRevive;
		}
	}

	/// <summary>
	/// What a new player starts with.
	/// </summary>
	[Serializable]
	public class StartValues
	{
		[UsedImplicitly, SerializeField]
		private int _initialCoinBalance;
		[UsedImplicitly, SerializeField]
		private bool _allowTutorialSkip;
		[UsedImplicitly, SerializeField]
		private bool _unlockAllLifts;
		[UsedImplicitly, SerializeField, LiftId]
		private List<string> _lockedLifts;

		public int InitialCoinBalance => _initialCoinBalance;
		public bool AllowTutorialSkip => _allowTutorialSkip;
		/// <summary>
		/// Unlocks every lift except the LockedLifts.
		/// </summary>
		public bool UnlockAllLifts => _unlockAllLifts;
		public List<string> LockedLifts => _lockedLifts;
	}

	/// <summary>
	/// Points per delivered passenger and reached floor; a death costs PassengerDied (negative)
	/// each, a stage without deaths earns NoDeadBonus.
	/// </summary>
	[Serializable]
	public class ScoreBonuses
	{
		public int PassengerDelivered = 10;
		public int HighestFloor = 50;
		public int PassengerDied = -20;
		public int NoDeadBonus = 200;
	}

	[Serializable]
	public class ReviveCost
	{
		public FailReason Reason;
		public int[] Costs;
	}
}
