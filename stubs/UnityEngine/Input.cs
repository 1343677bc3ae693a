// Stand-in for UnityEngine.Input: there is no keyboard, mouse or pad, so no key is held and the pointer rests where it was last put (the origin at first).
namespace UnityEngine
{
    public static class Input
    {
        static Input() => EngineLoop.Resetting += () => mousePosition = Vector3.zero;

        public static bool anyKey => false;

        public static bool anyKeyDown => false;

        public static Vector3 mousePosition { get; private set; }

        /// <summary>Stand-in only, the input fed: the pointer moves to this screen position and stays there.</summary>
        public static void MoveMouse(Vector3 position) => mousePosition = position;

        public static bool GetKey(KeyCode key) => false;

        public static bool GetKeyDown(KeyCode key) => false;

        public static bool GetMouseButtonDown(int button) => false;

        public static float GetAxisRaw(string axisName) => 0f;
    }

    public enum KeyCode
    {
        None,
        A, C, D, E, G, H, J, K, L, O, P, R, U, V, X, Z,
        Alpha5, Alpha6,
        Comma, Minus, Period, Semicolon, Slash, Space, RightBracket,
        KeypadMultiply, KeypadPlus,
        LeftAlt, LeftShift, RightShift
    }
}
