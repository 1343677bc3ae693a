namespace NORDEVEX
{
    /// <summary>
    /// The cursor image (default, hand, grabbing hand).
    /// </summary>
    public interface ICursorSetterManager
    {
        void SetCursor(CursorState state);
        void SetCursorDefault();
        void SetCursorHandGrab();
        /// <summary>While locked, cursor changes are ignored.</summary>
        void LockCursor();
        void UnlockCursor();
    }
}
