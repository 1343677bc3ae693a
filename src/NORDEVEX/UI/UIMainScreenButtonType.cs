/*
 * Main screen buttons; NewGame is an alias of Start, and both are 0.
 */
namespace NORDEVEX.UI
{
    public enum UIMainScreenButtonType
    {
        Start,
        Continue,
        Options,
        Exit,
        NewGame = Start
    }
}
