/*
 * Wraps a "Seat" object created at runtime under the given parent, marking where a passenger sits.
 * The constructor records the local position as the default. Load can move the seat to a forced
 * local position and registers the seat with the passenger's visual. Unload clears the passenger
 * and moves the seat back to the default. Occupancy comes from the seat's child count, not from
 * the stored passenger.
 */
using Fox;
using Fox.Extensions;
using Valdaro.Gameplay;
using UnityEngine;

namespace Valdaro.Visuals
{
  public class LiftSeat
  {
    readonly Transform _transform;
    bool _isHeroSeat;
    IPassenger _passenger;
    Vector3 _defaultPosition;
    Vector3? _forcedPosition;

    public LiftSeat(Vector3 p, Transform parent, bool isHeroSeat = false)
    {
      _transform = new GameObject("Seat").transform;
      _transform.parent = parent;
      _transform.ResetLocal();
      _transform.localPosition = p;
      _isHeroSeat = isHeroSeat;
      _defaultPosition = p;

      if (isHeroSeat) {
        _transform.name += " (hero)";
      }
    }

    public Vector3 Position { get { return _transform.position; } }
    public Transform Transform { get { return _transform; } }
    /// <summary>
    /// Any child object marks the seat as taken, whether or not Load was called.
    /// </summary>
    public bool IsTaken { get { return _transform.childCount > 0; } }
    public bool IsHeroSeat { get { return _isHeroSeat; } }

    public Vector3 ExpectedOffset
    {
      // This is the forced local position from the last Load, or zero when none was given. Unload
      // does not clear it.
      get { return _forcedPosition == null ? Vector3.zero : _forcedPosition.Value; }
    }

    public void Reparent(Transform seatParent, Vector3 seatPosition)
    {
      _transform.parent = seatParent;
      _transform.localPosition = seatPosition;
    }

    public void Unload()
    {
      _passenger = null;
      // Unload keeps the current parent and only resets the local position, so a seat moved by
      // Reparent stays under its new parent.
      _transform.localPosition = _defaultPosition;
    }

    public void Load(IPassenger passenger, Vector3? forcedPosition)
    {
      if (forcedPosition != null) {
        _transform.localPosition = forcedPosition.Value;
      }

      _forcedPosition = forcedPosition;

      _passenger = passenger;
      passenger.Visual.AssignSeat(this);
    }
  }
}
