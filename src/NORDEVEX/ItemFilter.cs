using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    /// <summary>
    /// Game-config filter of the items a build offers (shop rolls, armory). An item passes unless
    /// it is excluded by id or by one of its tags; with useAllowList set it must also be listed in
    /// allowedItems.
    /// </summary>
    [Serializable]
    public class ItemFilter
    {
        public bool useAllowList;
        public List<ItemID> allowedItems = new List<ItemID>();
        public List<ItemID> excludedItems = new List<ItemID>();
        public List<ItemTag> excludedTags = new List<ItemTag>();

        public bool IsValid(InventoryItemData item)
        {
            if (item == null)
            {
                return false;
            }

            if (useAllowList && (allowedItems == null || !allowedItems.Contains(item.ItemID)))
            {
                return false;
            }

            if (excludedItems != null && excludedItems.Contains(item.ItemID))
            {
                return false;
            }

            if (excludedTags != null)
            {
                foreach (var tag in excludedTags)
                {
                    if (item.HasTag(tag))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
