using System;

namespace NORDEVEX
{
    /// <summary>
    /// What unlocking an armory item costs: amounts of the two meta materials and an unlock
    /// condition.
    /// </summary>
    [Serializable]
    public class Requirement
    {
        public int material1;
        public int material2;
        public ConditionUnlockItem conditionUnlockItem = new ConditionUnlockItem();
    }
}
