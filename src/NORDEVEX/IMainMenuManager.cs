using System;

namespace NORDEVEX
{
    /// <summary>
    /// The main menu.
    /// </summary>
    public interface IMainMenuManager
    {
        bool IsStartGame { get; }
        /// <summary>Raised with true when the main menu is shown and false when it is hidden.</summary>
        event Action<bool> eventShowMainMenu;
        /// <summary>Leaves the menu for the start area.</summary>
        void StartGame();
    }
}
