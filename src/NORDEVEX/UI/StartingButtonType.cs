/*
 * Starting screen button kinds; None is 0, so it is the default.
 */
namespace NORDEVEX.UI
{
    public enum StartingButtonType
    {
        None,
        CharacterClass,
        Weapon,
        Item,
        Difficulty
    }
}
