using UnityEngine.Events;
using UnityEngine.UI;
using Fox.Extensions;

namespace Valdaro.UI
{
    /// <summary>
    /// Listener setters (replacing earlier listeners, as SafeAddListener does) for the game's
    /// buttons and toggles that also play the tap sound ("ButtonTap", or "ButtonBackTap" for
    /// buttons that leave a screen) when pressed.
    /// </summary>
    public static class TapExtensions
    {
        private const string TapClip = "ButtonTap";
        private const string BackTapClip = "ButtonBackTap";

        public static void SafeAddListenerWithTap(this Button button, UnityAction action)
        {
            button.SafeAddListenersWithTap(action);
        }

        public static void SafeAddListenersWithTap(this Button button, params UnityAction[] actions)
        {
            button.SafeAddListeners(actions);
            button.onClick.AddListener(() => PlayTap(button, TapClip));
        }

        public static void SafeAddListenerWithBackTap(this Button button, UnityAction action)
        {
            button.SafeAddListeners(action);
            button.onClick.AddListener(() => PlayTap(button, BackTapClip));
        }

        public static void SafeAddListenerWithTap(this Toggle toggle, UnityAction<bool> action)
        {
            toggle.onValueChanged.RemoveAllListeners();
            if (action != null)
            {
                toggle.onValueChanged.AddListener(action);
            }
            toggle.onValueChanged.AddListener(isOn => PlayTap(toggle, TapClip));
        }

        private static void PlayTap(object caller, string clip)
        {
            caller.GetSoundManager()?.PlayClip(clip);
        }
    }
}
