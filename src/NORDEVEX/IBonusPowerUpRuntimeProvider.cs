using System.Collections.Generic;

namespace NORDEVEX
{
    /// <summary>
    /// The runtime stat bonus table: resolvers that change stats while playing, and the bonus
    /// values they and the character perks give, summed per stat.
    /// </summary>
    public interface IBonusPowerUpRuntimeProvider
    {
        Dictionary<InstancedItem, DynamicPowerUpResolver> DynamicResolverRunTime { get; }

        void UpdateBonusTable(CharacterData characterData, CharacterStat characterStat, bool rebuildStat = false, IItemCollection itemCollection = null);

        void ClearPowerUpBonus(CharacterStat characterStat);

        float GetBonusPowerUpRunTime(PowerUpStatID powerUpStatID, bool containPerk);
    }
}
