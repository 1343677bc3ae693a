using System;

namespace NORDEVEX
{
    /// <summary>
    /// The starting weapon, item and difficulty a player picked for a character; saved as a list
    /// by the data manager.
    /// </summary>
    [Serializable]
    public struct StarterSelectionData
    {
        public CharacterID characterID;
        public ItemID weaponID;
        public ItemID itemID;
        public DifficultyID difficultyID;

        /// <summary>
        /// True for the placeholder returned when nothing is stored for a character.
        /// </summary>
        public bool IsNull()
        {
            return characterID == CharacterID.INVALID || characterID == CharacterID.None;
        }
    }
}
