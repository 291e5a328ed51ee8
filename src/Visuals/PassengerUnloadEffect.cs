using Fox;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Visuals
{
    /// <summary>
    /// Pooled effect shown on the lift when passengers get off; it goes back to the pool after
    /// Duration seconds.
    /// </summary>
    public class PassengerUnloadEffect : PoolableFoxBase
    {
        [UsedImplicitly, SerializeField]
        private float _duration = 1.5f;

        public float Duration => _duration;
    }
}
