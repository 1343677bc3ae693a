/*
 * Collects the content of an item tooltip as an ordered list of UILine rows plus a separate list
 * of UIButon entries, for other code to render. Each Add method builds one or more rows whose text
 * carries rich-text color tags taken from the style manifest, and weapon stat types become number
 * formats through the format manifest. The static Append helpers work out a stat's tier value and
 * bonus for an item's rarity, then feed the builder's own AddStatLine or AddLine. AddItem records
 * the item the tooltip describes; ItemData reads through it, so AddItem has to run before ItemData
 * is used.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

namespace NORDEVEX.UI
{
    public class TooltipBuilder
    {
        /// <summary>
        /// Rows in the order they were added; nothing here removes or reorders them, so callers set
        /// the layout by the order of their calls.
        /// </summary>
        private List<UILine> _lines = new List<UILine>();
        /// <summary>
        /// Context-menu button descriptions, kept apart from the rows; each holds a label, a style
        /// and the callback to run.
        /// </summary>
        private List<UIButon> _listButtons = new List<UIButon>();
        private UITooltipStyleManifest _styleManifest;
        private WeaponStatFormatManifest _weaponStatFormatManifest;
        private InstancedItem _instancedItem;
        /// <summary>
        /// Stays true until AddItem sets it.
        /// </summary>
        private bool _isUnLock = true;

        public TooltipBuilder(UITooltipStyleManifest styleManifest, WeaponStatFormatManifest weaponStatFormatManifest)
        {
            _styleManifest = styleManifest;
            _weaponStatFormatManifest = weaponStatFormatManifest;
        }

        public UITooltipStyleManifest StyleManifest => _styleManifest;
        public WeaponStatFormatManifest WeaponStatFormatManifest => _weaponStatFormatManifest;

        public List<UILine> Lines => _lines;
        public List<UIButon> ListButtons => _listButtons;

        /// <summary>
        /// Dereferences the stored item, so it throws NullReferenceException if AddItem has not
        /// been called yet.
        /// </summary>
        public InventoryItemData ItemData => _instancedItem.ItemData;

        public InstancedItem InstancedItem => _instancedItem;
        public bool IsUnLock => _isUnLock;

        public void AddScalingDescriptionLine(string textScaling, TieredDamage dmgInfo)
        {
            // Damage without scaling adds no row at all.
            if (!dmgInfo.HasScale) return;

            // The color tag is left open, so it colors the rest of this left-hand string.
            string text = "<color=#" + RGUtility.ColorToHex(this._styleManifest.colorTextStatLabel) + ">" + textScaling + ": ";

            // The right column carries the damage data serialized with JsonUtility rather than
            // display text, so whatever renders a ScalingDescription row gets the full tier data.
            this._lines.Add(new UILine()
            {
                left = text,
                right = JsonUtility.ToJson(dmgInfo),
                padding = new RectOffset(),
                lineStyle = UILineStyle.ScalingDescription
            });
        }

        /// <summary>
        /// Unlike the damage overload, this adds its row with no scale check and tags it
        /// ScalingDescriptionBlock.
        /// </summary>
        public void AddScalingDescriptionLine(string textScaling, TieredBlockValue blockInfo)
        {
            string text = "<color=#" + RGUtility.ColorToHex(this._styleManifest.colorTextStatLabel) + ">" + textScaling + ": ";

            this._lines.Add(new UILine()
            {
                left = text,
                right = JsonUtility.ToJson(blockInfo),
                padding = new RectOffset(),
                lineStyle = UILineStyle.ScalingDescriptionBlock
            });
        }

        /// <summary>
        /// Adds two rows: a translated title row, then the requirement text in the stat-label
        /// color, each with its own line style.
        /// </summary>
        public void AddRequirementUnlockLine(string requirement)
        {
            string requirementTitle = TranslationUtil.GetTermTranslationSafe("COND_Requirement_Tile", "Unlock Condition");
            this._lines.Add(new UILine()
            {
                left = requirementTitle,
                right = "",
                padding = new RectOffset(),
                lineStyle = UILineStyle.RequirementUnlock
            });

            string strRequirement = "<color=#" + RGUtility.ColorToHex(this._styleManifest.colorTextStatLabel) + ">" + requirement;

            this._lines.Add(new UILine()
            {
                left = strRequirement,
                right = "",
                padding = new RectOffset(),
                lineStyle = UILineStyle.RequirementUnlockDescription
            });
        }

        /// <summary>
        /// Builds one "label: value" row. With isBaseDamage true, the value text comes from
        /// FormatLineStat and is colored by how value compares with baseValue. Otherwise that text
        /// is replaced by the plain value in the number format of weaponStatType. Afterwards the
        /// {1} and {0} placeholders become multipliers for intrinsicValue and projectile, or are
        /// removed.
        /// </summary>
        public void AddStatLine(string itemName, float value, float addition, string suffix = "", float baseValue = 0, bool isBaseDamage = false, WeaponStatType weaponStatType = WeaponStatType.None, float projectile = 0, float intrinsicValue = 0)
        {
            // WeaponStatType.None skips the manifest lookup and uses an empty format string.
            WeaponStatFormat weaponStatFormat = (weaponStatType == WeaponStatType.None)
                ? new WeaponStatFormat(weaponStatType, "")
                : _weaponStatFormatManifest.GetWeaponStatFormat(weaponStatType);
            var statLine = new FormatLineStat(value, baseValue, suffix, weaponStatFormat);
            Color color = GetColorStat(statLine.reviewBonusStat);
            bool tempIsBonus = statLine.isBonus;

            // A base-damage row that FormatLineStat did not mark as a bonus is still shown as a
            // positive bonus when projectile exceeds intrinsicValue, for example projectile 3
            // against intrinsicValue 1.
            if ((projectile > intrinsicValue)&& isBaseDamage && !tempIsBonus)
            {
                color = GetColorStat(ReviewBonusStat.Positive);
                tempIsBonus = true;
            }
            // Bonus rows are drawn with the chosen color plus the panel stat color; other rows use
            // only the neutral value color.
            string valueString = tempIsBonus
                ? statLine.ToString(color, _styleManifest.colorPanelTextStatColor, intrinsicValue >= 1)
                : statLine.ToString(_styleManifest.colorTextStatValue,intrinsicValue>=1);
            // Rows that are not base damage drop the FormatLineStat text entirely and rebuild it
            // from value, a {1} placeholder and the suffix.
            if (!isBaseDamage) 
            {
                string strType = (weaponStatType == WeaponStatType.None) ? "" : this.WeaponStatFormatManifest.GetWeaponStatFormat(weaponStatType).typeFormat;
                valueString = "<color=#" + RGUtility.ColorToHex(this._styleManifest.colorTextStatValue) + ">" + value.ToString(strType) + "{1}" + suffix;
            }
            // Example: value 12, suffix "s", type None, intrinsicValue 2, projectile 0 and
            // isBaseDamage false give "12{1}s", then "12x2s"; the {0} step finds nothing to
            // change. An intrinsicValue of exactly 1 removes the placeholder instead of printing
            // x1.
            valueString = (intrinsicValue > 1) ? valueString.Replace("{1}", string.Format("x{0}", intrinsicValue)) : valueString.Replace("{1}", "");
            // The same rule for {0} with projectile: 3 gives x3, while 1 or less removes the
            // placeholder.
            valueString = (projectile > 1) ? valueString.Replace("{0}", string.Format("x{0}", projectile)) : valueString.Replace("{0}", "");
            string text = "<color=#"
                          + RGUtility.ColorToHex(this._styleManifest.colorTextStatLabel) + ">" + itemName + ": "
                          + valueString;
            AddLine(text, UILineStyle.Default);
        }

        /// <summary>
        /// Maps a FormatLineStat verdict to a color: Positive gives the bonus color, Negative gives
        /// the negative panel color, and any other verdict gives the neutral stat color.
        /// </summary>
        private Color GetColorStat(ReviewBonusStat reviewBonusStat)
        {
            if (reviewBonusStat == ReviewBonusStat.Positive)
            {
                return this._styleManifest.colorTextStatBonus;
            }
            else if (reviewBonusStat == ReviewBonusStat.Negative)
            {
                return this._styleManifest.colorPanelTextStatValueNegative;
            }
            else
            {
                return this._styleManifest.colorTextStatValue;
            }
        }

        /// <summary>
        /// Only the Description style gets a color prefix here; every other style keeps the text
        /// exactly as given.
        /// </summary>
        public void AddLine(string text, UILineStyle lineStyle = UILineStyle.Default)
        {
            if (lineStyle == UILineStyle.Description)
            {
                text = "<color=#" + RGUtility.ColorToHex(this._styleManifest.colorTextDescriptionDefault) + ">" + text;
            }

            this._lines.Add(new UILine()
            {
                left = text,
                right = "",
                padding = new RectOffset(),
                lineStyle = lineStyle
            });
        }

        /// <summary>
        /// Formats "text: value" with the number inside a closed color tag. Negative values use the
        /// negative panel color, positive ones the panel value color, and zero the neutral stat
        /// color. For example, "Speed" with -3 gives "Speed: &lt;color=#hex&gt;-3&lt;/color&gt;".
        /// </summary>
        public void AddLine(string text, float value, UILineStyle lineStyle)
        {
            Color color = value < 0 ? this._styleManifest.colorPanelTextStatValueNegative : this._styleManifest.colorPanelTextStatValue;
            if(value == 0)
            {
                color = this._styleManifest.colorTextStatValue;
            }

            text = string.Format("{0}: <color=#{1}>{2}</color>",text, RGUtility.ColorToHex(color),value);

            this._lines.Add(new UILine()
            {
                left = text,
                right = "",
                padding = new RectOffset(),
                lineStyle = lineStyle
            });
        }

        /// <summary>
        /// Puts the powerup's signed value before text. For example, Percentage with 15 gives
        /// "+15%", and Seconds with 2.5 gives "+2.5s". Integer, IndividualCostPercentageMultiply
        /// and unlisted modes print the value rounded to a whole number with no unit.
        /// </summary>
        public void AddFormattedStatLine(string text, Powerup powerup, StatDisplayMode displayMode, UILineStyle lineStyle = UILineStyle.Default)
        {
            string statText = "";
            switch (displayMode)
            {
                case StatDisplayMode.Integer:
                    statText = powerup.value.ToString("F0");
                    break;
                case StatDisplayMode.Percentage:
                    statText = powerup.value.ToString("F0") + "%";
                    break;
                case StatDisplayMode.PercentageMultiply:
                    statText = powerup.value.ToString("F0") + "%";
                    break;
                case StatDisplayMode.Seconds:
                    statText = powerup.value.ToString("F1") + "s";
                    break;
                case StatDisplayMode.IndividualCostPercentageMultiply:
                    statText = powerup.value.ToString("F0");
                    break;
                default:
                    statText = powerup.value.ToString("F0");
                    break;
            }

            // Only strictly positive values get a plus sign; negative values keep the minus from
            // ToString, and zero has no sign.
            if (powerup.value > 0)
            {
                statText = "+" + statText;
            }

            // OnlyText keeps the row but drops the number, so the color tag wraps an empty string
            // in front of the text.
            if (displayMode == StatDisplayMode.OnlyText)
            {
                statText = "";
            }
            Color color;
            // For reverse-colored stats, a rise shows in the negative color and a fall in the
            // bonus color. A value of exactly 0 counts as not positive, so it takes the negative
            // color for normal stats and the bonus color for reversed ones.
            if (Powerup.IsUseReverseColor(powerup.powerupStatID))
            {
                color = powerup.value > 0 ? _styleManifest.colorPanelTextStatValueNegative : _styleManifest.colorTextStatBonus;
            }
            else
            {
                color = powerup.value > 0 ? _styleManifest.colorTextStatBonus : _styleManifest.colorPanelTextStatValueNegative;
            }
            // This goes through AddLine, so a Description style also puts the description color in
            // front of the whole string.
            AddLine("<color=#" + RGUtility.ColorToHex(color) + ">" + statText + "</color>" + " " + text, lineStyle);
        }

        /// <summary>
        /// Formats and colors like the Powerup overload, except that OnlyText does not blank the
        /// number here and lineStyle has no default.
        /// </summary>
        public void AddFormattedStatLine(string text, DynamicPowerup dynamicPowerup, StatDisplayMode displayMode, UILineStyle lineStyle)
        {
            string statText = "";
            switch (displayMode)
            {
                case StatDisplayMode.Integer:
                    statText = dynamicPowerup.value.ToString("F0");
                    break;
                case StatDisplayMode.Percentage:
                    statText = dynamicPowerup.value.ToString("F0") + "%";
                    break;
                case StatDisplayMode.PercentageMultiply:
                    statText = dynamicPowerup.value.ToString("F0") + "%";
                    break;
                case StatDisplayMode.Seconds:
                    statText = dynamicPowerup.value.ToString("F1") + "s";
                    break;
                case StatDisplayMode.IndividualCostPercentageMultiply:
                    statText = dynamicPowerup.value.ToString("F0");
                    break;
                default:
                    statText = dynamicPowerup.value.ToString("F0");
                    break;
            }

            if (dynamicPowerup.value > 0)
            {
                statText = "+" + statText;
            }
            Color color;
            if (Powerup.IsUseReverseColor(dynamicPowerup.powerupStatID))
            {
                color = dynamicPowerup.value > 0 ? _styleManifest.colorPanelTextStatValueNegative : _styleManifest.colorTextStatBonus;
            }
            else
            {
                color = dynamicPowerup.value > 0 ? _styleManifest.colorTextStatBonus : _styleManifest.colorPanelTextStatValueNegative;
            }

            AddLine("<color=#" + RGUtility.ColorToHex(color) + ">" + statText + "</color>" + " " + text, lineStyle);
        }

        /// <summary>
        /// Adds an empty row whose only content is spacerHeight of top padding (the third
        /// RectOffset argument), 16 by default.
        /// </summary>
        public void AddSpacer(int spacerHeight = 16)
        {
            _lines.Add(new UILine()
                {
                    left = "",
                    right = "",
                    padding = new RectOffset(0, 0, spacerHeight, 0),
                    lineStyle = UILineStyle.Spacer
                });
        }

        /// <summary>
        /// Buttons go to ListButtons, not Lines, as UIButon values of the kind
        /// UIContextMenu.BuildContents takes.
        /// </summary>
        public void AddButton(string text, UIButtonStyle buttonStyle, CallbackFun _callbackFun)
        {
            _listButtons.Add(new UIButon()
                {
                    text = text,
                    padding = new RectOffset(),
                    style = buttonStyle,
                    callbackFun = _callbackFun
                });
        }

        /// <summary>
        /// Replaces any item set earlier; only the last call's item and unlock flag are kept.
        /// </summary>
        public void AddItem(InstancedItem item, bool isUnLock = true)
        {
            this._instancedItem = item;
            this._isUnLock = isUnLock;
        }

        /// <summary>
        /// Adds a stat row from a tiered value list. The base is the tier value for the item's
        /// rarity, or 0 if there is none. For a weapon shown in the inventory with a stat provider,
        /// the provider's value replaces the base and power-ups are skipped; otherwise the first
        /// power-up with the same stat ID is added. Rows where base, bonus and value are all zero
        /// are skipped.
        /// </summary>
        public static void AppendDetailedStatLine(string statName, StatDisplayMode displayMode, TooltipBuilder builder, List<TieredValue> tieredValues, InstancedItem instancedItem, List<ItemPowerUp> itemPowerUps, ItemStatID statID, bool isInInventory = false, IWeaponStatProvider statProvider = null, WeaponStatType type = WeaponStatType.None)
        {
            float originalValue = InventoryItemData.GetTieredValue(tieredValues, instancedItem.Rarity, 0f);
            float bonusValue = 0f;
            float value = originalValue;
            bool isExistValue = false;
            if (isInInventory && statProvider != null)
            {
                // Items that are not weapons fall through to the power-up path, even in the
                // inventory.
                InventoryWeaponData weaponData = instancedItem.ItemData as InventoryWeaponData;
                if (weaponData != null)
                {
                    // GetStatRealValue handles only range and life-steal chance; for any other
                    // stat ID it returns 0, so value becomes 0.
                    value = GetStatRealValue(statID, statProvider, instancedItem, instancedItem.Rarity, weaponData);
                    isExistValue = true;
                }
            }
            if (!isExistValue && itemPowerUps != null)
            {
                // FindIndex returns the first match only, so a second power-up for the same stat
                // is not added.
                int i = itemPowerUps.FindIndex(x => x.itemStatID == statID);
                if (i != -1)
                {
                    value += itemPowerUps[i].value;
                }
            }
            bonusValue = value - originalValue;
            if (originalValue == 0f && bonusValue == 0f && value == 0f)
            {
                return;
            }
            // Percentage example: tier 0.25 plus a 0.5 power-up gives value 0.75 and bonus 0.5, so
            // AddStatLine gets 75, 50, "%" and a base of 25. isInInventory is passed as
            // isBaseDamage, so outside the inventory the row shows the plain value instead of the
            // compared one. Integer and Seconds always take that plain path, with no type format.
            // OnlyText and any other mode add nothing.
            switch (displayMode)
            {
                case StatDisplayMode.Integer:
                    builder.AddStatLine(statName, originalValue + bonusValue, bonusValue, "", 0, false, WeaponStatType.None, 0, 0);
                    break;
                case StatDisplayMode.Percentage:
                    builder.AddStatLine(statName, value * 100f, bonusValue * 100f, "%", originalValue * 100f, isInInventory, type, 0, 0);
                    break;
                case StatDisplayMode.IndividualCostPercentageMultiply:
                    builder.AddStatLine(statName, value, bonusValue, "", originalValue, isInInventory, type, 0, 0);
                    break;
                case StatDisplayMode.Seconds:
                    builder.AddStatLine(statName, originalValue + bonusValue, bonusValue, "s", 0, false, WeaponStatType.None, 0, 0);
                    break;
                case StatDisplayMode.PercentageMultiply:
                    builder.AddStatLine(statName, value, bonusValue, "%", originalValue, isInInventory, type, 0, 0);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Works like the tiered overload, but reads a keyed tier value for statID and stops if
        /// that key is not valid. The value always comes from the tier plus the first matching
        /// power-up, without the inventory provider path.
        /// </summary>
        public static void AppendDetailedStatLine(string statName, StatDisplayMode displayMode, TooltipBuilder builder, List<KeyedTieredValue> keyedTieredValues, InstancedItem instancedItem, List<ItemPowerUp> itemPowerUps, ItemStatID statID, bool isInInventory = false, IWeaponStatProvider statProvider = null, WeaponStatType type = WeaponStatType.None)
        {
            float originalValue;
            bool isValidStatID = InventoryItemData.GetKeyedTieredValue(keyedTieredValues, instancedItem.Rarity, statID, out originalValue);
            float bonusValue = 0f;
            float value = originalValue;
            if (!isValidStatID) return;
            
            if (itemPowerUps != null)
            {
                int i = itemPowerUps.FindIndex(x => x.itemStatID == statID);
                if (i != -1)
                {
                    value += itemPowerUps[i].value;
                }
            }
            bonusValue = value - originalValue;
            if (originalValue == 0f && bonusValue == 0f && value == 0f)
            {
                return;
            }
            switch (displayMode)
            {
                case StatDisplayMode.Integer:
                    builder.AddStatLine(statName, originalValue + bonusValue, bonusValue, "", 0, false, WeaponStatType.None, 0, 0);
                    break;
                case StatDisplayMode.Percentage:
                    builder.AddStatLine(statName, value * 100f, bonusValue * 100f, "%", originalValue * 100f, isInInventory, type, 0, 0);
                    break;
                case StatDisplayMode.IndividualCostPercentageMultiply:
                    builder.AddStatLine(statName, value, bonusValue, "", originalValue, isInInventory, type, 0, 0);
                    break;
                case StatDisplayMode.Seconds:
                    builder.AddStatLine(statName, originalValue + bonusValue, bonusValue, "s", 0, false, WeaponStatType.None, 0, 0);
                    break;
                case StatDisplayMode.PercentageMultiply:
                    builder.AddStatLine(statName, value, bonusValue, "%", originalValue, isInInventory, type, 0, 0);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Returns the provider's figure in the unit the Append helpers display. Range is divided
        /// by 0.1, so a range of 1.5 becomes about 15. A negative life-steal chance is shown as 0,
        /// and every other stat gives 0.
        /// </summary>
        private static float GetStatRealValue(ItemStatID statID, IWeaponStatProvider statProvider, InstancedItem item, ItemRarity rarity, InventoryWeaponData weaponData)
        {
            switch (statID)
            {
                case ItemStatID.WeaponRange:
                    return statProvider.GetWeaponRange(weaponData, rarity, item) / 0.1f;
                case ItemStatID.LifeStealChanceOnHit:
                    return statProvider.GetWeaponLifeStealChance(weaponData, rarity, item) >= 0 ? statProvider.GetWeaponLifeStealChance(weaponData, rarity, item) : 0;
                default:
                    return 0f;
            }
        }

        /// <summary>
        /// Adds a row for a stat that comes from the item's intrinsic stat, the first matching
        /// power-up, or both; with neither, nothing is added. powerUps must not be null, because
        /// FindIndex is called on it directly.
        /// </summary>
        public static void AppendStatLine(TooltipBuilder builder, InstancedItem instancedItem, List<ItemPowerUp> powerUps, ItemStatID itemStatID, bool isInInventory = false, WeaponStatType type = WeaponStatType.None)
        {
            float value = 0f;
            int i = powerUps.FindIndex(x => x.itemStatID == itemStatID);
            float modifierBonus = 0f;
            bool isHaveModifier = instancedItem.GetIntrinsicStat(itemStatID, out modifierBonus);
            if (i == -1 && !isHaveModifier)
            {
                return;
            }
            // Example: intrinsic 5 and power-up 3 give value 8, which is compared below against a
            // base of 5.
            if (isHaveModifier)
            {
                value += modifierBonus;
            }
            if (i != -1)
            {
                value += powerUps[i].value;
            }
            string statName = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(itemStatID));
            WeaponStatFormat weaponStatFormat = (type == WeaponStatType.None) 
                ? new WeaponStatFormat(type, "")
                : builder.WeaponStatFormatManifest.GetWeaponStatFormat(type);
            // The intrinsic amount, 0 when the item has none, is the base that FormatLineStat
            // compares against.
            var statLine = new FormatLineStat(value, modifierBonus, "", weaponStatFormat);
            // Unlike GetColorStat, any verdict that is not Positive, including a neutral one, gets
            // the negative color.
            Color color = statLine.reviewBonusStat == ReviewBonusStat.Positive
                ? builder.StyleManifest.colorTextStatBonus
                : builder.StyleManifest.colorPanelTextStatValueNegative;
            string valueString = statLine.isBonus ? statLine.ToString(color, builder.StyleManifest.colorPanelTextStatColor) 
                                                  : statLine.ToString(builder.StyleManifest.colorTextStatValue);
            // Outside the inventory the colored text is discarded, and ItemPowerUp.FormatValue
            // formats the total instead.
            if (!isInInventory)
            {
                valueString = ItemPowerUp.FormatValue(itemStatID, value);
            }
            // The label here has no color tag, unlike the one in AddStatLine.
            string text = statName + ": " + valueString;
            builder.AddLine(text, UILineStyle.Default);
        }
    }
}
