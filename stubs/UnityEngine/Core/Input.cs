// Stand-in for the Unity engine: Input, holding the key, mouse and touch state that the host or a test sets.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        PageUp = 280,
        PageDown = 281
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> _keys = new HashSet<KeyCode>();
        private static readonly HashSet<int> _buttons = new HashSet<int>();
        private static HashSet<KeyCode> _lastKeys = new HashSet<KeyCode>(), _keysDown = new HashSet<KeyCode>(), _keysUp = new HashSet<KeyCode>();
        private static HashSet<int> _lastButtons = new HashSet<int>(), _buttonsDown = new HashSet<int>(), _buttonsUp = new HashSet<int>();
        private static Touch[] _touches = new Touch[0];

        public static Vector3 mousePosition { get; private set; }

        public static bool anyKey => _keys.Count > 0 || _buttons.Count > 0;

        public static int touchCount => _touches.Length;

        /// <summary>
        /// The touches given to SetTouches are returned unchanged, phase included, on every frame
        /// until SetTouches or Clear replaces them, unlike Unity, where a touch's phase moves on by
        /// itself from Began to Moved or Stationary and then to Ended.
        /// </summary>
        public static Touch GetTouch(int index) => _touches[index];

        public static bool GetKey(KeyCode key) => _keys.Contains(key);

        public static bool GetKeyDown(KeyCode key) => _keysDown.Contains(key);

        public static bool GetKeyUp(KeyCode key) => _keysUp.Contains(key);

        public static bool GetKeyDown(string name) => GetKeyDown(Parse(name));

        public static bool GetMouseButton(int button) => _buttons.Contains(button);

        public static bool GetMouseButtonDown(int button) => _buttonsDown.Contains(button);

        public static bool GetMouseButtonUp(int button) => _buttonsUp.Contains(button);

        /// <summary>Not part of Unity: holds or releases a key (GetKeyDown/Up report it on the next frame).</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            if (held)
            {
                _keys.Add(key);
            }
            else
            {
                _keys.Remove(key);
            }
        }

        /// <summary>Not part of Unity: holds or releases a mouse button.</summary>
        public static void SetMouseButton(int button, bool held)
        {
            if (held)
            {
                _buttons.Add(button);
            }
            else
            {
                _buttons.Remove(button);
            }
        }

        /// <summary>Not part of Unity.</summary>
        public static void SetMousePosition(Vector3 position) => mousePosition = position;

        /// <summary>Not part of Unity: the touches of the next frames.</summary>
        public static void SetTouches(params Touch[] touches) => _touches = touches ?? new Touch[0];

        private static KeyCode Parse(string name)
        {
            string n = name.Replace(" ", "");
            if (n.Length == 1 && char.IsDigit(n[0]))
            {
                return KeyCode.Alpha0 + (n[0] - '0');
            }
            switch (n.ToLowerInvariant())
            {
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "enter": return KeyCode.Return;
            }
            if (Enum.TryParse(n, true, out KeyCode key))
            {
                return key;
            }
            throw new ArgumentException($"Input Key named: {name} is unknown");
        }

        internal static void BeginFrame()
        {
            _keysDown = new HashSet<KeyCode>(_keys.Except(_lastKeys));
            _keysUp = new HashSet<KeyCode>(_lastKeys.Except(_keys));
            _lastKeys = new HashSet<KeyCode>(_keys);
            _buttonsDown = new HashSet<int>(_buttons.Except(_lastButtons));
            _buttonsUp = new HashSet<int>(_lastButtons.Except(_buttons));
            _lastButtons = new HashSet<int>(_buttons);
        }

        internal static void Clear()
        {
            _keys.Clear();
            _buttons.Clear();
            _touches = new Touch[0];
            mousePosition = Vector3.zero;
            BeginFrame();
        }
    }
}
