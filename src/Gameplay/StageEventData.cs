/*
 * Plain data carriers for the stage flow. ReviveData copies the elapsed time and fail reason from
 * the session when it is built. StageCompletedData and its outro subclass instead read their
 * numbers from the session's current stage each time a property is read. LiftTransferData holds
 * what a replacement lift takes over from the previous one, and StageLoadedData wraps the loaded
 * stage.
 */
using System;
using Valdaro.Core;
using Valdaro.Visuals;
using UnityEngine;

namespace Valdaro.Gameplay {
    public class ReviveData : IReviveData {
        /// <summary>
        /// The session is read straight away, so RevivedAt and FailReason keep their values from
        /// the moment of construction; a null CurrentObjective or FailedData throws here.
        /// </summary>
        public ReviveData(ReviveMethod method, IStageSession session) {
            Session = session;
            Method = method;
            RevivedAt = session.ElapsedTime;
            FailReason = session.CurrentObjective.FailedData.Reason;
        }
        public float RevivedAt { get; private set; }
        public ReviveMethod Method { get; private set; }
        public LiftTransferData LiftTransferData { get; set; }

        public ILift NewLift { get; set; }
        /// <summary>
        /// Checks only LiftTransferData, so setting NewLift alone leaves this false.
        /// </summary>
        public bool HasNewLift => LiftTransferData != null;

        public IStageSession Session { get; private set; }

        public FailReason FailReason { get; }
    }

    public class StageCompletedData : IStageCompletedData {
        /// <summary>
        /// This constructor leaves Gift null, so HasGiftToClaim is false for the outro subclass
        /// that uses it.
        /// </summary>
        protected StageCompletedData(IValdaroSession session) => Session = session;
        public StageCompletedData(IValdaroSession session, GiftItem gift) : this(session) => Gift = gift;

        public IValdaroSession Session { get; set; }
        /// <summary>
        /// Each of these values is looked up through Session.CurrentStage on every read, so it
        /// follows whichever stage is current at that time.
        /// </summary>
        public int DeadPassengers => StageSession.DeadPassengers;
        public int FloorBonus => StageSession.FloorBonus;
        public int TimeBonus => StageSession.TimeBonus;
        public int DeliveredPassengersBonus => StageSession.DeliveredPassengersBonus;
        public int DeadPassengersBonus => StageSession.DeadPassengersBonus;
        public GiftItem Gift { get; private set; }
        public IStageSession StageSession => Session.CurrentStage;
        public bool HasGiftToClaim => Gift != null;

        /// <summary>
        /// ElapsedTime is treated as seconds; e.g. 90.5 becomes 1 minute 30.5 seconds.
        /// </summary>
        public TimeSpan TimeToComplete => TimeSpan.FromSeconds(StageSession.ElapsedTime);
        public int PassengersDelivered => StageSession.PassengersDelivered;
        public int Score => Session.Score;
        GameConstants Constants => Core.ContentManager.GameConstants;
        /// <summary>
        /// True when the session reports no further stages.
        /// </summary>
        public bool WasFinalStage => !Session.HasMoreStages;
    }

    public class StageOutroCompletedData : StageCompletedData {
        public StageOutroCompletedData(IValdaroSession session) : base(session) {}
        /// <summary>
        /// Zero when no gift was awarded; otherwise the gift's coins, doubled if GiftWasDoubled,
        /// e.g. 50 doubled gives 100.
        /// </summary>
        public int AwardedCoins => StageSession.AwardedGift == null ?
                                    0 : StageSession.AwardedGift.AwardedCoins * (StageSession.GiftWasDoubled ? 2 : 1);
        public bool HasCoinAward => AwardedCoins > 0;
    }

    public class LiftTransferData {
        /// <summary>
        ///     Session for the new lift
        /// </summary>
        public LiftSession LiftSession { get; set; }

        /// <summary>
        ///     List of all seats that were seated on previous lift; these seats should be transfered to new lift too;
        /// </summary>
        public System.Collections.Generic.List<LiftSeat> ExistingSeats { get; set; }


        /// <summary>
        ///     Local position of the previos lift; new lift sholud be moved here
        /// </summary>
        public Vector3 PreviousLiftPosition { get; set; }
    }

    public class StageLoadedData {
        public StageLoadedData(Stage stage) => Stage = stage;
        public Stage Stage { get; private set; }
    }
}
