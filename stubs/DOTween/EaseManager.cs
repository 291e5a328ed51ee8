// Stand-in for DOTween (Demigiant): the easing functions (Penner's equations) of the eases the scripts use.
using System;

namespace DG.Tweening.Core.Easing
{
    /// <summary>
    /// Only the eases in this stub's Ease enum have formulas here, whereas the library also
    /// evaluates expo, circ, elastic-in, bounce-in, flash and other eases.
    /// </summary>
    public static class EaseManager
    {
        private const float HalfPi = (float)(Math.PI / 2);
        private const float Pi = (float)Math.PI;

        public static float Evaluate(Ease easeType, EaseFunction customEase, float time, float duration,
            float overshootOrAmplitude, float period)
        {
            if (customEase != null) return customEase(time, duration, overshootOrAmplitude, period);
            float t = duration > 0f ? time / duration : 1f;
            float s = overshootOrAmplitude;
            switch (easeType)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * HalfPi);
                case Ease.OutSine: return (float)Math.Sin(t * HalfPi);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Pi * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
                case Ease.InQuart: return t * t * t * t;
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack:
                    t -= 1f;
                    return t * t * ((s + 1f) * t + s) + 1f;
                case Ease.InOutBack:
                    s *= 1.525f;
                    if (t < 0.5f)
                    {
                        t *= 2f;
                        return 0.5f * (t * t * ((s + 1f) * t - s));
                    }
                    t = t * 2f - 2f;
                    return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? 0.5f * (1f - OutBounce(1f - 2f * t)) : 0.5f * OutBounce(2f * t - 1f) + 0.5f;
                case Ease.OutElastic: return OutElastic(t, duration, overshootOrAmplitude, period);
                default: return 1f - (1f - t) * (1f - t); // OutQuad, the default ease
            }
        }

        private static float OutBounce(float t)
        {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f)
            {
                t -= 1.5f / 2.75f;
                return 7.5625f * t * t + 0.75f;
            }
            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return 7.5625f * t * t + 0.9375f;
            }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }

        private static float OutElastic(float t, float duration, float amplitude, float period)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            float p = period > 0f && duration > 0f ? period / duration : 0.3f;
            float s;
            if (amplitude < 1f)
            {
                amplitude = 1f;
                s = p / 4f;
            }
            else
            {
                s = p / (2f * Pi) * (float)Math.Asin(1f / amplitude);
            }
            return amplitude * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - s) * (2f * Pi) / p) + 1f;
        }
    }
}
