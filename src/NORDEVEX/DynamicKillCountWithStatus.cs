/*
 * Scales a stat by the number of kills the character has made under one status effect, as reported
 * by the stat provider. Without a value table, Resolve returns value * kills / numberKill. With a
 * table, OnEnable sorts the rows by minimum kill count into contiguous kill bands held in
 * _tableDataSelector. Resolve then walks those bands, adding one step of value for each
 * numberEnemy kills in a band. GetDescription reads the same kill count and fills a colored,
 * translated template from the table rows.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{

    [CreateAssetMenu(menuName = "Database/Resolver/DynamicKillCountWithStatus")]
    public class DynamicKillCountWithStatus : DynamicPowerUpResolver
    {
        public StatusEffectID statusEffectID;
        /// <summary>
        /// Kills per step of value when no table is used: with numberKill 10 and 25 kills, Resolve
        /// returns value * 2.5.
        /// </summary>
        public int numberKill;
        public CountByWeaponType countByWeaponType;
        public List<ItemTag> categories;

        //Table value
        public bool useValueTable;
        public List<KillCountTableValueData> tableData;

        /// <summary>
        /// Kill bands built by OnEnable, each covering min through max inclusive, with the last
        /// running to int.MaxValue; emptied again on disable.
        /// </summary>
        private List<KillDataSelector> _tableDataSelector;
        public string description;

        private void OnEnable()
        {
            if (useValueTable && tableData.Count > 0)
            {
                _tableDataSelector = new List<KillDataSelector>();
                // Sorted rows become contiguous bands, each ending one below the next row's
                // minimum: rows (minNumberKill, numberEnemy) of (0, 10) and (20, 5) give 0–19 with
                // value 10 and 20–int.MaxValue with value 5.
                var orderedTableData = tableData.OrderBy(x => x.minNumberKill).ToList();

                if (orderedTableData.Count < 2)
                {
                    _tableDataSelector.Add(new KillDataSelector()
                    {
                        min = orderedTableData[0].minNumberKill,
                        max = int.MaxValue,
                        value = orderedTableData[0].numberEnemy
                    });
                    return;
                }

                for (int i = 0; i < orderedTableData.Count; i++)
                {
                    if (i == orderedTableData.Count - 1)
                    {
                        _tableDataSelector.Add(new KillDataSelector()
                        {
                            min = orderedTableData[i].minNumberKill,
                            max = int.MaxValue,
                            value = orderedTableData[i].numberEnemy
                        });
                    }
                    else
                    {
                        _tableDataSelector.Add(new KillDataSelector()
                        {
                            min = orderedTableData[i].minNumberKill,
                            max = orderedTableData[i + 1].minNumberKill - 1,
                            value = orderedTableData[i].numberEnemy
                        });
                    }
                }
            }
        }

        private void OnDisable()
        {
            _tableDataSelector?.Clear();
        }

        private bool isCountByCategory => countByWeaponType == CountByWeaponType.ByCategory;
        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            var numberKill = statProvider.GetCurrentNumberKill(statusEffectID);
            if (useValueTable && tableData.Count > 0)
            {
                return FindMatchingKillValue(numberKill);
            }

            return (value * numberKill) / this.numberKill;
        }

        /// <summary>
        /// Fills the bands in order with the kills counted from the first band's minimum, adding
        /// value * kills in band / numberEnemy for each band. With the bands above and 30 kills,
        /// the first 20 kills give 2 * value and the remaining 10 give 2 * value, for 4 * value.
        /// </summary>
        private float FindMatchingKillValue(int numberKill)
        {
            float valueToConvert = 0f;
            // Kills below the first band's minimum do not count, so a count at or below it returns
            // 0, as does an empty band list.
            int remainStack = _tableDataSelector.Count > 0 ? Math.Max(0, numberKill - _tableDataSelector[0].min) : 0;
            for (int i = 0; i < _tableDataSelector.Count; i++)
            {
                if (remainStack == 0)
                    break;

                var selector = _tableDataSelector[i];
                // The amount subtracted is the band's width.
                int width = selector.max == int.MaxValue ? int.MaxValue : selector.max - selector.min + 1;
                // The open-ended last band has width int.MaxValue, so nextStack goes negative and
                // the partial branch takes all remaining kills.
                int nextStack = remainStack - width;
                if (nextStack >= 0)
                {
                    valueToConvert += (value * width) / selector.value;
                }
                else
                {
                    valueToConvert += value * remainStack / selector.value;
                }

                remainStack = nextStack < 0 ? 0 : nextStack;
            }

            return valueToConvert;
        }

        /// <summary>
        /// Returns the kills-per-step value of the last table row whose minimum the count reaches.
        /// Rows are read straight from tableData, ordered by minimum as OnEnable orders the bands.
        /// </summary>
        private float FindMatchingKillData(int numberKill)
        {
            float valueToConvert = 0f;
            int remainStack = numberKill;
            var orderedTableData = tableData.OrderBy(x => x.minNumberKill).ToList();
            for (int i = 0; i < orderedTableData.Count; i++)
            {
                // remainStack is never reduced, so this break fires only when numberKill is 0,
                // which returns 0.
                if (remainStack == 0)
                    break;

                var _data = orderedTableData[i];
                // Rows are ascending, so the last row whose minimum is reached wins: rows (0, 10)
                // and (20, 5) give 10 for 15 kills and 5 for 30.
                if (remainStack - _data.minNumberKill >= 0)
                {
                    valueToConvert = _data.numberEnemy;
                }
            }
            return valueToConvert;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            var tooltipStyleManifest = Resources.Load<UI.UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (tooltipStyleManifest == null)
            {
                return description;
            }

            //Get character data
            var statContainer = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            if (statContainer == null)
            {
                return description;
            }

            isTranslate = true;

            //Data affect
            var powerupState = Powerup.GetDisplayMode(powerupStatID);
            var powerupName = I2TermsUtility.GetPowerup(powerupStatID.ToString());
            var statusName = I2TermsUtility.GetStatusEffect(statusEffectID);

            var languagePowerup = TranslationUtil.GetTermTranslationSafe(powerupName);

            Color valueColor = value > 0 ? tooltipStyleManifest.colorTextStatBonus : tooltipStyleManifest.colorPanelTextStatValueNegative;
            // Positive values get a leading + and the bonus color, and others keep their own sign
            // with the negative color; a Percentage stat shows value * 100, so 0.05 reads +5.
            string effectValue = $"<color=#{RGUtility.ColorToHex(valueColor)}>{(value > 0 ? "+" : "")}{(powerupState == StatDisplayMode.Percentage ? value * 100f : value)}</color> {languagePowerup}";

            if (isCountByCategory)
            {
                return description;
            }
            else
            {
                var template = TranslationUtil.GetTermTranslationSafe("DynamicKillCountWithStatus_AllWeapon");
                // The count is raised to at least 1 so a table row is looked up even before the
                // first kill.
                var numberKill = Mathf.Max(statContainer.GetCurrentNumberKill(statusEffectID), 1);
                // {0} takes the colored kills-per-step figure, {1} the translated status name and
                // {2} the colored effect with the stat name.
                return template.Replace("{0}", $"<color=#{RGUtility.ColorToHex(tooltipStyleManifest.colorTextStatValue)}>{FindMatchingKillData(numberKill)}</color>").Replace("{1}", TranslationUtil.GetTermTranslationSafe(statusName)).Replace("{2}", effectValue);
            }
        }
    }
}
