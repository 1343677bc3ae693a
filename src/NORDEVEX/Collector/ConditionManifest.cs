/*
 * Stores, as a ScriptableObject asset created from the CollectorSystem menu, the list of
 * unlockable entries that pair a condition with its reward item, two material reward amounts and
 * any prerequisite conditions. The other methods all read or rewrite that list: they collect the
 * distinct conditions, find the entries for one condition, strip prerequisites, list unique
 * inventory items that no entry rewards, and set reward amounts by reward type. Entries are read
 * into a local copy, changed, then stored back at the same index.
 */
using System.Collections.Generic;
using System.Linq;
using NORDEVEX.Collector;
using UnityEngine;
using UnityEngine.Serialization;

namespace NORDEVEX.Collector
{
    [CreateAssetMenu(menuName = "CollectorSystem/ConditionManifest")]
    public class ConditionManifest : ScriptableObject
    {
        public List<UnlockableEntry> list;

        [Header("Show Condition in Manifest")]
        public List<Condition> Conditions;
        [Header("Condition Unlock Statue")]
        public Condition conditionUnlockStatue;
        
        [Header("Find Condition Entry")]
        public List<UnlockableEntry> resultFindCondition;
        /// <summary>
        /// Builds the distinct set of conditions in order of first appearance, with each entry's
        /// own condition ahead of its prerequisites. Example: entries A (needs B) and C (needs A,
        /// B) give [A, B, C].
        /// </summary>
        public List<Condition> GetAllCondition()
        {
            List<Condition> listTempConditions = new List<Condition>();
            foreach (var item in list)
            {
                if (!listTempConditions.Contains(item.condition))
                {
                    listTempConditions.Add(item.condition);
                }
                if (item.prerequisites != null && item.prerequisites.Length > 0)
                {
                    foreach (var cond in item.prerequisites)
                    {
                        if (!listTempConditions.Contains(cond))
                        {
                            listTempConditions.Add(cond);
                        }
                    }
                }
            }
            return listTempConditions;
        }
        
        private void ButtonCountCondition()
        {
            Conditions = GetAllCondition();
        }

        private void ClearListConditions()
        {
            Conditions = new List<Condition>();
        }

        /// <summary>
        /// Replaces resultFindCondition with every entry whose condition matches, so several
        /// matches are all kept; no match leaves it empty.
        /// </summary>
        private void FindConditionProgress(Condition condition)
        {
            resultFindCondition.Clear();
            foreach (var item in list)
            {
                if (condition == item.condition)
                {
                    resultFindCondition.Add(item);
                }
            }
        }

        /// <summary>
        /// Each entry that has prerequisites is replaced by a copy with an empty prerequisite array
        /// and its other fields carried over; entries without prerequisites are left as they are.
        /// </summary>
        private void RemoveAllPrerequisites()
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].prerequisites != null && list[i].prerequisites.Length > 0)
                {
                    list[i] = new UnlockableEntry()
                    {
                        condition = list[i].condition,
                        unlockReward = list[i].unlockReward,
                        rewardMaterial1 = list[i].rewardMaterial1,
                        rewardMaterial2 = list[i].rewardMaterial2,
                        prerequisites = new Condition[0],
                    };
                }
            }
        }

        /// <summary>
        /// Returns the unique items from the item manifest that no entry uses as its unlock reward;
        /// non-unique items are never returned.
        /// </summary>
        private List<InventoryItemData> ListUnconfiguredUniqueItems(InventoryItemManifest itemManifest)
        {
            var result = new List<InventoryItemData>();
            foreach (InventoryItemData item in itemManifest.AllItems())
            {
                if (!item.isUnique)
                {
                    continue;
                }

                var inQuestList = list.Any((x) => x.unlockReward == item);
                if (!inQuestList)
                {
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Gives each entry with no unlock reward the amounts mat1 and mat2, 10 and 0 by default.
        /// Entries with an unlock reward are not changed; they are only logged when either amount
        /// is nonzero.
        /// </summary>
        private void ResetRewardPrice(int mat1 = 10, int mat2 = 0)
        {
            for (int i = 0; i < list.Count; i++)
            {
                UnlockableEntry item = list[i];
                if (item.unlockReward != null)
                {
                    if (item.rewardMaterial1 != 0 || item.rewardMaterial2 != 0)
                    {
                        Debug.Log("Reduce Reward for quest " + item.condition);
                    }
                    continue;
                }

                // Only entries whose amounts differ are logged and rewritten, so a second call
                // with the same values changes nothing.
                if (item.rewardMaterial1 != mat1 || item.rewardMaterial2 != mat2)
                {
                    Debug.Log("Update Reward for quest " + item.condition + $" current {item.rewardMaterial1} {item.rewardMaterial2}");
                    item.rewardMaterial1 = mat1;
                    item.rewardMaterial2 = mat2;
                    list[i] = item;
                }
            }
        }

        private int FindQuestIndex(Condition cond)
        {
            // Returns the index of the first entry for cond, or -1 when none matches.
            return list.FindIndex(x => x.condition == cond);
        }

        /// <summary>
        /// Sets mat1 and mat2 on entries whose reward is CharacterData; entries with no reward or
        /// another reward type are skipped.
        /// </summary>
        private void ConfigureCharacterUnlockQuest(int mat1, int mat2)
        {
            for (int i = 0; i < this.list.Count; i++)
            {
                UnlockableEntry item = this.list[i];
                if (item.unlockReward == null)
                {
                    continue;
                }

                if (item.unlockReward is CharacterData)
                {
                    if (item.rewardMaterial1 != mat1 || item.rewardMaterial2 != mat2)
                    {
                        item.rewardMaterial1 = mat1;
                        item.rewardMaterial2 = mat2;
                        this.list[i] = item;
                    }
                }
            }
        }

        /// <summary>
        /// Works like the character variant but for InventoryItemData rewards, defaulting to 5 and
        /// 0.
        /// </summary>
        private void ConfigureItemUnlockQuest(int mat1 = 5, int mat2 = 0)
        {
            for (int i = 0; i < this.list.Count; i++)
            {
                UnlockableEntry item = this.list[i];
                if (item.unlockReward == null)
                {
                    continue;
                }

                if (item.unlockReward is InventoryItemData)
                {
                    if (item.rewardMaterial1 != mat1 || item.rewardMaterial2 != mat2)
                    {
                        item.rewardMaterial1 = mat1;
                        item.rewardMaterial2 = mat2;
                        this.list[i] = item;
                    }
                }
            }
        }

        /// <summary>
        /// Totals both reward amounts across all entries into x and y. Example: entries (10, 0) and
        /// (5, 2) give (15, 2).
        /// </summary>
        private Vector2Int GetSumReward()
        {
            int sum1 = 0, sum2 = 0;
            foreach (UnlockableEntry entry in list)
            {
                sum1 += entry.rewardMaterial1;
                sum2 += entry.rewardMaterial2;
            }

            return new Vector2Int(sum1, sum2);
        }
    }
}
