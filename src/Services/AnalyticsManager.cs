/*
 * Reports gameplay, economy, social and startup events to two analytics back ends. Each Report
 * method sends a Unity Analytics custom event with a parameter dictionary, which usually includes
 * the game manager's session count, and most of them mirror it to GameAnalytics as a design,
 * resource or progression event. Coin gains are sent as resource sources and coin spending as
 * sinks. The dynamic parts of design event ids are cut to 16 characters by TruncateString.
 * GameAnalytics calls go through a nested wrapper that drops them while its settings are null.
 * GameAnalytics is initialized only when InitializeGameAnalytics is called.
 */
using System.Collections;
using System.Collections.Generic;
using GameAnalyticsSDK;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.User;
using UnityEngine;
using UnityEngine.Analytics;
using Debug = UnityEngine.Debug;

namespace Valdaro.Services
{
    //Analytics event keys are limited to 32 characters.
    public class AnalyticsManager : Fox.Singleton<AnalyticsManager>
    {
        /// <summary>
        /// Read anew for each event, so each one carries the count at the moment it is sent. The
        /// game manager must exist when any report that uses this is made.
        /// </summary>
        private int _sessionCount => this.GetGameManager().SessionCount;

        [UsedImplicitly]
        private void Start()
        {
            // Keeps this reporter alive across scene loads, so later scenes can still report.
            DontDestroyOnLoad(gameObject);
        }

        public void InitializeGameAnalytics()
        {
            GameAnalytics.Initialize();
        }

        private static class GameAnalyticsWrapper
        {
            public static void NewDesignEvent(string eventName)
            {
                // While GameAnalytics has no settings object, events are skipped rather than
                // queued. The other wrapper methods behave the same way.
                if (GameAnalytics.SettingsGA != null)
                {
                    GameAnalytics.NewDesignEvent(eventName);
                }
            }

            public static void NewDesignEvent(string eventName, float eventValue)
            {
                if (GameAnalytics.SettingsGA != null)
                {
                    GameAnalytics.NewDesignEvent(eventName, eventValue);
                }
            }

            public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
            {
                if (GameAnalytics.SettingsGA != null)
                {
                    GameAnalytics.NewResourceEvent(flowType, currency, amount, itemType, itemId);
                }
            }

            public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02)
            {
                if (GameAnalytics.SettingsGA != null)
                {
                    GameAnalytics.NewProgressionEvent(progressionStatus, progression01, progression02);
                }
            }
        }

        public void ReportAdWatchForCoins(int coinsAmount)
        {
            // Both back ends get the coin amount. Only the Unity event carries the session count.
            AnalyticsEvent.Custom("AdWatch_Coins", new Dictionary<string, object>
            {
                { "CoinsAmount", coinsAmount },
                { "SessionCount", _sessionCount }
            });

            GameAnalyticsWrapper.NewResourceEvent(GAResourceFlowType.Source, "Coin", coinsAmount, "Reward", "AdWatch");
        }

        public void ReportAdWatchToDoubleGift(int nonDoubledCoinsAmount, Stage stage = null)
        {
            AnalyticsEvent.Custom("AdWatch_DoubleGift", new Dictionary<string, object>
            {
                { "Stage", stage == null ? "DailyGift" : stage.Id },
                { "InitialCoinsAmount", nonDoubledCoinsAmount },
                { "SessionCount", _sessionCount }
            });

            // A null stage means the daily gift. For example, a null stage and 50 coins give the
            // design id AdWatch:DoubleGift:DailyGift with value 50. The value is the amount before
            // doubling.
            GameAnalyticsWrapper.NewDesignEvent("AdWatch:DoubleGift:" + (stage == null ? "DailyGift" : TruncateString(stage.Id)), nonDoubledCoinsAmount);
        }

        public void ReportWatchAdToPlayOn(Stage stage, Objective objective)
        {
            AnalyticsEvent.Custom("AdWatch_PlayOn", new Dictionary<string, object>
            {
                { "Stage", stage.Id },
                { "Objective", objective.Id },
                { "SessionCount", _sessionCount }
            });

            // Stage and objective ids are each cut to 16 characters. Long ids that share a
            // 16-character prefix therefore fall into one design event.
            GameAnalyticsWrapper.NewDesignEvent("AdWatch:PlayOn:" + TruncateString(stage.Id) + ":" + TruncateString(objective.Id));
        }

        public void ReportCoinGiftClaim(int coinsAmount, Stage stage = null)
        {
            AnalyticsEvent.Custom("CoinGift", new Dictionary<string, object>
            {
                { "Stage", stage == null ? "DailyGift" : stage.Id },
                { "CoinsAmount", coinsAmount },
                { "SessionCount", _sessionCount }
            });

            // The resource id tells the daily gift (null stage) apart from gifts inside a stage,
            // while the Unity event stores the stage id or DailyGift.
            GameAnalyticsWrapper.NewResourceEvent(GAResourceFlowType.Source, "Coin", coinsAmount, "Reward", stage == null ? "DailyGift" : "Gift");
        }

        public void ReportCoinPickup(int coinsAmount, Stage stage, Objective objective)
        {
            // A null stage is labelled DailyGift, but objective is used without a check, so it
            // must not be null.
            AnalyticsEvent.Custom("CoinPickup", new Dictionary<string, object>
            {
                { "Stage", stage == null ? "DailyGift" : stage.Id },
                { "Objective", objective.Id },
                { "CoinsAmount", coinsAmount },
                { "SessionCount", _sessionCount }
            });

            GameAnalyticsWrapper.NewResourceEvent(GAResourceFlowType.Source, "Coin", coinsAmount, "Reward", "CoinPickup");
        }

        public void ReportCoinPurchase(int coinsAmount)
        {
            AnalyticsEvent.Custom("CoinPurchase", new Dictionary<string, object>
            {
                { "CoinsAmount", coinsAmount },
                { "SessionCount", _sessionCount }
            });

            GameAnalyticsWrapper.NewResourceEvent(GAResourceFlowType.Source, "Coin", coinsAmount, "Purchase", "CoinPurchase");
        }

        public void ReportSpendCoinsToPlayOn(Stage stage, Objective objective, int coinsAmount)
        {
            AnalyticsEvent.Custom("SpendCoins_PlayOn", new Dictionary<string, object>
            {
                { "Stage", stage.Id },
                { "Objective", objective.Id },
                { "CoinsAmount", coinsAmount },
                { "SessionCount", _sessionCount }
            });

            // Coins spent to continue are a Sink, the opposite flow to the Source events used for
            // coin gains.
            GameAnalyticsWrapper.NewResourceEvent(GAResourceFlowType.Sink, "Coin", coinsAmount, "Purchase", "PlayOn");
        }

        public void ReportLiftUpgrade(UserLift lift, int speedChange, int capacityChange, int coinsAmount)
        {
            // SafeName serves both as the Unity parameter and, truncated, as the resource item id.
            string liftName = lift.Profile.SafeName;
            AnalyticsEvent.Custom("SpendCoins_UpgradeLift", new Dictionary<string, object>
            {
                { "Lift", liftName },
                { "SpeedChange", speedChange },
                { "CapacityChange", capacityChange },
                { "NewSpeedUpgrades", lift.SpeedUpgrades },
                { "NewCapacityUpgrades", lift.CapacityUpgrades },
                { "CoinsAmount", coinsAmount },
                { "SessionCount", _sessionCount }
            });
            
            
            // The item type follows speedChange alone. Any positive value counts as a speed
            // upgrade; otherwise it is a capacity upgrade. For example, speedChange 0 with
            // capacityChange 1 gives LiftCapacityUpgrade.
            GameAnalyticsWrapper.NewResourceEvent(GAResourceFlowType.Sink, "Coin", coinsAmount, speedChange > 0 ? "LiftSpeedUpgrade" : "LiftCapacityUpgrade", TruncateString(liftName));
        }

        public void ReportGameOver(ObjectiveFailedData data)
        {
            AnalyticsEvent.Custom("GameOver", new Dictionary<string, object>
            {
                { "Stage", data.Stage.Id },
                { "Objective", data.LevelName },
                { "Reason", data.Reason.ToString() },
                { "SessionCount", _sessionCount }
            });

            // A failure uses the level name, not an objective id, as the second progression level.
            GameAnalyticsWrapper.NewProgressionEvent(GAProgressionStatus.Fail, data.Stage.Id, data.LevelName);
        }
        
        public void ReportQuit(bool fromGameOver, Stage stage, Objective objective)
        {
            AnalyticsEvent.Custom("Quit", new Dictionary<string, object>
            {
                { "Stage", stage.Id },
                { "Objective", objective.Id },
                { "FromGameOver", fromGameOver },
                { "SessionCount", _sessionCount }
            });

            // fromGameOver selects the GameOver or the Pause segment, which gives for example
            // Quit:Pause:<stage>:<objective>.
            GameAnalyticsWrapper.NewDesignEvent("Quit:" + (fromGameOver ? "GameOver:" : "Pause:") + TruncateString(stage.Id) + ":" + TruncateString(objective.Id));
        }

        public void ReportProgress(StageCompletedData data)
        {
            // A stage completion is reported as progress that was not skipped, with a skip cost of
            // 0.
            ReportProgress(data.StageSession.Stage.Id, data.StageSession.CurrentObjective.Id, false, 0);
        }

        public void ReportProgress(ObjectiveCompletedData data)
        {
            // ObjectiveId goes through ToString before it is passed on as the objective string.
            ReportProgress(data.StageId, data.ObjectiveId.ToString(), data.WasSkipped, data.SkipCost);
        }
        
        private void ReportProgress(string stageId, string objectiveId, bool wasSkipped, int skipCost)
        {
            // SkipCost is forced to 0 unless wasSkipped is true, so a cost passed for an objective
            // that was not skipped never reaches the Unity event.
            AnalyticsEvent.Custom("Progress", new Dictionary<string, object>
            {
                { "Stage", stageId },
                { "Objective", objectiveId },
                { "WasSkipped", wasSkipped },
                { "SkipCost", wasSkipped ? skipCost : 0 },
                { "SessionCount", _sessionCount }
            });

            // Every progress report completes a progression. A skip also records its cost as a
            // coin sink with the id LevelSkip.
            GameAnalyticsWrapper.NewProgressionEvent(GAProgressionStatus.Complete, stageId, objectiveId);

            if (wasSkipped)
            {
                GameAnalyticsWrapper.NewResourceEvent(GAResourceFlowType.Sink, "Coin", skipCost, "Purchase", "LevelSkip");
            }
        }
        
        public void ReportFacebookLike(int coinsAmount)
        {
            AnalyticsEvent.Custom("Social_FacebookLike", new Dictionary<string, object>
            {
                { "CoinsAmount", coinsAmount },
                { "SessionCount", _sessionCount }
            });
            
            GameAnalyticsWrapper.NewResourceEvent(GAResourceFlowType.Source, "Coin", coinsAmount, "Reward", "FacebookLike");
        }

        public void ReportInstagramFollow(int coinsAmount)
        {
            AnalyticsEvent.Custom("Social_InstagramFollow", new Dictionary<string, object>
            {
                { "CoinsAmount", coinsAmount },
                { "SessionCount", _sessionCount }
            });
            
            GameAnalyticsWrapper.NewResourceEvent(GAResourceFlowType.Source, "Coin", coinsAmount, "Reward", "InstagramFollow");
        }

        public void ReportAppRate(bool accepted)
        {
            AnalyticsEvent.Custom("Social_AppRate", new Dictionary<string, object>
            {
                { "Accepted", accepted },
                { "SessionCount", _sessionCount }
            });
            
            // An accepted rating becomes Social:AppRate:Yes, and a declined one becomes
            // Social:AppRate:No.
            GameAnalyticsWrapper.NewDesignEvent(accepted ? "Social:AppRate:Yes" : "Social:AppRate:No");
        }

        public void ReportPassengerUnlockShare(string passengerNames)
        {
            AnalyticsEvent.Custom("Share_PassengerUnlock", new Dictionary<string, object>
            {
                { "PassengerNames", passengerNames },
                { "SessionCount", _sessionCount }
            });
            
            // The whole names string is truncated, so when several names are joined, only the
            // first 16 characters name the design event.
            GameAnalyticsWrapper.NewDesignEvent("Share:PassengerUnlock:" + TruncateString(passengerNames));
        }

        public void ReportFloorRecordShare(int floor)
        {
            AnalyticsEvent.Custom("Share_FloorRecord", new Dictionary<string, object>
            {
                { "Floor", floor },
                { "SessionCount", _sessionCount }
            });
            
            // The floor is sent as the design event's value, not as part of its id.
            GameAnalyticsWrapper.NewDesignEvent("Share:FloorRecord", floor);
        }

        public void ReportEndGameShare()
        {
            AnalyticsEvent.Custom("Share_EndGame", new Dictionary<string, object>
            {
                { "SessionCount", _sessionCount }
            });
            
            GameAnalyticsWrapper.NewDesignEvent("Share:Endgame");
        }

        public void ReportObbDownload(string result)
        {
            // This event has no session count and no GameAnalytics copy.
            AnalyticsEvent.Custom("Development_ObbDownload", new Dictionary<string, object>
            {
                { "Result", result }
            });
        }

        public void ReportFirstInitTime()
        {
            // Runs as a coroutine on this object, which survives scene loads, so the wait goes on
            // across scenes.
            StartCoroutine(DoReportFirstInitTime());
        }

        private IEnumerator DoReportFirstInitTime()
        {
            // The time is captured before any waiting, so the report gives seconds since startup
            // at the moment of the call.
            float time = Time.realtimeSinceStartup;
            do
            {
                // Waits in steps of 45 seconds, at least once, until a game manager exists. Even
                // when one is available at once, the report comes 45 seconds later.
                yield return new WaitForSeconds(45);
            }
            while (this.GetGameManager() == null);
            
            // Only the first session sends the init time; later sessions send nothing.
            if (_sessionCount == 1)
            {
                AnalyticsEvent.Custom("Development_InitTime", new Dictionary<string, object>
                {
                    { "Time", time },
                    { "SessionCount", _sessionCount }
                });
            }
        }

        private string TruncateString(string s)
        {
            // Keeps at most 16 characters. A 20-character id loses its last 4, shorter strings
            // pass through unchanged, and null throws.
            return s.Substring(0, Mathf.Min(16, s.Length));
        }
    }
}
