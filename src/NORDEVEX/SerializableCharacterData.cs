using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    /// <summary>
    /// The hero's progress in a run, as saved: public fields only, so it round-trips through the
    /// save file.
    /// </summary>
    [Serializable]
    public class SerializableCharacterData
    {
        public CharacterID characterID;
        public double experience;
        public int gold;
        public int metaCurrency;
        public List<int> inventoryPoints = new List<int>();
        public int level;
    }
}
