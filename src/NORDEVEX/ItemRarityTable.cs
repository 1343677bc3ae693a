using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Shop tables of the item manifest: the tier weights per shop level (raised for the higher
    /// tiers by luck), the reroll cost, and how many accessories a shop offers.
    /// </summary>
    [Serializable]
    public class ItemRarityTable
    {
        /// <summary>
        /// Tier weights from a shop level on; tierWeights[i] is the weight of tier i.
        /// </summary>
        [Serializable]
        public class LevelTierChance
        {
            public int level;
            public List<float> tierWeights = new List<float>();
        }

        /// <summary>
        /// What a luck value does to a roll: each tier's weight is multiplied by its entry.
        /// </summary>
        [Serializable]
        public class LuckChance
        {
            public int luck;
            public List<float> tierMultipliers = new List<float>();

            public float GetMultiplier(ItemRarity rarity)
            {
                var index = (int)rarity;
                return index >= 0 && index < tierMultipliers.Count ? tierMultipliers[index] : 1f;
            }
        }

        /// <summary>
        /// How many accessories the shop offers, from an owned weapon count on.
        /// </summary>
        [Serializable]
        public class ItemCountRange
        {
            public int minWeaponCount;
            public int itemMin;
            public int itemMax;
        }

        public List<LevelTierChance> levelTierChances = new List<LevelTierChance>
        {
            new LevelTierChance { level = 0, tierWeights = new List<float> { 100f, 0f, 0f, 0f } },
            new LevelTierChance { level = 3, tierWeights = new List<float> { 80f, 20f, 0f, 0f } },
            new LevelTierChance { level = 6, tierWeights = new List<float> { 60f, 30f, 10f, 0f } },
            new LevelTierChance { level = 9, tierWeights = new List<float> { 45f, 35f, 15f, 5f } }
        };

        [Tooltip("Fraction added to a tier's weight per point of luck, per tier.")]
        public List<float> luckBonusPerPoint = new List<float> { 0f, 0.01f, 0.01f, 0.01f };

        [Header("Reroll")]
        public int baseRollCost = 1;
        public int rollCostPerLevel = 1;
        public int rollCostPerReroll = 1;

        [Header("Accessories")]
        public List<ItemCountRange> itemCountRanges = new List<ItemCountRange>
        {
            new ItemCountRange { minWeaponCount = 0, itemMin = 1, itemMax = 2 }
        };

        /// <summary>
        /// Weight multipliers for a luck value: 1 + luck * luckBonusPerPoint of each tier, never
        /// below 0.
        /// </summary>
        public LuckChance GetLuckChance(int luck)
        {
            var result = new LuckChance { luck = luck };
            for (var i = 0; i < luckBonusPerPoint.Count; i++)
            {
                result.tierMultipliers.Add(Mathf.Max(0f, 1f + luck * luckBonusPerPoint[i]));
            }

            return result;
        }

        /// <summary>
        /// Rolls a tier with the weights of the highest entry at or below shopLevel, each
        /// multiplied by the luck multipliers unless ignoreLuck. Common when no tier has weight.
        /// </summary>
        public ItemRarity RollTier(int shopLevel, LuckChance luckChance, URandom random, bool ignoreLuck)
        {
            var entry = GetLevelEntry(shopLevel);
            if (entry == null || entry.tierWeights == null)
            {
                return ItemRarity.Common;
            }

            var table = new ChancefTable<ItemRarity>();
            var tierCount = Mathf.Min(entry.tierWeights.Count, (int)InstancedItem.MaxTier() + 1);
            for (var i = 0; i < tierCount; i++)
            {
                var rarity = (ItemRarity)i;
                var weight = entry.tierWeights[i];
                if (!ignoreLuck && luckChance != null)
                {
                    weight *= luckChance.GetMultiplier(rarity);
                }

                table.AddRange(weight, rarity);
            }

            return table.CanRoll ? table.RollWithinMaxRange(random) : ItemRarity.Common;
        }

        /// <summary>
        /// Gold cost of a paid reroll: the base cost, plus a step per floor and per reroll already
        /// paid.
        /// </summary>
        public int GetRollCostForLevel(int level, int rerollCount)
        {
            return Mathf.Max(0, baseRollCost + rollCostPerLevel * level + rollCostPerReroll * rerollCount);
        }

        /// <summary>
        /// The accessory count range for an owned weapon count: the entry with the highest
        /// minWeaponCount not above it (the first entry when none is).
        /// </summary>
        public ItemCountRange GetItemCountRange(int weaponCount)
        {
            ItemCountRange result = null;
            foreach (var range in itemCountRanges)
            {
                if (range.minWeaponCount <= weaponCount && (result == null || range.minWeaponCount >= result.minWeaponCount))
                {
                    result = range;
                }
            }

            if (result == null && itemCountRanges.Count > 0)
            {
                result = itemCountRanges[0];
            }

            return result ?? new ItemCountRange();
        }

        private LevelTierChance GetLevelEntry(int shopLevel)
        {
            LevelTierChance result = null;
            foreach (var entry in levelTierChances)
            {
                if (entry.level <= shopLevel && (result == null || entry.level >= result.level))
                {
                    result = entry;
                }
            }

            if (result == null && levelTierChances.Count > 0)
            {
                result = levelTierChances[0];
            }

            return result;
        }
    }
}
