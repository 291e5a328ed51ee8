/*
 * A required passenger profile and type paired with an integer Count.
 */
using Valdaro.Core;

namespace Valdaro.Gameplay
{
    public interface IRequirementItem : IPassengerData
    {
        int Count { get; }
    }
}
