// Stands in for UnityEngine's legacy Input and KeyCode; reads InputFeed, which the start's script feeds each frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote, Hash, Dollar, Percent, Ampersand, Quote, LeftParen, RightParen, Asterisk, Plus, Comma,
        Minus, Period, Slash, Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon, Less, Equals, Greater, Question, At, LeftBracket = 91, Backslash, RightBracket, Caret,
        Underscore, BackQuote, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftCurlyBracket = 123, Pipe, RightCurlyBracket, Tilde, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadPeriod,
        KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand = 309, LeftCommand = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313, Help = 315, Print, SysReq, Break, Menu,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    /// <summary>Stand-in only: the keyboard and mouse that Input reads. Set before a frame; per-frame values clear after it.</summary>
    public static class InputFeed
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), heldBefore = new HashSet<KeyCode>();
        internal static Vector2 mouseDelta, scroll;
        internal static string text = "";

        /// <summary>Holds (true) or releases (false) a key or mouse button (KeyCode.Mouse0...). As in Unity, pressing
        /// Backspace also types '\b' into inputString.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (!down) held.Remove(key);
            else if (held.Add(key) && key == KeyCode.Backspace) text += "\b";
        }
        public static void MoveMouse(float dx, float dy) => mouseDelta += new Vector2(dx, dy);
        public static void Scroll(float dy) => scroll += new Vector2(0, dy);
        public static void Type(string s) => text += s;
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => InputFeed.held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => InputFeed.held.Contains(key) && !InputFeed.heldBefore.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !InputFeed.held.Contains(key) && InputFeed.heldBefore.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static Vector2 mouseScrollDelta => InputFeed.scroll;
        public static string inputString => InputFeed.text;

        static float Pair(KeyCode neg, KeyCode neg2, KeyCode pos, KeyCode pos2)
            => (GetKey(pos) || GetKey(pos2) ? 1f : 0f) - (GetKey(neg) || GetKey(neg2) ? 1f : 0f);

        /// <summary>
        /// Only these five axes exist here, each bound to fixed keys. Unity reads its axes from the
        /// project's Input Manager settings.
        /// </summary>
        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X": return InputFeed.mouseDelta.x;
                case "Mouse Y": return InputFeed.mouseDelta.y;
                case "Mouse ScrollWheel": return InputFeed.scroll.y * 0.1f;
                case "Horizontal": return Pair(KeyCode.A, KeyCode.LeftArrow, KeyCode.D, KeyCode.RightArrow);
                case "Vertical": return Pair(KeyCode.S, KeyCode.DownArrow, KeyCode.W, KeyCode.UpArrow);
                default: throw new System.ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }
        /// <summary>
        /// There is no smoothing here. In Unity, GetAxis eases keyboard axes toward their target by
        /// each axis's sensitivity and gravity, while GetAxisRaw does not.
        /// </summary>
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);

        internal static void EndFrame()
        {
            InputFeed.heldBefore.Clear();
            InputFeed.heldBefore.UnionWith(InputFeed.held);
            InputFeed.mouseDelta = Vector2.zero;
            InputFeed.scroll = Vector2.zero;
            InputFeed.text = "";
        }
    }
}
