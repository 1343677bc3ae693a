namespace NORDEVEX.FSM
{
    /// <summary>
    /// Other names of game states, cast to and from StateID, so each value equals the StateID it
    /// names.
    /// </summary>
    public enum GameStateID
    {
        RUNNING = (int)StateID.NORMAL,
        LEVEL_COMPLETE = (int)StateID.STAGECLEAR,
        MainMenu = (int)StateID.MAINMENU
    }
}
