/*
 * Keeps a table of runtime stat bonuses, keyed by stat ID, with one entry per bonus source under
 * each stat. UpdateBonusTable can first prune item-resolver entries whose item is gone. It then
 * re-resolves every registered item resolver into the table, and applies character perks in three
 * ordered passes: dynamic mappings, stat-to-stat conversions, then removals and post-conversion
 * mappings. GetBonusPowerUpRunTime sums a stat's entries and can leave perk entries out, and
 * ClearPowerUpBonus empties both the table and the resolver registry.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class BonusPowerUpRuntimeManager : MonoBehaviour, IBonusPowerUpRuntimeProvider
    {


        /// <summary>
        /// Dynamic Resolver runtime -> chứa các dynamic resolver, biến đổi PowerUpStat trong runtime, được đưa vào khi sold hoặc khi bought item
        /// Với các item hỏng, chúng sẽ bị loại đi => Xóa chúng trong _bonusPowerUpRunTime
        /// </summary>
        public Dictionary<InstancedItem, DynamicPowerUpResolver> DynamicResolverRunTime => _dynamicResolverRunTime;
        /// <summary>
        /// DynamicResolverRunTime returns this dictionary itself, so resolvers added or removed
        /// through it are exactly what UpdateBonusTable resolves and checks against.
        /// </summary>
        private Dictionary<InstancedItem, DynamicPowerUpResolver> _dynamicResolverRunTime = new();

        //Chứa Lại toàn bộ Bonus Số nguyên từ CharacterPerk / DefaultItemPerk / Active Item Perk / Bonus xuống statBattle
        private Dictionary<PowerUpStatID, List<PowerUpRuntimeData>> _bonusPowerUpRunTime = new();


        /// <summary>
        /// Without rebuildStat and an item collection, nothing is pruned. Entries whose item is no
        /// longer registered keep their last value, and only registered resolvers are refreshed.
        /// </summary>
        public void UpdateBonusTable(CharacterData characterData, CharacterStat characterStat, bool rebuildStat = false, IItemCollection itemCollection = null)
        {
            if (rebuildStat && itemCollection != null)
            {
                // The loop walks the dictionary backwards by index with ElementAt rather than
                // foreach, because keys are removed inside the loop and a foreach enumerator would
                // throw on that change.
                for (int i = _bonusPowerUpRunTime.Count - 1; i >= 0; i--)
                {
                    var item = _bonusPowerUpRunTime.ElementAt(i);

                    var runTimeValues = item.Value;
                    // The list is also walked backwards, so RemoveAt does not shift entries that
                    // have not been checked yet.
                    for (int j = runTimeValues.Count - 1; j >= 0; j--)
                    {
                        var runTimeValue = runTimeValues[j];
                        // Only item-resolver entries flagged removeBonusValueWhenSold can be
                        // dropped. One is dropped if its item is null, is no longer registered in
                        // _dynamicResolverRunTime, or is missing from the item collection.
                        if (runTimeValue.bonusPowerUpRuntimeType is BonusPowerUpRuntimeDynamicResolverType dynamicResolverType && dynamicResolverType.dynamicPowerUpResolver.removeBonusValueWhenSold)
                        {
                            bool needsRemoval = false;
                            if (dynamicResolverType.instancedItem == null || !_dynamicResolverRunTime.ContainsKey(dynamicResolverType.instancedItem))
                            {
                                needsRemoval = true;
                            }
                            else if (dynamicResolverType.instancedItem != null)
                            {
                                if (!itemCollection.ContainsItem(dynamicResolverType.instancedItem))
                                {
                                    needsRemoval = true;
                                }
                            }

                            if (needsRemoval)
                            {
                                runTimeValues.RemoveAt(j);
                            }
                        }
                    }

                    // An emptied stat is removed, so a missing key rather than an empty list means
                    // "no bonus".
                    if (item.Value.Count <= 0)
                    {
                        _bonusPowerUpRunTime.Remove(item.Key);
                    }
                }
            }
            // Each resolver is resolved with a null second argument and written under its own
            // stat. An entry from the same source is replaced, so repeated calls do not stack.
            foreach (var (item, dynamicResolverRunTime) in _dynamicResolverRunTime)
            {
                BonusPowerUpRuntimeDynamicResolverType bonusPowerUpRuntimeDynamicResolverType = new BonusPowerUpRuntimeDynamicResolverType(dynamicResolverRunTime, item);
                float value1 = dynamicResolverRunTime.Resolve(item, null);
                SetBonusPowerUp(value1, dynamicResolverRunTime.powerupStatID, bonusPowerUpRuntimeDynamicResolverType);
            }
            PostProcessRunTimeBonusCharacterStat(characterData, characterStat);
        }
        private void PostProcessRunTimeBonusCharacterStat(CharacterData characterData, CharacterStat characterStat)
        {
            // ValuePowerUpStat results are held here and written only after every
            // DynamicMappingStatPerk has been evaluated, so none of them reads another delayed
            // result.
            Dictionary<Powerup, BonusPowerUpRuntimeType> delayedPowerUps = new();
            foreach (CharacterPerk perk in characterData.perks)
            {
                if (perk.perkType == CharacterPerk.PerkType.DynamicMappingStatPerk)
                {
                    float value = SolveDynamicBonusPowerUpStatRunTime(perk.dynamicStatID, perk, characterStat, out var isDelayedPowerUp);
                    BonusPowerUpRuntimeCharacterPerkType bonusPowerUpRuntimeCharacterPerkType = new BonusPowerUpRuntimeCharacterPerkType(true, perk.perkType);
                    if (!isDelayedPowerUp)
                    {
                        SetBonusPowerUp(value, perk.powerupStatID, bonusPowerUpRuntimeCharacterPerkType);
                    }
                    else
                    {
                        delayedPowerUps.Add(new Powerup() { value = value, powerupStatID = perk.powerupStatID }, bonusPowerUpRuntimeCharacterPerkType);
                    }
                }
            }
            foreach (var powerUp in delayedPowerUps)
            {
                SetBonusPowerUp(powerUp.Key.value, powerUp.Key.powerupStatID, powerUp.Value);
            }
            delayedPowerUps.Clear();
            // In the conversion pass, if the source stat exists, all its entries (perks included)
            // are summed into one entry on the target stat and the source stat is removed. For
            // example, source entries 5 and 3 become one target entry of 8, and the source stat is
            // gone.
            foreach (CharacterPerk perk in characterData.perks)
            {
                if (perk.perkType == CharacterPerk.PerkType.ConvertValueBonusPowerUp)
                {
                    if (perk.resolver is DynamicConvertStatToStat dynamicConvertStatToStat)
                    {
                        if (GetValueBonusPowerUp(dynamicConvertStatToStat.powerUpStatIDToConvert, out float value))
                        {
                            BonusPowerUpRuntimeDynamicResolverType bonusPowerUpRuntimeCharacterPerkType = new BonusPowerUpRuntimeDynamicResolverType(dynamicConvertStatToStat, null);
                            SetBonusPowerUp(value, dynamicConvertStatToStat.powerupStatID, bonusPowerUpRuntimeCharacterPerkType);
                            RemoveBonusPowerUp(dynamicConvertStatToStat.powerUpStatIDToConvert);
                        }
                    }
                }
            }
            // This pass runs after the conversions, in perk-list order. RemovePowerUp drops a
            // whole stat. Post-power-up mappings are computed from the table as it now stands and
            // written at once, ignoring the delayed flag.
            foreach (CharacterPerk perk in characterData.perks)
            {
                if (perk.perkType == CharacterPerk.PerkType.RemovePowerUp)
                {
                    RemoveBonusPowerUp(perk.powerupStatID);
                }
                else if (perk.perkType == CharacterPerk.PerkType.DynamicMappingStatPostPowerUpPerk)
                {
                    BonusPowerUpRuntimeCharacterPerkType bonusPowerUpRuntimeCharacterPerkType = new BonusPowerUpRuntimeCharacterPerkType(true, perk.perkType);
                    float value = SolveDynamicBonusPowerUpStatRunTime(perk.dynamicStatID, perk, characterStat, out var isDelayedPowerUp);
                    SetBonusPowerUp(value, perk.powerupStatID, bonusPowerUpRuntimeCharacterPerkType);
                }
            }
        }
        /// <summary>
        /// Only ValuePowerUpStat produces a value: the secondary stat's total without perk entries,
        /// divided by secondaryValue (for example 30 / 10 = 3). This is float division, so a
        /// secondaryValue of 0 gives infinity or NaN instead of an exception. Any other ID returns
        /// 0 and is not delayed.
        /// </summary>
        private float SolveDynamicBonusPowerUpStatRunTime(DynamicStatID dynamicStatID, CharacterPerk perk, CharacterStat characterStat, out bool isDelayedPowerUp)
        {
            isDelayedPowerUp = false;
            if (dynamicStatID == DynamicStatID.ValuePowerUpStat)
            {
                isDelayedPowerUp = true;
                return (GetBonusPowerUpRunTime(perk.secondaryStatID, false) / perk.secondaryValue);
            }
            return 0;
        }
        /// <summary>
        /// An entry whose source Equals the given one is overwritten; otherwise a new entry is
        /// appended, and the stat's list is created if needed. Every write here goes through this
        /// method, so each stat holds at most one entry per source.
        /// </summary>
        private void SetBonusPowerUp(float value, PowerUpStatID powerUpStatID, BonusPowerUpRuntimeType bonusPowerUpRuntimeType)
        {
            if (_bonusPowerUpRunTime.ContainsKey(powerUpStatID))
            {
                var dataList = _bonusPowerUpRunTime[powerUpStatID];
                int index = dataList.FindIndex(pU => pU.bonusPowerUpRuntimeType.Equals(bonusPowerUpRuntimeType));
                if (index != -1)
                {
                    dataList[index] = new PowerUpRuntimeData() { bonusPowerUpRuntimeType = bonusPowerUpRuntimeType, value = value };
                }
                else
                {
                    dataList.Add(new PowerUpRuntimeData() { bonusPowerUpRuntimeType = bonusPowerUpRuntimeType, value = value });
                }
            }
            else
            {
                List<PowerUpRuntimeData> powerUpRuntimeData = new();
                powerUpRuntimeData.Add(new PowerUpRuntimeData() { bonusPowerUpRuntimeType = bonusPowerUpRuntimeType, value = value });
                _bonusPowerUpRunTime.Add(powerUpStatID, powerUpRuntimeData);
            }
        }
        /// <summary>
        /// Removes the entries of every source for the stat, and returns whether the stat was
        /// present.
        /// </summary>
        private bool RemoveBonusPowerUp(PowerUpStatID powerUpStatID)
        {
            if (_bonusPowerUpRunTime.ContainsKey(powerUpStatID))
            {
                _bonusPowerUpRunTime.Remove(powerUpStatID);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Sums all entries, perks included. It returns false with value 0 when the stat is absent.
        /// </summary>
        private bool GetValueBonusPowerUp(PowerUpStatID powerUpStatID, out float value)
        {
            value = 0;
            if (_bonusPowerUpRunTime.ContainsKey(powerUpStatID))
            {
                foreach (var list in _bonusPowerUpRunTime[powerUpStatID])
                {
                    value += list.value;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// The registered resolvers are cleared too, so a later UpdateBonusTable resolves nothing
        /// until new ones are added.
        /// </summary>
        public void ClearPowerUpBonus(CharacterStat characterStat)
        {
            _bonusPowerUpRunTime.Clear();
            _dynamicResolverRunTime.Clear();
        }
        /// <summary>
        /// With containPerk false, entries from a character-perk source whose isPerk is set are
        /// skipped. A missing stat or an empty list returns 0.
        /// </summary>
        public float GetBonusPowerUpRunTime(PowerUpStatID powerUpStatID, bool containPerk)
        {
            if (_bonusPowerUpRunTime.ContainsKey(powerUpStatID))
            {
                var bonusList = _bonusPowerUpRunTime[powerUpStatID];
                float sumBonus = 0;
                if (bonusList.Count > 0)
                {
                    foreach (var bonus in bonusList)
                    {
                        if (containPerk == false)
                        {
                            if (bonus.bonusPowerUpRuntimeType is BonusPowerUpRuntimeCharacterPerkType bonusPowerUpRuntimeCharacterPerkType)
                            {
                                if (bonusPowerUpRuntimeCharacterPerkType.isPerk)
                                    continue;
                            }
                        }
                        sumBonus += bonus.value;
                    }
                    return sumBonus;
                }
            }
            return 0;
        }

    }
}
