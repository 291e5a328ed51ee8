/*
 * Base game component whose lifecycle hooks do nothing by default. StartObjective stores the
 * session so subclasses can read it through ObjectiveSession; the other hooks are for subclasses
 * to override.
 */
namespace Valdaro.Gameplay
{
    using Valdaro.Core;
    using Fox;

    public class GameComponent : FoxBase, IGameComponent
    {
        protected IObjectiveSession ObjectiveSession { get; private set; }

        /// <summary>
        /// Overrides should call this base method, or ObjectiveSession stays unset.
        /// </summary>
        public virtual void StartObjective(IObjectiveSession session)
        {
            this.ObjectiveSession = session;
        }

        public virtual void Pause()
        {
        }

        public virtual void Resume()
        {
        }

        public virtual void Revive(IReviveData data)
        {
        }

        public virtual void Restart()
        {
        }

        public void FinishObjective(IObjectiveCompletedData data)
        {
        }

        public virtual void FinishStage(IStageCompletedData data)
        {
        }

        public virtual void ObjectiveFailed(IObjectiveFailedData failedData)
        {
        }

        public virtual void Destroy()
        {
        }
    }
}
