namespace NORDEVEX
{
    /// <summary>
    /// The device the hero is being controlled with in combat.
    /// </summary>
    public enum GameControlState
    {
        MouseKeyboard = 0,
        Gamepad = 1,
        TWIN_STICK = 2,
    }
}
