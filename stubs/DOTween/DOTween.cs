// Stand-in for DOTween (Demigiant): the static entry points, enums and delegates the scripts use.
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate float EaseFunction(float time, float duration, float overshootOrAmplitude, float period);

    public enum Ease
    {
        /// <summary>
        /// Only some of the library's eases are declared here, and InCubic is among those left out.
        /// From OutCubic on, the integer values therefore differ from the library's Ease, where
        /// InCubic sits between InOutQuad and OutCubic.
        /// </summary>
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, OutCubic, InOutCubic,
        InQuart, InQuint, OutElastic, InBack, OutBack, InOutBack, OutBounce, InOutBounce
    }

    public enum LoopType { Restart, Yoyo }

    /// <summary>
    /// The library's RotateMode also has FastBeyond360 and LocalAxisAdd. With those left out,
    /// WorldAxisAdd is 1 here instead of 2.
    /// </summary>
    public enum RotateMode { Fast, WorldAxisAdd }

    public static class DOTween
    {
        public static Ease defaultEaseType = Ease.OutQuad;

        public static Tweener To(DG.Tweening.Core.DOGetter<float> getter,
            DG.Tweening.Core.DOSetter<float> setter, float endValue, float duration)
        {
            return TweenManager.Float(null, getter, setter, endValue, duration);
        }

        public static Tweener To(DG.Tweening.Core.DOSetter<float> setter, float startValue,
            float endValue, float duration)
        {
            return TweenManager.Float(null, () => startValue, setter, endValue, duration);
        }

        public static Sequence Sequence()
        {
            var s = new Sequence();
            TweenManager.Add(s);
            return s;
        }

        public static int Pause(object target)
        {
            return TweenManager.ForTarget(target, t => t.isPlaying = false);
        }

        public static int Play(object target)
        {
            return TweenManager.ForTarget(target, t => t.Play());
        }

        public static int Restart(object target)
        {
            return TweenManager.ForTarget(target, t => t.Restart());
        }

        public static int Kill(object target, bool complete = false)
        {
            return TweenManager.ForTarget(target, t => t.Kill(complete));
        }

        /// <summary>Kills every tween (the host and tests call it between runs).</summary>
        public static int KillAll(bool complete = false)
        {
            return TweenManager.ForTarget(null, t => t.Kill(complete), true);
        }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var s = DOTween.Sequence();
            s.AppendInterval(delay);
            s.onComplete = callback;
            s.ignoreTimeScale = ignoreTimeScale;
            return s;
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}
