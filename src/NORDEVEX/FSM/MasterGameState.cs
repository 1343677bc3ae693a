namespace NORDEVEX.FSM
{
    /// <summary>
    /// Top-level phase of the game. The files name the same phase in several ways; the other names
    /// are aliases of the canonical ones (same value).
    /// </summary>
    public enum MasterGameState
    {
        /// <summary>Before any phase is entered.</summary>
        Pregame = 0,
        /// <summary>The main menu.</summary>
        MenuStart = 1,
        /// <summary>The start area, where the hero, difficulty and armory are chosen.</summary>
        StartArea = 2,
        /// <summary>A run.</summary>
        InGame = 3,
        /// <summary>Not entered by the game's flow.</summary>
        TUTORIAL = 4,
        /// <summary>Not entered by the game's flow.</summary>
        Reset = 5,
        /// <summary>Not entered by the game's flow.</summary>
        EnterGame = 6,

        Menu = MenuStart,
        Game = InGame,
        LevelPlay = InGame,
        Playing = InGame,
        InField = InGame,
        GameStarted = InGame,
        GameEpilogue = InGame,
        Combat = InGame
    }
}
