namespace NORDEVEX.FSM
{
    /// <summary>
    /// States of the in-run game state machine. The files name the same state in several ways, so
    /// the other names are aliases of the canonical ones (same value): a state entered under one
    /// name is seen under every alias.
    /// </summary>
    public enum StateID
    {
        /// <summary>Normal play, in a run or in the start area.</summary>
        NORMAL = 0,
        PAUSE = 1,
        /// <summary>The inventory management screen between floors.</summary>
        INVENTORY = 3,
        /// <summary>A floor is cleared.</summary>
        STAGECLEAR = 4,
        /// <summary>End of a level.</summary>
        END = 5,
        /// <summary>The final victory of a run.</summary>
        VICTORY = 6,
        /// <summary>The hero died: game over.</summary>
        DEAD = 7,
        LOADING = 8,
        NARRATION = 9,
        MAINMENU = 10,

        Default = NORMAL,
        GameState = NORMAL,
        Gameplay = NORMAL,
        GamePlay = NORMAL,
        Game = NORMAL,
        Core_Play = NORMAL,
        LevelInGame = NORMAL,
        PlaySession = NORMAL,
        HomeZone = NORMAL,
        Mainloop = NORMAL,
        STATE_ID_COMBAT = NORMAL,
        /// <summary>Play in a level, as the character manager names it: its regeneration, dash
        /// and post-hit grace run in it, and the game enters play as NORMAL.</summary>
        LEVELING = NORMAL,

        Paused = PAUSE,
        RunGameStatePaused = PAUSE,
        STATE_ID_COMBAT_PAUSED = PAUSE,

        BossDefeat = STAGECLEAR,
        RunSummary = VICTORY,
        GameOver = DEAD,
        InitLoad = LOADING,
        Intro = NARRATION,
        MainMenu = MAINMENU,
        Title = MAINMENU
    }
}
