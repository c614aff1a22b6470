// Stand-in for the Unity engine (UnityEngine): keyboard input (Input, KeyCode) and the GUI key event (Event).
namespace UnityEngine
{
    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Player.down.Contains(key);
    }

    public enum EventType { KeyDown }

    public class Event
    {
        public EventType type;
        public KeyCode keyCode;

        /// <summary>
        /// During OnGUI, a KeyDown event for a key pressed this frame; else null.
        /// </summary>
        public static Event current { get; internal set; }
    }

    public enum KeyCode
    {
        None,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        Return, Space, Escape, UpArrow, DownArrow, RightArrow, LeftArrow, Plus, Minus, SysReq
    }
}
