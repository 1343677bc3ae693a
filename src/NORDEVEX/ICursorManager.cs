namespace NORDEVEX
{
    /// <summary>
    /// The active control mode (mouse, keyboard only, gamepad) and the cursor that goes with it.
    /// </summary>
    public interface ICursorManager
    {
        ControlState GameControlState { get; set; }
        bool UseUIGame { get; set; }
        bool IsCharacterInitialized { get; set; }
        /// <summary>Locking freezes mode switching and hides and locks the cursor.</summary>
        void LockGameControlState(bool isLock);
    }
}
