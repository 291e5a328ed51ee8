/*
 * A view over the session's current objective for the code that shows it once it is loaded. Only
 * the stage session is captured when it is constructed. The objective and its requirements are
 * looked up through it on each read, so they follow whichever objective is current at that moment.
 */
using System.Collections.Generic;
using System.Linq;
using Valdaro.Core;

namespace Valdaro.Gameplay
{
    public class ObjectiveLoadedData
    {
        public ObjectiveLoadedData(IValdaroSession session)
        {
            StageSession = session.CurrentStage;
            Session = session;
        }

        public Objective Objective => StageSession.CurrentObjective.Objective;
        public IStageSession StageSession { get; private set; }
        public string Id => Objective.Id;

        public int MaxDead => Objective.MaximumDeathCount;
        public int RemainingLives => StageSession.CurrentObjective.RemainingLives;

        /// <summary>
        /// Each requirement is matched to the first colour profile with the same id, keeping the
        /// requirements' order. First throws if no profile has that id.
        /// </summary>
        public IEnumerable<IColorProfile> PassengerColors => StageSession.CurrentObjective.Requirements.Select(p => ContentManager.Passengers.PassengerColors.First(c=>c.Id == p.PassengerColorId));

        public IEnumerable<IRequirementItem> Requirements => StageSession.CurrentObjective.Requirements.Select(p => new RequirementItem(p));

        public int LevelNumber => Objective.LevelNumber;
        public float StageProgression => StageSession.Stage.GetPercentageOfObjective(Objective);

        public string StageProgressionLabel => StageSession.Stage.GetProgressLabelText(Objective);

        public int HighestFloorInStage
        {
            get
            {
                // Floors of completed stage sessions plus the current stage's floors. For example,
                // completed stages of 10 and 12 floors and a current stage of 8 give 30.
                var completed = Session.CompletedSessions.Sum(s => s.Stage.FloorCount);
                return completed + StageSession.Stage.FloorCount;
            }
        }

        public IValdaroSession Session { get; set; }
    }
}
