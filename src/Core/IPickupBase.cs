/*
 * Contract for a pickup: its prefab, identifier, lifetime in whole seconds, collect effect and
 * trail.
 */
using Valdaro.Visuals;
using UnityEngine;

namespace Valdaro.Core
{
    public interface IPickupBase
    {
        GameObject Prefab { get; set; }
        int ExpiryInSeconds { get; }
        string Id { get; }
        GameObject CollectEffectPrefab { get; }
        Trail Trail { get; }
    }
}
