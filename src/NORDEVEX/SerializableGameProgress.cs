using System;
using NORDEVEX.UI;

namespace NORDEVEX
{
    /// <summary>
    /// A run in progress as saved: the inventory board and the hero's progress.
    /// </summary>
    [Serializable]
    public class SerializableGameProgress
    {
        public SerializableInventoryData inventoryData;
        public SerializableCharacterData characterData;
    }
}
