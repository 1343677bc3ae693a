using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Counts the owned items of each tag and applies the tags' set bonuses to the character
    /// stat. Entry 0 of a tag's setBonuses is active with two tagged items, entry 1 with three,
    /// and the last entry stays active above that. An item's set-bonus increase from its placement
    /// adds extra pieces to its tags and scales their bonus by (1 + effectiveness).
    /// </summary>
    public class TagBonusProvider
    {
        private const int MinimumSetCount = 2;

        private readonly TagManifest _tagManifest;
        private readonly Dictionary<ItemTag, int> _tagCounts = new Dictionary<ItemTag, int>();
        private readonly Dictionary<ItemTag, float> _tagIncreases = new Dictionary<ItemTag, float>();

        public TagBonusProvider(TagManifest tagManifest)
        {
            _tagManifest = tagManifest;
        }

        public void Clear()
        {
            _tagCounts.Clear();
            _tagIncreases.Clear();
        }

        /// <summary>
        /// Recounts the tags over the items. Each item counts once per tag it has (data tags and
        /// dynamic tags), plus its placement's extra set pieces.
        /// </summary>
        public void UpdateBonus(IEnumerable<InstancedItem> items)
        {
            Clear();
            foreach (var item in items)
            {
                if (item == null || item.ItemData == null)
                {
                    continue;
                }

                var increase = item.IncreaseSetBonusData;
                var pieces = 1 + Mathf.Max(0, increase.numberIncreaseBonus);
                var counted = new List<ItemTag>();
                CountTags(item.ItemData.tags, counted, pieces, increase.bonusEffectiveness);
                CountTags(item.DynamicTags, counted, pieces, increase.bonusEffectiveness);
            }
        }

        /// <summary>
        /// Adds the active set bonus of every tag to the stat. bonusRealCount is the number of
        /// tags whose set bonus is active.
        /// </summary>
        public void ApplyBonus(CharacterData characterData, CharacterStat characterStat, CharacterStatMod characterStatMod, out int bonusRealCount)
        {
            bonusRealCount = 0;
            foreach (var pair in _tagCounts)
            {
                var tuple = GetActiveBonus(pair.Key, pair.Value);
                if (tuple == null)
                {
                    continue;
                }

                var effectiveness = 1f + GetIncrease(pair.Key);
                characterStat.AddPowerup(new Powerup
                {
                    powerupStatID = tuple.powerup.powerupStatID,
                    value = tuple.powerup.value * effectiveness
                }, characterStatMod);

                if (tuple.hasSecondary)
                {
                    characterStat.AddPowerup(new Powerup
                    {
                        powerupStatID = tuple.powerup2.powerupStatID,
                        value = tuple.powerup2.value * effectiveness
                    }, characterStatMod);
                }

                bonusRealCount++;
            }
        }

        /// <summary>
        /// How many set pieces of the tag are owned.
        /// </summary>
        public int GetValue(ItemTag tag)
        {
            return tag != null && _tagCounts.TryGetValue(tag, out var count) ? count : 0;
        }

        /// <summary>
        /// True when some owned item raises the tag's set bonus; increase is the summed
        /// effectiveness (0.25 is +25%).
        /// </summary>
        public bool ContainTagIncreaseBonus(ItemTag tag, out float increase)
        {
            increase = GetIncrease(tag);
            return increase != 0f;
        }

        /// <summary>
        /// Logs the count of every tag, in manifest order, then the counted tags the manifest
        /// does not list.
        /// </summary>
        public void InspectBonuses()
        {
            var listed = new List<ItemTag>();
            if (_tagManifest != null && _tagManifest.Tags != null)
            {
                foreach (var tag in _tagManifest.Tags)
                {
                    if (tag == null)
                    {
                        continue;
                    }

                    listed.Add(tag);
                    LogTag(tag);
                }
            }

            foreach (var tag in _tagCounts.Keys)
            {
                if (!listed.Contains(tag))
                {
                    LogTag(tag);
                }
            }
        }

        private void CountTags(List<ItemTag> tags, List<ItemTag> counted, int pieces, float increase)
        {
            if (tags == null)
            {
                return;
            }

            foreach (var tag in tags)
            {
                if (tag == null || counted.Contains(tag))
                {
                    continue;
                }

                counted.Add(tag);
                _tagCounts[tag] = GetValue(tag) + pieces;
                if (increase != 0f)
                {
                    _tagIncreases[tag] = GetIncrease(tag) + increase;
                }
            }
        }

        private float GetIncrease(ItemTag tag)
        {
            return tag != null && _tagIncreases.TryGetValue(tag, out var increase) ? increase : 0f;
        }

        private static PowerUpTuple GetActiveBonus(ItemTag tag, int count)
        {
            if (tag.setBonuses == null || tag.setBonuses.Count == 0 || count < MinimumSetCount)
            {
                return null;
            }

            var index = Mathf.Min(count - MinimumSetCount, tag.setBonuses.Count - 1);
            return tag.setBonuses[index];
        }

        private void LogTag(ItemTag tag)
        {
            var count = GetValue(tag);
            var active = GetActiveBonus(tag, count);
            Debug.Log($"Tag {tag.Id}: {count} piece(s), increase {GetIncrease(tag)}, active bonus {(active != null ? active.powerup.ToString() : "none")}");
        }
    }
}
