using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Fox
{
    public static class FoxExtensions
    {
        public static void SetAlpha(this Graphic graphic, float alpha)
        {
            var color = graphic.color;
            color.a = alpha;
            graphic.color = color;
        }

        public static void SetAlpha(this Material material, float alpha)
        {
            var color = material.color;
            color.a = alpha;
            material.color = color;
        }

        /// <summary>
        /// Maps value from the in range onto the out range, clamping the input or the result when
        /// asked.
        /// </summary>
        public static float RemapValue(this float value, float inMin, float inMax, float outMin, float outMax, bool clampInput = false, bool clampOutput = false)
        {
            if (clampInput)
            {
                value = Mathf.Clamp(value, Mathf.Min(inMin, inMax), Mathf.Max(inMin, inMax));
            }
            var result = outMin + (value - inMin) / (inMax - inMin) * (outMax - outMin);
            return clampOutput ? Mathf.Clamp(result, Mathf.Min(outMin, outMax), Mathf.Max(outMin, outMax)) : result;
        }

        /// <summary>
        /// Fades the label out, swaps the text, and fades it back in, over duration each way.
        /// </summary>
        public static void CrossFadeTo(this TextMeshProUGUI label, string text, float duration)
        {
            label.DOKill();
            label.DOFade(0f, duration).OnComplete(() =>
            {
                label.text = text;
                label.DOFade(1f, duration);
            });
        }
    }
}
