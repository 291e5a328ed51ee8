/*
 * Carries only the FailReason of a failed objective, as passed to IGameComponent.ObjectiveFailed.
 */
using Valdaro.Core;

namespace Valdaro.Gameplay
{
    public interface IObjectiveFailedData
    {
        FailReason Reason { get; }
    }
}
