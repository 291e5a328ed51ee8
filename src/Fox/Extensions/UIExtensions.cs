using System;
using DG.Tweening;
using Fox.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Fox.Extensions
{
    /// <summary>
    /// The SafeAdd* methods replace the button's earlier listeners, since screens and popups add
    /// theirs again each time they show; null actions are skipped.
    /// </summary>
    public static class UIExtensions
    {
        public static void SafeAddListener(this Button button, UnityAction action)
        {
            button.SafeAddListeners(action);
        }

        public static void SafeAddListeners(this Button button, params UnityAction[] actions)
        {
            button.onClick.RemoveAllListeners();
            foreach (var action in actions)
            {
                if (action != null)
                {
                    button.onClick.AddListener(action);
                }
            }
        }

        public static void AddListener(this EventTrigger trigger, EventTriggerType type, Action<PointerEventData> action)
        {
            var entry = new EventTrigger.Entry { eventID = type };
            entry.callback.AddListener(data => action(data as PointerEventData));
            trigger.triggers.Add(entry);
        }

        public static T ApplySettings<T>(this T tween, TweenSetup setup) where T : Tween
        {
            tween.SetEase(setup.Ease).SetDelay(setup.Delay);
            return tween;
        }

        /// <summary>
        /// Counts the label from one value to another after delay; onUpdate runs on every step
        /// shown, onComplete at the end, when punch also punches the label's scale.
        /// </summary>
        public static Tween CountLabelToValue(this TextMeshProUGUI label, int from, int to, float duration, float delay, bool useThousandsSeparator,
            bool punch = false, string prefix = "", string suffix = "", Action onComplete = null, Action onUpdate = null)
        {
            Func<int, string> format = v => prefix + (useThousandsSeparator ? v.ToString("N0") : v.ToString()) + suffix;
            return CountLabel(label, from, to, duration, delay, format, punch, onComplete, onUpdate);
        }

        /// <summary>
        /// Counts a seconds label, shown with two digits.
        /// </summary>
        public static Tween CountTimeLabelToValue(this TextMeshProUGUI label, int from, int to, float duration, float delay, Action onUpdate = null)
        {
            return CountLabel(label, from, to, duration, delay, v => v.ToString("00"), false, null, onUpdate);
        }

        /// <summary>
        /// Moves the transform, keeping its distance from the camera, to the viewport point.
        /// </summary>
        public static void PlaceInScreenSpace(this Transform transform, Vector2 viewportPoint, Camera camera)
        {
            var depth = camera.WorldToViewportPoint(transform.position).z;
            transform.position = camera.ViewportToWorldPoint(new Vector3(viewportPoint.x, viewportPoint.y, depth));
        }

        /// <summary>
        /// The world point at the viewport point, at the rect's distance from the camera.
        /// </summary>
        public static Vector3 GetScreenSpacePosition(this RectTransform rectTransform, Vector2 viewportPoint, Camera camera)
        {
            var depth = camera.WorldToViewportPoint(rectTransform.position).z;
            return camera.ViewportToWorldPoint(new Vector3(viewportPoint.x, viewportPoint.y, depth));
        }

        /// <summary>
        /// The rect's area on the screen, in pixels.
        /// </summary>
        public static Rect GetScreenSpacePixelRect(this RectTransform rectTransform, Canvas canvas)
        {
            var min = ToScreen(canvas, rectTransform.TransformPoint(rectTransform.rect.min));
            var max = ToScreen(canvas, rectTransform.TransformPoint(rectTransform.rect.max));
            return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
        }

        /// <summary>
        /// Lays the group out again at once, by turning it off and on.
        /// </summary>
        public static void ForceRefresh(this HorizontalLayoutGroup group)
        {
            group.enabled = false;
            group.enabled = true;
        }

        /// <summary>
        /// A canvas without a camera (overlay) has its world points in screen pixels already.
        /// </summary>
        private static Vector3 ToScreen(Canvas canvas, Vector3 worldPoint)
        {
            return canvas.worldCamera == null ? worldPoint : canvas.worldCamera.WorldToScreenPoint(worldPoint);
        }

        private static Tween CountLabel(TextMeshProUGUI label, int from, int to, float duration, float delay, Func<int, string> format,
            bool punch, Action onComplete, Action onUpdate)
        {
            float value = from;
            var shown = from;
            label.text = format(from);
            return DOTween.To(() => value, v => value = v, to, duration).SetDelay(delay)
                .OnUpdate(() =>
                {
                    var current = Mathf.RoundToInt(value);
                    if (current == shown)
                    {
                        return;
                    }
                    shown = current;
                    label.text = format(current);
                    onUpdate?.Invoke();
                })
                .OnComplete(() =>
                {
                    label.text = format(to);
                    if (punch)
                    {
                        label.transform.DOPunchScale(Vector3.one * 0.2f, 0.3f);
                    }
                    onComplete?.Invoke();
                });
        }
    }
}
