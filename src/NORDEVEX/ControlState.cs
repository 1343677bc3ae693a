namespace NORDEVEX
{
    /// <summary>
    /// The control mode. There are three: mouse with keyboard, keyboard only, gamepad. The files
    /// name them in many ways; the other names are aliases of these three (same value), chosen by
    /// what each check does: pointer hover and click handlers only act in the mouse mode.
    /// </summary>
    public enum ControlState
    {
        KeyBoardMouse = 0,
        KeyboardOnly = 1,
        Gamepad = 2,

        // Mouse (pointer) mode.
        Mouse = KeyBoardMouse,
        MOUSE = KeyBoardMouse,
        MouseAndKeyboard = KeyBoardMouse,
        KeyboardAndMouse = KeyBoardMouse,
        Mouse_KeyBoard = KeyBoardMouse,
        JoystickMouse = KeyBoardMouse,
        Keyboard = KeyBoardMouse,
        Gameplay = KeyBoardMouse,
        GamePlay = KeyBoardMouse,
        Game = KeyBoardMouse,
        GameOnGoing = KeyBoardMouse,
        GameUI = KeyBoardMouse,
        PlayerControl = KeyBoardMouse,
        NotControl = KeyBoardMouse,
        Character = KeyBoardMouse,
        Normal = KeyBoardMouse,
        UIMENU = KeyBoardMouse,
        None = KeyBoardMouse,

        // Cursor hidden, keyboard navigation.
        Hidden = KeyboardOnly,

        // Gamepad.
        Controller = Gamepad
    }
}
