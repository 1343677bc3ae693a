/*
 * Builds localized tooltip strings from I2 Localization terms, turning a missing term into an
 * upper-cased bracketed key. GetTermDescription fetches an item's description term and finds its
 * "{KEY}" placeholders with GetListKey and GetKeyValue. It then hands each placeholder to Resolve,
 * which picks a value by the placeholder's TypeKeyDescription prefix and splices it into the text.
 * GetTermTranslationItemDynamicPowerUp formats one dynamic power-up line with a coloured signed
 * value and stat names. Style manifests and tier colour schemes are loaded from Resources whenever
 * the caller passes none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NORDEVEX.UI;
using VContainer;

namespace NORDEVEX {
public class TranslationUtil {
    /// <summary>
    /// Returns the translation, or the key upper-cased in brackets when the lookup gives null or
    /// empty, so a missing "abc" yields "[ABC]". GetTermDescription relies on that leading "[" to
    /// spot a missing term.
    /// </summary>
    public static string GetTermTranslationSafe(string key) {
        string text = I2.Loc.LocalizationManager.GetTermTranslation(key, true, 0, true, false, null, null, true);
        if (string.IsNullOrEmpty(text)) {
            return "[" + key.ToUpper() + "]";
        }
        return text;
    }

    /// <summary>
    /// Same lookup, but the fallback wraps defaultText instead of the key, so defaultText must be
    /// non-null whenever the term is missing.
    /// </summary>
    public static string GetTermTranslationSafe(string key, string defaultText) {
        string text = I2.Loc.LocalizationManager.GetTermTranslation(key, true, 0, true, false, null, null, true);
        if (string.IsNullOrEmpty(text)) {
            return "[" + defaultText.ToUpper() + "]";
        }
        return text;
    }

    /// <summary>
    /// True only when the lookup, made with the same arguments as the other lookups, returns
    /// non-empty text.
    /// </summary>
    public static bool HasI2Key(string key) {
        if (string.IsNullOrEmpty(I2.Loc.LocalizationManager.GetTermTranslation(key, true, 0, true, false, null, null, true))) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The term for dynamicStatID has every "{0}" replaced with a coloured, signed value, its
    /// suffix and the stat name. The Converter, WeaponTagBonus and rarity branches also fill "{1}".
    /// Returns "" when either Resources asset fails to load.
    /// </summary>
    public static string GetTermTranslationItemDynamicPowerUp(DynamicPowerup dynamicPowerUp, UITooltipStyleManifest styleManifest = null) {
        // Used only for the Converter's secondary stat: the Percent and Invert display modes get
        // "%", and every other mode gets nothing.
        Func<PowerUpStatID, string> GetSuffix = delegate (PowerUpStatID powerUpStatID) {
            StatDisplayMode displayMode = Powerup.GetDisplayMode(powerUpStatID);
            string result;
            if (displayMode != StatDisplayMode.Invert && displayMode != StatDisplayMode.Percent) {
                result = "";
            } else {
                result = "%";
            }
            return result;
        };
        ColorSchemeCollection colorSchemeCollection = UnityEngine.Resources.Load<ColorSchemeCollection>("TierColorSchemes");
        if (styleManifest == null) {
            styleManifest = UnityEngine.Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
        }
        if (styleManifest == null || colorSchemeCollection == null) {
            return "";
        }
        string statName = GetTermTranslationSafe(I2TermsUtility.GetPowerup(dynamicPowerUp.powerupStatID.ToString()));
        string termKey = I2TermsUtility.GetItemPowerUpDynamic(dynamicPowerUp.dynamicStatID.ToString());
        string line = GetTermTranslationSafe(termKey);
        // Values of zero or less get the negative colour and no sign; positive values get the
        // bonus colour and "+". For example, value 5 in Percent mode becomes "+5%" followed by the
        // stat name.
        UnityEngine.Color color = (dynamicPowerUp.value <= 0f) ? styleManifest.colorPanelTextStatValueNegative : styleManifest.colorTextStatBonus;
        StatDisplayMode statDisplayMode = Powerup.GetDisplayMode(dynamicPowerUp.powerupStatID);
        string valueSuffix = (statDisplayMode == StatDisplayMode.Invert || statDisplayMode == StatDisplayMode.Percent)
            ? "%"
            : "";
        line = line.Replace("{0}", string.Format("<color=#{0}>{1}{2}{3}</color> {4}", new object[] {
            RGUtility.ColorToHex(color),
            (dynamicPowerUp.value <= 0f) ? "" : "+",
            dynamicPowerUp.value,
            valueSuffix,
            statName
        }));
        string result;
        // The Converter branch discards the line built from termKey and rebuilds it from
        // "PowerUp_Converter". "{1}" gets the secondary value with no decimals (12.6 becomes
        // "13"), then its suffix and the secondary stat name.
        if (dynamicPowerUp.dynamicStatID == DynamicStatID.Converter) {
            string converterTerm = GetTermTranslationSafe("PowerUp_Converter");
            string secondaryStatName = GetTermTranslationSafe(I2TermsUtility.GetPowerup(dynamicPowerUp.secondaryStatID.ToString()));
            line = converterTerm.Replace("{0}", string.Format("<color=#{0}>{1}{2}{3}</color> {4}", new object[] {
                RGUtility.ColorToHex(color),
                (dynamicPowerUp.value <= 0f) ? "" : "+",
                dynamicPowerUp.value,
                valueSuffix,
                statName
            })).Replace("{1}", dynamicPowerUp.secondaryValue.ToString("F0") + GetSuffix(dynamicPowerUp.secondaryStatID) + " " + secondaryStatName);
            result = (line ?? "");
        } else if (dynamicPowerUp.dynamicStatID == DynamicStatID.WeaponTagBonus) {
            // "{0}" is already filled above, so only "{1}" is left here, and it takes the
            // translated weapon tag name.
            string tagName = GetTermTranslationSafe(I2TermsUtility.GetItemTag(dynamicPowerUp.weaponCategory.Id, false));
            line = line.Replace("{1}", tagName);
            result = (line ?? "");
        } else if (dynamicPowerUp.dynamicStatID == DynamicStatID.UpgradeRarityValue || dynamicPowerUp.dynamicStatID == DynamicStatID.UpgradeRaritySecondaryValue) {
            // In both rarity branches, "{1}" becomes the tier label, wrapped in the tier's primary
            // colour when the scheme has an entry for that tier.
            ItemRarity tier = dynamicPowerUp.rarityValue;
            // The inverted variant loads a fresh "_Invert" term, which still holds its own "{0}".
            // The tier also drops one step, so Tier_3 is shown as Tier_2, but Tier_1 is kept.
            if (dynamicPowerUp.invertRarity) {
                line = GetTermTranslationSafe(termKey + "_Invert");
                if (tier != ItemRarity.Tier_1) {
                    tier -= 1;
                }
            }
            string tierText = GetTierText(tier);
            // Find returns null when no colour entry matches the tier, and tierText then stays
            // uncoloured.
            TierScheme.TierColor tierColor = colorSchemeCollection.textSchemes.colors.Find((TierScheme.TierColor x) => x.tier == tier);
            if (tierColor != null) {
                tierText = "<color=#" + RGUtility.ColorToHex(tierColor.colorPrimary) + ">" + tierText + "</color>";
            }
            // On the non-inverted path the earlier Replace has already removed every "{0}", so
            // this only matters for the freshly loaded "_Invert" term.
            line = line.Replace("{0}", string.Format("<color=#{0}>{1}{2}{3}</color> {4}", new object[] {
                RGUtility.ColorToHex(color),
                (dynamicPowerUp.value <= 0f) ? "" : "+",
                dynamicPowerUp.value,
                valueSuffix,
                statName
            })).Replace("{1}", tierText);
            result = line;
        } else {
            // Any other dynamic stat returns with only "{0}" filled.
            result = line;
        }
        return result;
    }

    public static string GetTermDescription(ItemBehaviorRoutine behaviorRoutine) {
        return behaviorRoutine.Description();
    }

    /// <summary>
    /// Returns the translated description with each known placeholder resolved at the instance's
    /// rarity, or at Tier_1 when no instance is given.
    /// </summary>
    public static string GetTermDescription(InventoryItemData itemData, InstancedItem instancedItem = null, UITooltipStyleManifest manifest = null, IWeaponStatProvider statProvider = null, bool realValue = true) {
        string text = GetTermTranslationSafe(I2TermsUtility.GetItemDescription(itemData.ItemID));
        // A missing term (the "[" fallback) gives way to the item's own description, returned raw
        // without placeholder resolution. When hasDescription is false, the bracketed fallback
        // goes through placeholder processing anyway.
        if (text.StartsWith("[") && itemData.hasDescription) {
            return itemData.description;
        }
        ActualItemParameters actualItemParameters = default(ActualItemParameters);
        // Actual parameters are built only when no provider was passed, an instance exists and
        // realValue is set. Otherwise they stay default with isNotNull false, so Resolve never
        // shows an actual secondary damage.
        if (statProvider == null && instancedItem != null && realValue) {
            InventoryWeaponData inventoryWeaponData = itemData as InventoryWeaponData;
            float actualSecondaryDamage = 0f;
            if (inventoryWeaponData != null) {
                // If resolving or querying the provider throws, the exception is logged and
                // secondaryDamage stays 0. isNotNull is still set true, so Resolve can then show
                // an actual damage of 0.
                try {
                    statProvider = CoreLifetimeScope.SharedContainer.Resolve<IWeaponStatProvider>();
                    actualSecondaryDamage = statProvider.GetWeaponSecondDamage(inventoryWeaponData, instancedItem.Rarity, instancedItem);
                } catch (Exception) {
                    UnityEngine.Debug.Log("Can't resolve");
                }
            }
            actualItemParameters = new ActualItemParameters {
                secondaryDamage = actualSecondaryDamage,
                isNotNull = true
            };
        }
        // A key is matched by every type whose name begins it. Once the first such type replaces
        // it, later passes no longer find that "{key}" in the text.
        foreach (object obj in Enum.GetValues(typeof(TypeKeyDescription))) {
            TypeKeyDescription type = (TypeKeyDescription)obj;
            if (text.Contains(type.ToString())) {
                foreach (string key in GetKeyValue(text, type)) {
                    string value = Resolve(type, key, itemData, (instancedItem != null) ? instancedItem.Rarity : ItemRarity.Tier_1, manifest, actualItemParameters);
                    text = text.Replace("{" + key + "}", value);
                }
            }
        }
        return text;
    }

    /// <summary>
    /// Returns the inner names of the braced keys that start with the type's name, so
    /// "{RULE_PowerUp@1@0}" gives "RULE_PowerUp@1@0".
    /// </summary>
    private static List<string> GetKeyValue(string text, TypeKeyDescription type) {
        List<string> keys = new List<string>();
        foreach (string rawKey in GetListKey(text)) {
            // GetListKey keeps both braces on each key, so both are trimmed before the prefix
            // test.
            string key = rawKey.TrimStart('{');
            key = key.TrimEnd('}');
            if (key.StartsWith(type.ToString())) {
                keys.Add(key);
            }
        }
        return keys;
    }

    /// <summary>
    /// Computes the display text for one placeholder. A type with no branch here returns "".
    /// </summary>
    private static string Resolve(TypeKeyDescription type, string key, InventoryItemData itemData, ItemRarity rarity, UITooltipStyleManifest manifest, ActualItemParameters actualItemParameters) {
        if (manifest == null) {
            manifest = UnityEngine.Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
        }
        if (manifest == null) {
            return "";
        }
        string result = "";
        // Keys take the form "TYPE@rule@index@flags...". For example, "RULE_PowerUp@1@0" reads
        // rule 1, power-up 0. Any further parts, such as "BaseDamage" or "NoPrefix", act as flags
        // that keyParts.Contains checks.
        string[] keyParts = key.Split("@", StringSplitOptions.None);
        int index = 0;
        int itemPowerUpIndex = 0;
        try {
            // A non-numeric part throws, and both indices are then reset to 0, even when only the
            // second part was bad. For example, "ICON_MagicPower@NoPrefix" ends with index 0.
            index = ((keyParts.Length <= 1) ? 0 : int.Parse(keyParts[1]));
            itemPowerUpIndex = ((keyParts.Length <= 2) ? 0 : int.Parse(keyParts[2]));
        } catch (Exception) {
            index = 0;
            itemPowerUpIndex = 0;
        }
        if (type == TypeKeyDescription.SECONDARY_AttackSpeed) {
            float attackSpeed;
            // Shown with one decimal and "s", so 1.24 becomes "1.2s". The text is "??s" for
            // non-weapons or when the stat is missing.
            if (itemData is InventoryWeaponData attackSpeedWeapon && InventoryItemData.GetKeyedTieredValue(attackSpeedWeapon.secondaryStats, rarity, ItemStatID.AttackSpeed, out attackSpeed)) {
                result = attackSpeed.ToString("F1") + "s";
            } else {
                result = "??s";
            }
        } else if (type == TypeKeyDescription.SECONDARY_SecondaryDamage) {
            if (itemData is InventoryWeaponData secondaryDamageWeapon) {
                TieredDamage tieredDamage = InventoryItemData.GetTieredDamage(secondaryDamageWeapon.secondaryDamage, rarity, 0f);
                float baseDamage;
                float actualDamage;
                // The WeaponDamageMultiplier stat scales both base and actual damage unless the
                // key carries the "BaseDamage" flag.
                if (InventoryItemData.GetKeyedTieredValue(secondaryDamageWeapon.secondaryStats, rarity, ItemStatID.WeaponDamageMultiplier, out float multiplier) && !keyParts.Contains("BaseDamage")) {
                    baseDamage = tieredDamage.baseDamage * multiplier;
                    actualDamage = actualItemParameters.secondaryDamage * multiplier;
                } else {
                    baseDamage = tieredDamage.baseDamage;
                    actualDamage = actualItemParameters.secondaryDamage;
                }
                // A negative actual damage is clamped to 0 before the comparisons below.
                actualDamage = Math.Max(0f, actualDamage);
                // The actual value is shown only when the rounded values differ and the parameters
                // were built. It uses the negative colour unless actual exceeds base. For example,
                // base 10 and actual 20 with multiplier 1.5 give "<color=#…>30</color> | 15".
                bool showActual = Math.Round(baseDamage) != Math.Round(actualDamage) && actualItemParameters.isNotNull;
                UnityEngine.Color color = (Math.Round(baseDamage) >= Math.Round(actualDamage))
                    ? manifest.colorPanelTextStatValueNegative
                    : manifest.colorTextStatBonus;
                result = (showActual ? string.Format("<color=#{0}>{1}</color> | ", RGUtility.ColorToHex(color), Math.Round(actualDamage)) : "")
                        + baseDamage.ToString("F0");
            } else {
                result = "??s";
            }
        } else if (type == TypeKeyDescription.SECONDARY_BonusAttackSpeed) {
            // The bonus is shown as a whole percent with "+" only when positive, so 12 becomes
            // "+12%".
            if (itemData is InventoryWeaponData bonusAttackSpeedWeapon && InventoryItemData.GetKeyedTieredValue(bonusAttackSpeedWeapon.secondaryStats, rarity, ItemStatID.WeaponAttackSpeedBonus, out float bonusAttackSpeed)) {
                result = (((bonusAttackSpeed <= 0f) ? "" : "+") + bonusAttackSpeed.ToString("F0") + "%");
            } else {
                result = "??s";
            }
        } else if (type == TypeKeyDescription.SECONDARY_BonusDamage) {
            if (itemData is InventoryWeaponData bonusDamageWeapon && InventoryItemData.GetKeyedTieredValue(bonusDamageWeapon.secondaryStats, rarity, ItemStatID.WeaponDamageBonus, out float bonusDamage)) {
                result = bonusDamage.ToString("F0");
            } else {
                result = "??s";
            }
        } else if (type == TypeKeyDescription.SECONDARY_ProcChance) {
            // The chance is stored as a fraction, so 0.25 is shown as "25%".
            if (itemData is InventoryWeaponData procChanceWeapon && InventoryItemData.GetKeyedTieredValue(procChanceWeapon.secondaryStats, rarity, ItemStatID.BurnChance, out float procChance)) {
                float procChancePercent = procChance * 100f;
                result = procChancePercent.ToString("F0") + "%";
            } else {
                result = "??%";
            }
        } else if (type == TypeKeyDescription.SECONDARY_ProcDuration) {
            if (itemData is InventoryWeaponData procDurationWeapon && InventoryItemData.GetKeyedTieredValue(procDurationWeapon.secondaryStats, rarity, ItemStatID.WeaponDamageMultiplier, out float damageMultiplier)) {
                result = damageMultiplier.ToString("F0");
            } else {
                result = "??%";
            }
        } else if (type == TypeKeyDescription.SECONDARY_BounceChance) {
            // The bounce chance is also a fraction scaled to a whole percent, so 0.1 becomes
            // "10%".
            if (itemData is InventoryWeaponData bounceChanceWeapon && InventoryItemData.GetKeyedTieredValue(bounceChanceWeapon.secondaryStats, rarity, ItemStatID.BounceChance, out float bounceChance)) {
                float bounceChancePercent = bounceChance * 100f;
                result = bounceChancePercent.ToString("F0") + "%";
            } else {
                result = "??%";
            }
        } else if (type == TypeKeyDescription.RULE_ItemPowerUp) {
            try {
                // index selects the combination rule and itemPowerUpIndex the entry within it. A
                // bad index or missing data is caught below, logged, and replaced by the item's
                // description or "".
                float powerUpValue = itemData.combinationData.rules[index].itemPowerUps[itemPowerUpIndex].value;
                string suffix = Powerup.GetDisplayMode(itemData.combinationData.rules[index].itemPowerUps[itemPowerUpIndex].itemStatID) == StatDisplayMode.Percent
                    ? "%"
                    : "";
                if (keyParts.Contains("BaseDamage")) {
                    suffix = "";
                }
                // Any value below 1, negatives included, is treated as a fraction and scaled by
                // 100. So 0.15 shows "+15%" in Percent mode, 3 shows "+3", and -0.1 shows "-10".
                // The "BaseDamage" flag drops the suffix and "NoPrefix" drops the sign.
                float shownValue = (powerUpValue < 1f) ? (powerUpValue * 100f) : powerUpValue;
                string sign = (shownValue <= 0f) ? "" : "+";
                if (keyParts.Contains("NoPrefix")) {
                    sign = "";
                }
                result = string.Format("{0}{1}{2}", sign, shownValue, suffix);
            } catch (Exception exception) {
                UnityEngine.Debug.LogError("TranslationResolve Error " + exception);
                result = (itemData.description ?? "");
            }
        } else if (type == TypeKeyDescription.RULE_PowerUp) {
            try {
                // Same scaling and sign rules as the item power-up branch, but the Invert mode
                // also gets "%" and no flags are read.
                float powerUpValue = itemData.combinationData.rules[index].powerUps[itemPowerUpIndex].value;
                PowerUpStatID powerupStatID = itemData.combinationData.rules[index].powerUps[itemPowerUpIndex].powerupStatID;
                string suffix;
                if (Powerup.GetDisplayMode(powerupStatID) == StatDisplayMode.Percent) {
                    suffix = "%";
                }
                else if (Powerup.GetDisplayMode(powerupStatID) == StatDisplayMode.Invert) {
                    suffix = "%";
                }
                else {
                    suffix = "";
                }
                float shownValue = (powerUpValue < 1f) ? (powerUpValue * 100f) : powerUpValue;
                result = string.Format("{0}{1}{2}", (shownValue <= 0f) ? "" : "+", shownValue, suffix);
            } catch (Exception exception) {
                UnityEngine.Debug.LogError("TranslationResolve Error " + exception);
                result = (itemData.description ?? "");
            }
        } else if (type == TypeKeyDescription.STAT_DamageBonusPerKill) {
            // Both per-kill branches return "" for non-weapons and a fixed "+1" for weapons.
            if (!(itemData is InventoryWeaponData)) {
                return "";
            }
            result = "+1";
        } else if (type == TypeKeyDescription.STAT_AttackSpeedBonusPerKill) {
            if (!(itemData is InventoryWeaponData)) {
                return "";
            }
            result = "+1";
        } else if (type == TypeKeyDescription.ITEM_KillCountEnemy) {
            if (!(itemData is InventoryWeaponData enemyKillCountWeapon)) {
                return "";
            }
            // The kill count is the reciprocal of the per-kill bonus, rounded half away from zero.
            // A bonus of 0.2 gives 5, and 0.4 gives 2.5, which rounds to 3.
            result = string.Format("{0}", (int)Math.Round((double)(1f / enemyKillCountWeapon.damageBonusPerKill), 0, MidpointRounding.AwayFromZero));
        } else if (type == TypeKeyDescription.ITEM_KillCountAttackSpeed) {
            if (!(itemData is InventoryWeaponData attackSpeedKillCountWeapon)) {
                return "";
            }
            result = string.Format("{0}", (int)Math.Round((double)(1f / attackSpeedKillCountWeapon.attackSpeedBonusPerKill), 0, MidpointRounding.AwayFromZero));
        } else if (type == TypeKeyDescription.POWERUP_Piece) {
            StatDisplayMode displayMode = Powerup.GetDisplayMode(PowerUpStatID.Piece);
            string suffix;
            if (displayMode == StatDisplayMode.Percent || displayMode == StatDisplayMode.Invert) {
                suffix = "%";
            } else {
                suffix = "";
            }
            Powerup powerup = itemData.powerups.Find((Powerup pu) => pu.powerupStatID == PowerUpStatID.Piece);
            // The Piece power-up's value follows the same rule: below 1 it is scaled by 100 and
            // signed, and Percent or Invert adds "%".
            float shownValue = (powerup.value < 1f) ? (powerup.value * 100f) : powerup.value;
            result = string.Format("{0}{1}{2}", (shownValue <= 0f) ? "" : "+", shownValue, suffix);
         } else if (type == TypeKeyDescription.ICON_MagicPower) {
             if (itemData is InventoryWeaponData magicPowerWeapon) {
                 TieredDamage tieredDamage = InventoryItemData.GetTieredDamage(magicPowerWeapon.secondaryDamage, rarity, 0f);
                 string magicScaleText;
                 // "NoPrefix" leaves only the sprite tag. Otherwise a magicScale of 0.5 is shown
                 // as "50%" before the sprite.
                 if (!keyParts.Contains("NoPrefix")) {
                     float magicScalePercent = tieredDamage.magicScale * 100f;
                     magicScaleText = magicScalePercent.ToString() + "%";
                 }
                 else {
                     magicScaleText = "";
                 }
                 result = magicScaleText + " <sprite name=ICON_MagicPower>";
             } else {
                 result = "";
             }
         } else if (type == TypeKeyDescription.ICON_MeleePower) {
             if (itemData is InventoryWeaponData meleePowerWeapon) {
                TieredDamage tieredDamage = InventoryItemData.GetTieredDamage(meleePowerWeapon.secondaryDamage, rarity, 0f);
                // The melee and projectile icons always carry their scale as a percent, so 0.3
                // becomes "30% <sprite …>".
                result = string.Format("{0}% <sprite name=ICON_MeleePower>", tieredDamage.strengthScale * 100f);
            } else {
                result = "";
            }
        } else if (type == TypeKeyDescription.ICON_ProjectilePower) {
            if (itemData is InventoryWeaponData projectilePowerWeapon) {
                TieredDamage tieredDamage = InventoryItemData.GetTieredDamage(projectilePowerWeapon.secondaryDamage, rarity, 0f);
                result = string.Format("{0}% <sprite name=ICON_ProjectilePower>", tieredDamage.dexterityScale * 100f);
            } else {
                result = "";
            }
        } else if (type == TypeKeyDescription.SECONDARY_ProcAmount) {
            // The proc count is shown with no decimals, and the text is "??%" when the stat is
            // absent.
            if (itemData is InventoryWeaponData procAmountWeapon && InventoryItemData.GetKeyedTieredValue(procAmountWeapon.secondaryStats, rarity, ItemStatID.ProcCount, out float procCount)) {
                result = procCount.ToString("F0");
            } else {
                result = "??%";
            }
        } else if (type == TypeKeyDescription.DYNAMIC_POWERUP) {
            // Unlike the rule branches, this has no try, so a bad index or missing data throws out
            // of GetTermDescription.
            result = itemData.combinationData.rules[index].itemDynamicPowerUps[itemPowerUpIndex].GetDescription(PowerUpStatID.None);
        } else if (type == TypeKeyDescription.ELITE_Count) {
            // Shows the EliteSpawnChance power-up's value with no decimals, or "??" when the item
            // has none.
            int eliteIndex = itemData.powerups.FindIndex((Powerup x) => x.powerupStatID == PowerUpStatID.EliteSpawnChance);
            if (eliteIndex != -1) {
                Powerup elitePowerup = itemData.powerups[eliteIndex];
                result = elitePowerup.value.ToString("F0");
            } else {
                result = "??";
            }
        } else if (type == TypeKeyDescription.POWERUPS_ContextItem) {
            // Stays "??" unless the list is non-empty and its last entry has a stat other than
            // None. Otherwise the entries are joined as "value suffix name" separated by ", ".
            result = "??";
            StringBuilder stringBuilder = new StringBuilder();
            if (itemData.contextItemPowerups != null && itemData.contextItemPowerups.Count > 0) {
                ItemPowerUp lastPowerUp = itemData.contextItemPowerups.LastOrDefault<ItemPowerUp>();
                if (lastPowerUp.itemStatID != ItemStatID.None) {
                    foreach (ItemPowerUp contextPowerUp in itemData.contextItemPowerups) {
                        // The end of the list is found by comparing ToString results, so any entry
                        // that prints the same as the last one also gets no trailing comma.
                        bool isLast = lastPowerUp.ToString() == contextPowerUp.ToString();
                        string statName = GetTermTranslationSafe(I2TermsUtility.GetItemStat(contextPowerUp.itemStatID, false));
                        stringBuilder.Append(string.Format("{0}{1} {2}{3}",
                            contextPowerUp.value,
                            Powerup.GetSuffix(contextPowerUp.itemStatID, false),
                            statName, isLast ? "" : ", "));
                    }
                    result = stringBuilder.ToString();
                }
            }
         } else if (type == TypeKeyDescription.CUSTOMDES_FireDamage_Percent) {
             result = "??";
             InventoryWeaponData fireDamagePercentWeapon = itemData as InventoryWeaponData;
             if (fireDamagePercentWeapon != null) {
                 // The returned custom value, not the out parameter, is scaled to a percent, so
                 // 0.2 becomes "20%". A zero value or a non-weapon leaves "??".
                 float customDesValue = InventoryItemData.GetCustomDesValue(fireDamagePercentWeapon.customDesDatas, 0f, CustomDesType.FireDamage, out var percent, false);
                 if (customDesValue != 0f) {
                    percent = customDesValue * 100f;
                    result = percent.ToString() + "%";
                 }
             }
         } else if (type == TypeKeyDescription.CUSTOMDES_IceDamage_Percent) {
             result = "??";
             InventoryWeaponData iceDamagePercentWeapon = itemData as InventoryWeaponData;
             if (iceDamagePercentWeapon != null) {
                 float customDesValue = InventoryItemData.GetCustomDesValue(iceDamagePercentWeapon.customDesDatas, 0f, CustomDesType.IceDamage, out var percent, false);
                 if (customDesValue != 0f) {
                     percent = customDesValue * 100f;
                     result = percent.ToString() + "%";
                 }
             }
         } else if (type == TypeKeyDescription.CUSTOMDES_FireDamage) {
             result = "??";
             if (itemData is InventoryWeaponData fireDamageWeapon) {
                 // The base damage of the main damage at this rarity is multiplied by the custom
                 // scale and rounded, so 20 × 0.25 gives "5".
                 float fireDamageScale = InventoryItemData.GetCustomDesValue(fireDamageWeapon.customDesDatas, 0f, CustomDesType.FireDamage, out float duration, true);
                 TieredDamage tieredDamage = InventoryItemData.GetTieredDamage(fireDamageWeapon.damage, rarity, 0f);
                 if (fireDamageScale != 0f && tieredDamage != null) {
                    result = Math.Round(tieredDamage.baseDamage * fireDamageScale).ToString();
                 }
             }
         } else if (type == TypeKeyDescription.CUSTOMDES_FireDamage_Duration) {
             result = "??";
             if (itemData is InventoryWeaponData fireDurationWeapon) {
                 // Only the out parameter is used here as the duration, and a duration of zero
                 // leaves "??".
                 InventoryItemData.GetCustomDesValue(fireDurationWeapon.customDesDatas, 0f, CustomDesType.FireDamage, out float fireDuration, true);
                 if (fireDuration != 0f) {
                     result = fireDuration.ToString();
                 }
             }
         }
        return result;
    }

    /// <summary>
    /// Collects every "{…}" run, braces included, in order of appearance, so "a {X} b {Y}" gives
    /// ["{X}", "{Y}"]. A second "{" before "}" is kept inside the same key, and a lone "}" yields
    /// "}" by itself.
    /// </summary>
    private static List<string> GetListKey(string text) {
        List<string> keys = new List<string>();
        StringBuilder stringBuilder = new StringBuilder();
        bool insideKey = false;
        foreach (char c in text) {
            if (c == '{')
            {
                // The opening brace is appended by the insideKey check just below, because the
                // flag is already set at that point.
                insideKey = true;
            }
            else if (c == '}')
            {
                insideKey = false;
                stringBuilder.Append(c);
                keys.Add(stringBuilder.ToString());
                stringBuilder = new StringBuilder();
            }
            if (insideKey)
            {
                stringBuilder.Append(c);
            }
        }
        return keys;
    }

    public static string GetTierText(ItemRarity itemRarity) {
        // The "Item_String_Tier" label is followed by the rarity's underlying value plus one.
        return TranslationUtil.GetTermTranslationSafe("Item_String_Tier") + " " + ((int)itemRarity + 1).ToString();
    }
}
}
