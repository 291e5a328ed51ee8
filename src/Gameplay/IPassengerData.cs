/*
 * Shared base giving a profile and a type; IPassenger and IRequirementItem both extend it.
 */
using Valdaro.Core;

namespace Valdaro.Gameplay
{
    public interface IPassengerData
    {
        IPassengerProfile Profile { get; }
        IPassengerType Type { get; }

    }
}
