/*
 * Lifecycle calls shared by levels, lifts, passengers, platforms, objective sessions and stage
 * sessions, each of which extends this interface.
 */
namespace Valdaro.Gameplay
{
    public interface IGameComponent
    {
        void StartObjective(IObjectiveSession session);
        void Pause();
        void Resume();
        void Revive(IReviveData data);
        void Restart();
        void FinishObjective(IObjectiveCompletedData data);
        void FinishStage(IStageCompletedData data);
        void ObjectiveFailed(IObjectiveFailedData failedData);
        void Destroy();
    }
}
