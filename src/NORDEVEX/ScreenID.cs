/*
 * Seven menu screen IDs; MainMenu is 0, so it is the default.
 */
using FlexFramework.Excel;

namespace NORDEVEX
{
    public enum ScreenID
    {
        MainMenu,
        CharacterSelect,
        DifficultySelect,
        Settings,
        Unlock,
        Credits,
        ViewArmory,
    }
}
