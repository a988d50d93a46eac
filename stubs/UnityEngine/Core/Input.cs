// Stand-in for the Unity engine (UnityEngine): Input (returns the state the Player sets through Engine).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static Vector3 s_MousePosition;
        internal static float s_ScrollPending, s_Scroll;
        internal static string s_InputStringPending = "", s_InputString = "";
        static Vector3 s_LastMouse;
        static Vector2 s_MouseDelta;
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        static readonly List<(KeyCode key, bool down)> s_Pending = new List<(KeyCode, bool)>();
        static bool s_FrameBegun;

        internal static KeyCode MouseKey(int button) => KeyCode.Mouse0 + button;

        internal static void Press(KeyCode key) => s_Pending.Add((key, true));
        internal static void Release(KeyCode key) => s_Pending.Add((key, false));

        // Events set before a frame show in that frame: GetKeyDown/Up for that frame, GetKey from then on.
        internal static void BeginFrame()
        {
            string typed = "";
            foreach (var (key, down) in s_Pending)
            {
                if (down) { if (s_Held.Add(key)) { s_Down.Add(key); typed += Typed(key); } }
                else if (s_Held.Remove(key)) s_Up.Add(key);
            }
            s_Pending.Clear();
            s_Scroll = s_ScrollPending;
            s_ScrollPending = 0f;
            s_InputString = s_InputStringPending + typed.Replace("\0", "");
            s_InputStringPending = "";
            s_MouseDelta = s_FrameBegun ? new Vector2(s_MousePosition.x - s_LastMouse.x, s_MousePosition.y - s_LastMouse.y) : Vector2.zero;
            s_LastMouse = s_MousePosition;
            s_FrameBegun = true;
        }

        // The character a key types as it goes down (none for keys that type nothing), as a keyboard does.
        static char Typed(KeyCode key)
        {
            int k = (int)key;
            if (key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9) return (char)('0' + k - (int)KeyCode.Keypad0);
            if (key == KeyCode.KeypadPeriod) return '.';
            // Control keys type nothing in this stub, so Backspace and Return add no character to
            // inputString, whereas Unity puts '\b' and '\n' there.
            if (k < 32 || k > 126) return '\0';
            bool shift = s_Held.Contains(KeyCode.LeftShift) || s_Held.Contains(KeyCode.RightShift);
            return shift && k >= 'a' && k <= 'z' ? char.ToUpperInvariant((char)k) : (char)k;
        }

        internal static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            s_Scroll = 0f;
            s_InputString = "";
        }

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);

        public static bool GetMouseButton(int button) => s_Held.Contains(MouseKey(button));
        public static bool GetMouseButtonDown(int button) => s_Down.Contains(MouseKey(button));
        public static bool GetMouseButtonUp(int button) => s_Up.Contains(MouseKey(button));

        // The default input axes of a Unity project.
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);
        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Mouse ScrollWheel": return s_Scroll * 0.1f;
                case "Mouse X": return s_MouseDelta.x * 0.1f;
                case "Mouse Y": return s_MouseDelta.y * 0.1f;
                case "Horizontal": return Pair(KeyCode.RightArrow, KeyCode.D) - Pair(KeyCode.LeftArrow, KeyCode.A);
                case "Vertical": return Pair(KeyCode.UpArrow, KeyCode.W) - Pair(KeyCode.DownArrow, KeyCode.S);
                default: throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }
        static float Pair(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1f : 0f;

        public static Vector3 mousePosition => s_MousePosition;
        public static Vector2 mouseScrollDelta => new Vector2(0f, s_Scroll);
        /// <summary>
        /// These are fixed values here: a mouse is always reported and touch never is, whereas
        /// Unity reports the devices actually present.
        /// </summary>
        public static bool mousePresent => true;
        public static bool anyKeyDown => s_Down.Count > 0;
        public static string inputString => s_InputString;

        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
        public static bool touchSupported => false;
    }

    /// <summary>
    /// Unity's TouchPhase also has Moved, Stationary and Canceled; this stub defines only these
    /// two.
    /// </summary>
    public enum TouchPhase { Began = 0, Ended = 3 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Delete = 127, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262,
        Keypad7 = 263, Keypad8 = 264, Keypad9 = 265, KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268,
        KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279,
        PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291,
        F11 = 292, F12 = 293, F13 = 294, F14 = 295, F15 = 296,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55,
        Alpha8 = 56, Alpha9 = 57,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108,
        M = 109, N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120,
        Y = 121, Z = 122,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305,
        LeftControl = 306, RightAlt = 307, LeftAlt = 308, RightCommand = 309, RightApple = 309, LeftCommand = 310,
        LeftApple = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313, Help = 315, Print = 316, SysReq = 317,
        Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329
    }
}
