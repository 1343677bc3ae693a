using System;

namespace NORDEVEX
{
    /// <summary>
    /// Set-bonus increase an item receives from its placement: extra set pieces and the summed
    /// effectiveness bonus.
    /// </summary>
    [Serializable]
    public struct IncreaseSetBonusData
    {
        public int numberIncreaseBonus;
        public float bonusEffectiveness;
    }
}
