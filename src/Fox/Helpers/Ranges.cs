/*
 * Serializable min/max pairs edited in the inspector; IntRange gives derived values and FloatRange
 * can also be built in code.
 */
using System;
using UnityEngine;

namespace Fox.Helpers
{
    [Serializable]
    public class IntRange
    {
        [SerializeField] private int _min;
        [SerializeField] private int _max;

        public int Min => _min;

        public int Span => _max - _min;

        /// <summary>
        /// Integer division truncates, so min 1 and max 4 give 2.
        /// </summary>
        public int Average => (_min + _max) / 2;
    }

    [Serializable]
    public class FloatRange
    {
        [SerializeField] private float _min;
        [SerializeField] private float _max;

        public FloatRange(float min, float max)
        {
            _min = min;
            _max = max;
        }

        public float Min => _min;

        public float Max => _max;
    }
}
