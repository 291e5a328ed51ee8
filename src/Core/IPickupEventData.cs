/*
 * Exposes a single read-only float, CollectDelay, as pickup event data.
 */
namespace Valdaro.Core
{
    public interface IPickupEventData
    {
        float CollectDelay { get; }
    }
}
