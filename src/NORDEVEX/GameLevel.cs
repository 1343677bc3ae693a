/*
 * Lists the game's levels; only Level0 is defined so far.
 */
namespace NORDEVEX
{
    public enum GameLevel
    {
        Level0,
    }
}
