using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The items the armory room sells: every item that starts locked, with its requirement.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/Manifest/ArmoryRoomItemManifest")]
    public class ArmoryRoomItemManifest : ScriptableObject
    {
        public List<ArmoryRoomItemData> lockItems = new List<ArmoryRoomItemData>();

        /// <summary>
        /// The requirement of a locked item; haveCondition is false, with an empty requirement
        /// (no cost, no condition), when the item is not in the list.
        /// </summary>
        public Requirement GetConditionUnlock(ItemID itemID, out bool haveCondition)
        {
            var entry = lockItems.Find(x => x != null && x.itemID == itemID);
            haveCondition = entry != null && entry.requirement != null;
            return haveCondition ? entry.requirement : new Requirement();
        }
    }
}
