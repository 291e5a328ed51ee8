/*
 * Two read-only views of an objective's outcome. ObjectiveCompletedData copies its values from the
 * stage session once, when it is constructed, so later changes to the session do not show in it.
 * ObjectiveFailedData keeps the game session and reads every value through it each time a property
 * is read, so its values follow the session's current stage and objective.
 */
using Valdaro.Core;

namespace Valdaro.Gameplay
{
    public class ObjectiveCompletedData : IObjectiveCompletedData
    {
        public ObjectiveCompletedData(IStageSession currentSession, bool wasSkipped = false)
        {
            IsTutorial = currentSession.Stage.IsTutorial;
            // A failed parse leaves id at 0, so an objective Id of "7" gives 7 and a non-numeric
            // Id gives 0 rather than throwing.
            int.TryParse(currentSession.CurrentObjective.Id, out var id);
            StageId = currentSession.Stage.Id;
            ObjectiveId = id;
            SkipCost = currentSession.CurrentObjective.Objective.SkipCost;
            WasSkipped = wasSkipped;
        }
        public bool IsTutorial { get; }
        public string StageId { get; }
        public int ObjectiveId { get; }
        public bool WasSkipped { get; }
        public int SkipCost { get; }
    }

    public class ObjectiveFailedData: IObjectiveFailedData
    {
        private IValdaroSession _session;

        public ObjectiveFailedData(FailReason reason, IValdaroSession session)
        {
            _session = session;
            Reason = reason;
        }
        public int DeadPassengers => ObjectiveSession.DeadPassengers;
        public string LevelName => ObjectiveSession.Objective.Id;
        public float Progression => _session.ProgressionInTower;
        public int HighestLevel => StageSession.HighestFloorWithArrivers;
        public Stage Stage => StageSession.Stage;
        public FailReason Reason { get; }
        public bool CanReviveUsingCoins => _session.CanReviveUsingCoins;
        /// <summary>
        /// The stored Reason is passed on because the session counts ad revives per fail reason.
        /// </summary>
        public bool CanReviveUsingAds => _session.CanReviveUsingAds(Reason);
        public int CurrentReviveCost => _session.CurrentReviveCost;
        public IStageSession StageSession => _session.CurrentStage;
        private IObjectiveSession ObjectiveSession => StageSession.CurrentObjective;
    }
}
