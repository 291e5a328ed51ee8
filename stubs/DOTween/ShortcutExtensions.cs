// Stand-in for DOTween (Demigiant): the shortcut extension methods (core, UI, audio and sprite modules) the scripts call.
using System;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        // ---- value helpers ----

        private static Tweener Float(object target, DOGetter<float> getter, DOSetter<float> setter, float end,
            float duration, bool snapping = false)
        {
            DOSetter<float> set = snapping ? v => setter((float)Math.Round(v)) : setter;
            return TweenManager.Float(target, getter, set, end, duration);
        }

        private static ValueTweener<Vector2> V2(object target, DOGetter<Vector2> getter, DOSetter<Vector2> setter,
            Vector2 end, float duration, bool snapping = false)
        {
            DOSetter<Vector2> set = snapping
                ? v => setter(new Vector2((float)Math.Round(v.x), (float)Math.Round(v.y)))
                : setter;
            return TweenManager.Create(target, getter, set, end, duration,
                (a, b, t) => new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t),
                (a, b) => new Vector2(a.x + b.x, a.y + b.y));
        }

        private static ValueTweener<Vector3> V3(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter,
            Vector3 end, float duration, bool snapping = false)
        {
            DOSetter<Vector3> set = snapping
                ? v => setter(new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)))
                : setter;
            return TweenManager.Create(target, getter, set, end, duration, LerpV3, (a, b) => a + b);
        }

        private static Vector3 LerpV3(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        private static Tweener ColorTween(object target, DOGetter<Color> getter, DOSetter<Color> setter, Color end,
            float duration)
        {
            return TweenManager.Create(target, getter, setter, end, duration,
                (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t,
                    a.a + (b.a - a.a) * t),
                (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a));
        }

        private static Color WithAlpha(Color c, float a)
        {
            return new Color(c.r, c.g, c.b, a);
        }

        private static float ShortestAngle(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return from + d;
        }

        private static Tweener Rotate(Transform target, Vector3 end, float duration, RotateMode mode, bool local)
        {
            if (mode == RotateMode.WorldAxisAdd)
            {
                var startRotation = Quaternion.identity;
                return V3(target, () =>
                {
                    startRotation = target.rotation;
                    return Vector3.zero;
                }, v => target.rotation = Quaternion.Euler(v) * startRotation, end, duration);
            }
            var t = local
                ? V3(target, () => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), end, duration)
                : V3(target, () => target.eulerAngles, v => target.rotation = Quaternion.Euler(v), end, duration);
            t.fixEnd = (s, e) => t.isRelative
                ? e
                : new Vector3(ShortestAngle(s.x, e.x), ShortestAngle(s.y, e.y), ShortestAngle(s.z, e.z));
            return t;
        }

        // ---- Transform ----

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.position.x, v =>
            {
                var p = target.position;
                target.position = new Vector3(v, p.y, p.z);
            }, endValue, duration, snapping);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.position.y, v =>
            {
                var p = target.position;
                target.position = new Vector3(p.x, v, p.z);
            }, endValue, duration, snapping);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return V3(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.localPosition.x, v =>
            {
                var p = target.localPosition;
                target.localPosition = new Vector3(v, p.y, p.z);
            }, endValue, duration, snapping);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.localPosition.y, v =>
            {
                var p = target.localPosition;
                target.localPosition = new Vector3(p.x, v, p.z);
            }, endValue, duration, snapping);
        }

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.localPosition.z, v =>
            {
                var p = target.localPosition;
                target.localPosition = new Vector3(p.x, p.y, v);
            }, endValue, duration, snapping);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return V3(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration,
            RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, endValue, duration, mode, false);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration,
            RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, endValue, duration, mode, true);
        }

        /// <summary>Punches the scale towards start + punch and springs back, vibrating `vibrato` times.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10,
            float elasticity = 1f)
        {
            // The library's DOPunchScale clamps elasticity to 0..1 and builds the punch from an
            // array of waypoints. This stub instead passes elasticity through unclamped and uses a
            // sine of vibrato half-waves under an envelope that stays flat up to the first peak
            // and then falls linearly to zero. A vibrato below 1 counts as 1, and a vibrato of 10
            // gives a first peak at t = 0.5 / 10 = 0.05.
            int halfWaves = Math.Max(1, vibrato);
            float firstPeak = 0.5f / halfWaves;
            return TweenManager.Create(target, () => target.localScale, v => target.localScale = v, Vector3.zero,
                duration, (start, unused, t) =>
                {
                    if (t >= 1f) return start;
                    float osc = (float)Math.Sin(t * Math.PI * halfWaves);
                    if (osc < 0f) osc *= elasticity;
                    float envelope = t < firstPeak ? 1f : (1f - t) / (1f - firstPeak);
                    return start + punch * (osc * envelope);
                }, (a, b) => a);
        }

        // ---- RectTransform ----

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration,
            bool snapping = false)
        {
            return Float(target, () => target.anchoredPosition.x,
                v => target.anchoredPosition = new Vector2(v, target.anchoredPosition.y), endValue, duration, snapping);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration,
            bool snapping = false)
        {
            return Float(target, () => target.anchoredPosition.y,
                v => target.anchoredPosition = new Vector2(target.anchoredPosition.x, v), endValue, duration, snapping);
        }

        public static Tweener DOAnchorMin(this RectTransform target, Vector2 endValue, float duration,
            bool snapping = false)
        {
            return V2(target, () => target.anchorMin, v => target.anchorMin = v, endValue, duration, snapping);
        }

        public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration,
            bool snapping = false)
        {
            return V2(target, () => target.anchorMax, v => target.anchorMax = v, endValue, duration, snapping);
        }

        public static Tweener DOPivotY(this RectTransform target, float endValue, float duration)
        {
            return Float(target, () => target.pivot.y, v => target.pivot = new Vector2(target.pivot.x, v), endValue,
                duration);
        }

        // ---- Camera, Material, renderers, UI, audio ----

        public static Tweener DOOrthoSize(this Camera target, float endValue, float duration)
        {
            return Float(target, () => target.orthographicSize, v => target.orthographicSize = v, endValue, duration);
        }

        public static Tweener DOColor(this Material target, Color endValue, float duration)
        {
            return ColorTween(target, () => target.color, v => target.color = v, endValue, duration);
        }

        public static Tweener DOFade(this Material target, float endValue, float duration)
        {
            return Float(target, () => target.color.a, v => target.color = WithAlpha(target.color, v), endValue,
                duration);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return Float(target, () => target.color.a, v => target.color = WithAlpha(target.color, v), endValue,
                duration);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return ColorTween(target, () => target.color, v => target.color = v, endValue, duration);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return Float(target, () => target.color.a, v => target.color = WithAlpha(target.color, v), endValue,
                duration);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return Float(target, () => target.alpha, v => target.alpha = v, endValue, duration);
        }

        public static Tweener DOValue(this Slider target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.value, v => target.value = v, endValue, duration, snapping);
        }

        public static Tweener DOPreferredSize(this LayoutElement target, Vector2 endValue, float duration,
            bool snapping = false)
        {
            return V2(target, () => new Vector2(target.preferredWidth, target.preferredHeight), v =>
            {
                target.preferredWidth = v.x;
                target.preferredHeight = v.y;
            }, endValue, duration, snapping);
        }

        public static Tweener DOMinSize(this LayoutElement target, Vector2 endValue, float duration,
            bool snapping = false)
        {
            return V2(target, () => new Vector2(target.minWidth, target.minHeight), v =>
            {
                target.minWidth = v.x;
                target.minHeight = v.y;
            }, endValue, duration, snapping);
        }

        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            return Float(target, () => target.volume, v => target.volume = v, endValue, duration);
        }

        public static Tweener DOSetFloat(this AudioMixer target, string floatName, float endValue, float duration)
        {
            return Float(target, () =>
            {
                target.GetFloat(floatName, out float current);
                return current;
            }, v => target.SetFloat(floatName, v), endValue, duration);
        }

        // ---- control by target ----

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        public static int DOKill(this Material target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        public static int DOPause(this Component target)
        {
            return DOTween.Pause(target);
        }

        public static int DOPlay(this Component target)
        {
            return DOTween.Play(target);
        }

        public static int DORestart(this Component target)
        {
            return DOTween.Restart(target);
        }
    }
}
