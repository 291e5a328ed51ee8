using System;
using DG.Tweening;
using UnityEngine;

namespace Fox.UI
{
    /// <summary>
    /// Serialized tween values; ApplySettings puts the ease and delay on a tween.
    /// </summary>
    [Serializable]
    public class TweenSetup
    {
        [SerializeField] private float _duration = 0.3f;
        [SerializeField] private float _delay;
        [SerializeField] private Ease _ease = Ease.OutQuad;
        [SerializeField] private float _floatMultiplier = 1f;

        public float Duration => _duration;

        public float Delay => _delay;

        public Ease Ease => _ease;

        public float FloatMultiplier => _floatMultiplier;
    }
}
