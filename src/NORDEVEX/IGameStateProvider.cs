using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The game flow as the rest of the game sees it: the chosen character and difficulty, the
    /// configuration, run start/end and the moves between menu, start area and floors.
    /// </summary>
    public interface IGameStateProvider
    {
        GameConfig GameConfig { get; }
        DifficultyModifierData CurrentDifficultyModifier { get; }
        CharacterData CurrentCharacterData { get; }
        bool IsCharacterSelected { get; }
        bool IsStageClearing { get; }
        bool IsFinalBossDie { get; }
        bool ShouldShowHUD { get; }
        bool EnableSystem { get; }
        /// <summary>Seconds of play in the current run (normal play and level ends only).</summary>
        float RunTime { get; }

        event Action OnRunStart;
        event Action OnRunEnd;
        /// <summary>Raised with true when the settings screen opens and false when it closes.</summary>
        event Action<bool> OnUISetting;

        void SetCameraFollow(Transform target, float damping);
        void StartRun();
        void RestartRun();
        void GoToMainMenu();
        void GoToCharacterSelect();
        void ReloadCharacter(bool emitCharacterLoadEvent, bool destroyCurrentHero = true, bool reloadAtPreviousPosition = false);
        void ProceedToVictory(bool isFinalVictory = false);
        void ProceedToNextLevel();
        void AddDamage(float damage, int hits);
    }
}
