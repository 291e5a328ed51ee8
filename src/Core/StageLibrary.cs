/*
 * Holds the stage list and per-stage constants for the generic content library, and turns a stage
 * and objective pair into a running level count. The library reads stages through Contents. The
 * level counts use the serialized list directly.
 */
namespace Valdaro.Core
{
    using System.Collections.Generic;
    using System.Linq;
    using Fox;
    using Fox.Helpers;
    using JetBrains.Annotations;
    using Valdaro.Gameplay;
    using UnityEngine;

    /// <summary>
    /// Asset containing stage data
    /// </summary>
    public class StageLibrary : GenericContentLibrary<Stage, StageConstants>
    {
        [UsedImplicitly, SerializeField]
        List<Stage> _stages;

        /// <summary>
        /// Runtime content is used only when external data has been read and is non-empty;
        /// otherwise the serialized list is returned.
        /// </summary>
        protected override List<Stage> Contents
        {
            get
            {
                if (this.HasReadExternal && this.RuntimeContent != null && this.RuntimeContent.Any())
                {
                    return this.RuntimeContent;
                }
                return _stages;
            }
        }

        public List<Stage> Stages { get { return _stages; } set { _stages = value; } }

        /// <summary>
        /// Counts every stage, tutorials included.
        /// </summary>
        public int TotalNumberOfLevels => _stages.Sum(s => s.FloorCount);
        public IEnumerable<PassengerSetup> PossiblePassengers => this.Stages.SelectMany(s => s.PassengersToUnlock);

        /// <summary>
        /// Sums the floors of earlier non-tutorial stages and of earlier objectives in the same
        /// stage. For example, earlier stages with 5 and 4 floors plus one earlier 2-floor
        /// objective give 11. A stage or objective not found gives index -1, which Take treats as
        /// zero items.
        /// </summary>
        public int GetLevelBaseNumber(Stage stage, Objective objective)
        {
            var index = _stages.IndexOf(stage);
            var objIndex = stage.Objectives.IndexOf(objective);
            var previous = _stages.Take(index).Where(s => !s.IsTutorial);
            var previousObjs = stage.Objectives.Take(objIndex);
            var floors = previous.Sum(s => s.FloorCount);
            var objFloors = previousObjs.Sum(o => o.NumberOfFloors);
            return objFloors + floors;
        }
    }
}
