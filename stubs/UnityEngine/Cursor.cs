// Stand-in for UnityEngine.Cursor: the mouse cursor's settings; there is no pointer to draw.
namespace UnityEngine
{
    public static class Cursor
    {
        static Cursor() => EngineLoop.Resetting += () =>
        {
            visible = true;
            lockState = CursorLockMode.None;
            Texture = null;
        };

        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; }

        /// <summary>Stand-in only: the cursor's image as last set; null is the system's arrow.</summary>
        public static Texture2D Texture { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => Texture = texture;
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public enum CursorMode
    {
        Auto,
        ForceSoftware
    }
}
