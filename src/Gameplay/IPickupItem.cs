/*
 * Contract for a pickup placed in play: Setup attaches an IPickup, and two events signal
 * collection, with event data, or expiry.
 */
using Valdaro.Core;
using System;

namespace Valdaro.Gameplay
{
    public interface IPickupItem
    {
        float YPosition { get; }
        float RemainingTime { get; }
        IPickup Pickup { get; }

        event Action<IPickup, PickupEventData> PickupCollected;
        event Action<IPickup> PickupExpired;
        void Setup(IPickup pickup);
        void Expire();
    }
}
