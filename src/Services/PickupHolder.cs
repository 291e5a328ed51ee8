/*
 * Tracks the items spawned for one pickup definition, decides from the stage session whether
 * another may spawn, and records the spawn count and last spawn time. Callers check CanSpawn, then
 * report a spawn through Spawn, which updates the state CanSpawn reads. Expire ends every tracked
 * item and empties the list.
 */
using System.Collections.Generic;
using Fox;
using Fox.Helpers;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Valdaro.Services
{
  public class PickupHolder
  {
    private readonly IPickup _pickup;
    private float _lastSpawnTime;
    private int _spawnCount;
    private readonly List<IPickupItem> _spawnInstances;

    public PickupHolder(IPickup pickup)
    {
      _pickup = pickup;
      _spawnInstances = new List<IPickupItem>();
    }

    public IPickup Pickup => _pickup;

    public List<IPickupItem> Instances => _spawnInstances;

    public IPickupItem MainInstance { get; private set; }

    /// <summary>
    /// Applies vetoes in order. A time pickup needs a time limit and at least 3 seconds left. A
    /// life pickup needs a life limit and a life already lost. A coin pickup needs platform
    /// passengers. After that come the spawn cap and then the minimum interval since the last
    /// spawn.
    /// </summary>
    public bool CanSpawn(IStageSession session, bool useOnlyTimePickups)
    {
      if (useOnlyTimePickups && Pickup.ExtraSeconds <= 0)
      {
        return false;
      }

      if (Pickup.ExtraSeconds > 0 && !session.HasTimeLimit)
      {
        return false;
      }

      if (Pickup.ExtraSeconds > 0 && session.RemainingTimeInSeconds < 3f)
      {
        return false;
      }

      if (Pickup.Lives > 0 && !session.HasLifeLimit)
      {
        return false;
      }

      if (Pickup.Coins > 0 && session.CurrentObjective.PlatformPassengers == 0)
      {
        return false;
      }

      var elapsedTime = session.ElapsedTime;
      var hasLostLife = session.CurrentObjective.RemainingLives < session.CurrentObjective.Objective.MaximumDeathCount;

      if (!hasLostLife && Pickup.Lives > 0)
      {
        return false;
      }

      // With a cap of 2, the check after two spawns fails for good, because Expire does not reset
      // the count.
      var hasReachedCap = _pickup.HasSpawnCap && !(_spawnCount < _pickup.MaxPickupCount);

      if (hasReachedCap)
      {
        return false;
      }

      // _lastSpawnTime starts at 0, so even the first spawn waits for the minimum frequency.
      // Example: last spawn at 10s with a 5s minimum gives 4 at 14s, so no spawn; at 15s it
      // passes.
      return elapsedTime - _lastSpawnTime >= _pickup.SpawnFrequency.Min;
    }

    public void Spawn(float time, IPickupItem spawned)
    {
      // MainInstance is the most recent spawn, and Expire does not clear it.
      MainInstance = spawned;
      _spawnInstances.Add(spawned);
      _spawnCount++;
      _lastSpawnTime = time;
    }

    public void Expire()
    {
      foreach (var i in _spawnInstances)
      {
        i.Expire();
      }

      _spawnInstances.Clear();
    }
  }
}
