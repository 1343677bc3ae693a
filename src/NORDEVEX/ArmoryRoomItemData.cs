using System;

namespace NORDEVEX
{
    /// <summary>
    /// An item that starts locked and is unlocked in the armory room, with what it costs.
    /// </summary>
    [Serializable]
    public class ArmoryRoomItemData
    {
        public ItemID itemID;
        public Requirement requirement = new Requirement();
    }
}
