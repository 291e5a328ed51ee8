/*
 * Mutable per-objective record kept by a stage session. It tracks arrivals, spawns, deaths, lives,
 * timing marks and revive data. Completion is not a separate flag but follows from EndTime being
 * set.
 */
using System.Collections.Generic;
using Valdaro.Core;

namespace Valdaro.Gameplay
{
    public class ObjectiveSessionData
    {
        private IStageSession _session;

        public ObjectiveSessionData(IStageSession session, Objective objective)
        {
            _session = session;
            Arrivers = new List<IPassenger>();
            SpawnedPassengers = new List<IPassenger>();
            // Lives start at the objective's maximum death count and grow only through Revive.
            NumberOfLives = objective.MaximumDeathCount;
        }

        public int DeadPassengers { get; set; }
        public float? StartTime { get; set; }
        public List<IPassenger> Arrivers { get; set; }
        public float? EndTime { get; set; }
        public int NumberOfLives { get; set; }
        public float? RevivedAt { get; set; }
        public float? RestartedAt { get; set; }
        public IObjectiveFailedData FailedData { get; set; }
        public IReviveData ReviveData { get; private set; }
        /// <summary>
        /// Setting EndTime is what marks the objective completed.
        /// </summary>
        public bool IsCompleted => EndTime != null;
        public List<IPassenger> SpawnedPassengers { get; private set; }
        public List<ObjectiveItem> GeneratedRequirements { get; set; }
        public bool InstantiationIsComplete { get; set; }

        /// <summary>
        /// Stores the revive details, adds lives on top of the current count and stamps the stage
        /// session's elapsed time as the revive moment.
        /// </summary>
        public void Revive(int livesToAdd, IReviveData data)
        {
            ReviveData = data;
            NumberOfLives += livesToAdd;
            RevivedAt = _session.ElapsedTime;
        }
    }
}
