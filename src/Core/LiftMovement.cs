/*
 * Groups the animation curves that shape lift motion: thrust up and down with their falloffs,
 * docking, gravity falloff and a screen-limit curve. It only stores them and exposes them
 * read-only, leaving evaluation to callers. LiftLibrary holds one instance as its Curves.
 */
using System;
using UnityEngine;
using JetBrains.Annotations;

namespace Valdaro.Core {
    [Serializable]
    public class LiftMovement {
        /// <summary>
        /// Set only through Unity serialization, since there are no setters; nothing here checks
        /// for missing curves.
        /// </summary>
        [UsedImplicitly] [SerializeField] private AnimationCurve _thrustUp;
        [UsedImplicitly] [SerializeField] private AnimationCurve _thrustDown;
        [UsedImplicitly] [SerializeField] private AnimationCurve _thrustUpFalloff;
        [UsedImplicitly] [SerializeField] private AnimationCurve _thrustDownFalloff;
        [UsedImplicitly] [SerializeField] private AnimationCurve _docking;
        [UsedImplicitly] [SerializeField] private AnimationCurve _gravityFalloff;
        [UsedImplicitly] [SerializeField] private AnimationCurve _screenLimitCurve;

        public AnimationCurve Docking => _docking;

        public AnimationCurve ThrustUpFalloff => _thrustUpFalloff;

        public AnimationCurve ThrustDownFalloff => _thrustDownFalloff;

        public AnimationCurve ThrustDown => _thrustDown;

        public AnimationCurve ThrustUp => _thrustUp;

        public AnimationCurve GravityFalloff => _gravityFalloff;

        public AnimationCurve ScreenLimitCurve => _screenLimitCurve;
    }
}
