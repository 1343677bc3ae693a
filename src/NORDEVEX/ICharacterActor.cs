/*
 * Contract for changing the hero from outside its own code. IsMovementLocked and IsReviving are
 * writable, so any holder of this interface can set them and other callers read the result.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Actions on the hero: gold, health, power-ups, stat rebuilds, locks and appearance.
    /// </summary>
    public interface ICharacterActor
    {
        Transform CharacterTransform { get; }
        DebuffManager DebuffManager { get; }
        bool IsCharacterInitialized { get; }
        bool IsMovementLocked { get; set; }
        bool IsReviving { get; set; }
        bool RebuildStatEachTimeLevelUp { get; }

        void AddGold(int amount, bool isSell = false);
        void RemoveGold(int amount, bool isBuy = false);
        void ClearInventoryPoints();

        /// <summary>
        /// Returns a bool, unlike ReduceHealthPoint. The flags choose the sound and the pop-up
        /// number, and whether the heal counts as a healing effect, which is on by default.
        /// </summary>
        bool RestoreHealthpoint(float hp, bool sfx, bool spawnNumberOnChanges, HealthRestorationSource source,
            bool isHealingEffect = true);
        void ReduceHealthPoint(float hp);
        void AddRevival(int amount);

        void AddPermanentPowerUp(Powerup powerup);
        void AddTemporaryPowerUp(Powerup powerup, int duration);
        void RebuildStat();
        CharacterStat GetRealCharacterStat();

        void SetPositionCharacter(Vector3 position);
        /// <summary>
        /// Both take a callback, so a caller that must wait for the fade passes its next step here.
        /// </summary>
        void FadeCharacter(Action completeCallback);
        void ShowCharacter(Action completeCallback);
    }
}
