using System;

namespace NORDEVEX
{
    /// <summary>
    /// Pausing and resuming the game.
    /// </summary>
    public interface IPauseGame
    {
        event Action OnPauseGame;
        event Action OnUnpauseGame;
        /// <summary>True only in the frame in which Back closed the pause menu.</summary>
        bool UsingKeyBack { get; }
        void PauseGame();
        void UnpauseGame();
    }
}
