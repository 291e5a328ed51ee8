/*
 * Holds a seat position that callers set and read freely.
 */
using DG.Tweening;
using UnityEngine;

namespace Valdaro.Gameplay
{
    public class PassengerSeating : IPassengerSeating
    {
        public PassengerSeating() { }

        public Vector3 Position { get; set; }
    }
}
