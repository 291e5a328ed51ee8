/*
 * Read-only result of a finished objective: tutorial and skip flags plus its integer id.
 */
namespace Valdaro.Gameplay
{
    public interface IObjectiveCompletedData
    {
        bool IsTutorial { get; }
        bool WasSkipped { get; }
        int ObjectiveId { get; }
    }
}
