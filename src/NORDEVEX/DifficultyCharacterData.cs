using System;

namespace NORDEVEX
{
    /// <summary>
    /// Saved difficulty progress of one character: maxDifficulty is the next difficulty to beat
    /// (one past the highest beaten).
    /// </summary>
    [Serializable]
    public struct DifficultyCharacterData
    {
        public CharacterID characterID;
        public DifficultyID maxDifficulty;
    }
}
