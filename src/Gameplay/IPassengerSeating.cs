/*
 * Exposes one settable Vector3; since Vector3 is a struct, changing one axis means assigning a
 * whole new vector.
 */
using UnityEngine;

namespace Valdaro.Gameplay
{
    public interface IPassengerSeating
    {
        Vector3 Position { get; set; }
    }
}
