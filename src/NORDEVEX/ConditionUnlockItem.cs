using System;

namespace NORDEVEX
{
    /// <summary>
    /// The condition part of an armory requirement: the kind of condition, and its count, tag or
    /// message where the kind needs one.
    /// </summary>
    [Serializable]
    public class ConditionUnlockItem
    {
        public ConditionUnlock conditionUnlock = ConditionUnlock.NoUnlock;
        public int number;
        public ItemTag itemTag;
        public string description;
    }
}
