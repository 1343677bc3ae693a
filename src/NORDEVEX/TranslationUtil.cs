using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NORDEVEX.UI;
using VContainer;

namespace NORDEVEX {
public class TranslationUtil {
    /// <summary>
    /// Returns the key in upper case inside brackets when the term is missing or empty, so a
    /// missing translation stays visible in the UI.
    /// </summary>
    public static string GetTermTranslationSafe(string key) {
        string text = I2.Loc.LocalizationManager.GetTermTranslation(key, true, 0, true, false, null, null, true);
        if (string.IsNullOrEmpty(text)) {
            return "[" + key.ToUpper() + "]";
        }
        return text;
    }

    /// <summary>
    /// Same as the single-argument overload, except the bracketed fallback shows defaultText
    /// instead of the key.
    /// </summary>
    public static string GetTermTranslationSafe(string key, string defaultText) {
        string text = I2.Loc.LocalizationManager.GetTermTranslation(key, true, 0, true, false, null, null, true);
        if (string.IsNullOrEmpty(text)) {
            return "[" + defaultText.ToUpper() + "]";
        }
        return text;
    }

    /// <summary>
    /// A term that exists but translates to empty text counts as missing.
    /// </summary>
    public static bool HasI2Key(string key) {
        if (string.IsNullOrEmpty(I2.Loc.LocalizationManager.GetTermTranslation(key, true, 0, true, false, null, null, true))) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Builds a dynamic power-up line. {0} becomes the coloured, signed value followed by the stat
    /// name, and {1} is filled according to dynamicStatID.
    /// </summary>
    public static string GetTermTranslationItemDynamicPowerUp(DynamicPowerup dynamicPowerUp, UITooltipStyleManifest styleManifest = null) {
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
        // With no style manifest or no tier colours, an empty string is returned instead of
        // uncoloured text.
        if (styleManifest == null || colorSchemeCollection == null) {
            return "";
        }
        string termTranslationSafe = GetTermTranslationSafe(I2TermsUtility.GetPowerup(dynamicPowerUp.powerupStatID.ToString()));
        string text = I2TermsUtility.GetItemPowerUpDynamic(dynamicPowerUp.dynamicStatID.ToString());
        string termTranslationSafe2 = GetTermTranslationSafe(text);
        // Zero counts as negative, so a value of 0 gets the negative colour and no "+" sign.
        UnityEngine.Color color = (dynamicPowerUp.value <= 0f) ? styleManifest.colorPanelTextStatValueNegative : styleManifest.colorTextStatBonus;
        StatDisplayMode statDisplayMode = Powerup.GetDisplayMode(dynamicPowerUp.powerupStatID);
        // Both Invert and Percent display modes show "%". The raw value is not rescaled here.
        string arg = (statDisplayMode == StatDisplayMode.Invert || statDisplayMode == StatDisplayMode.Percent)
            ? "%"
            : "";
        termTranslationSafe2 = termTranslationSafe2.Replace("{0}", string.Format("<color=#{0}>{1}{2}{3}</color> {4}", new object[] {
            RGUtility.ColorToHex(color),
            (dynamicPowerUp.value <= 0f) ? "" : "+",
            dynamicPowerUp.value,
            arg,
            termTranslationSafe
        }));
        string result;
        // The converter uses its own term. {0} holds the primary stat and {1} holds the secondary
        // value, rounded to a whole number, with the secondary stat's suffix.
        if (dynamicPowerUp.dynamicStatID == DynamicStatID.Converter) {
            text = GetTermTranslationSafe("PowerUp_Converter");
            string termTranslationSafe3 = GetTermTranslationSafe(I2TermsUtility.GetPowerup(dynamicPowerUp.secondaryStatID.ToString()));
            termTranslationSafe2 = text.Replace("{0}", string.Format("<color=#{0}>{1}{2}{3}</color> {4}", new object[] {
                RGUtility.ColorToHex(color),
                (dynamicPowerUp.value <= 0f) ? "" : "+",
                dynamicPowerUp.value,
                arg,
                termTranslationSafe
            })).Replace("{1}", dynamicPowerUp.secondaryValue.ToString("F0") + GetSuffix(dynamicPowerUp.secondaryStatID) + " " + termTranslationSafe3);
            result = (termTranslationSafe2 ?? "");
        } else if (dynamicPowerUp.dynamicStatID == DynamicStatID.WeaponTagBonus) {
            string termTranslationSafe4 = GetTermTranslationSafe(I2TermsUtility.GetItemTag(dynamicPowerUp.weaponCategory.Id, false));
            termTranslationSafe2 = termTranslationSafe2.Replace("{1}", termTranslationSafe4);
            result = (termTranslationSafe2 ?? "");
        } else if (dynamicPowerUp.dynamicStatID == DynamicStatID.UpgradeRarityValue || dynamicPowerUp.dynamicStatID == DynamicStatID.UpgradeRaritySecondaryValue) {
            ItemRarity tier = dynamicPowerUp.rarityValue;
            // Inverted rarity reads the "_Invert" term instead and shows one tier lower. Tier_1 is
            // the floor, so it never goes below that.
            if (dynamicPowerUp.invertRarity) {
                termTranslationSafe2 = GetTermTranslationSafe(text + "_Invert");
                if (tier != ItemRarity.Tier_1) {
                    tier -= 1;
                }
            }
            string text2 = GetTierText(tier);
            // The tier text is coloured only when the scheme lists that tier. Otherwise it stays
            // plain.
            TierScheme.TierColor tierColor = colorSchemeCollection.textSchemes.colors.Find((TierScheme.TierColor x) => x.tier == tier);
            if (tierColor != null) {
                text2 = "<color=#" + RGUtility.ColorToHex(tierColor.colorPrimary) + ">" + text2 + "</color>";
            }
            termTranslationSafe2 = termTranslationSafe2.Replace("{0}", string.Format("<color=#{0}>{1}{2}{3}</color> {4}", new object[] {
                RGUtility.ColorToHex(color),
                (dynamicPowerUp.value <= 0f) ? "" : "+",
                dynamicPowerUp.value,
                arg,
                termTranslationSafe
            })).Replace("{1}", text2);
            result = termTranslationSafe2;
        } else {
            result = termTranslationSafe2;
        }
        return result;
    }

    public static string GetTermDescription(ItemBehaviorRoutine behaviorRoutine) {
        return behaviorRoutine.Description();
    }

    public static string GetTermDescription(InventoryItemData itemData, InstancedItem instancedItem = null, UITooltipStyleManifest manifest = null, IWeaponStatProvider statProvider = null, bool realValue = true) {
        string text = GetTermTranslationSafe(I2TermsUtility.GetItemDescription(itemData.ItemID));
        // A failed lookup comes back from GetTermTranslationSafe wrapped in "[...]". The item's
        // own description is used instead, but only when it has one. Otherwise the bracketed key
        // goes on to placeholder filling.
        if (text.StartsWith("[") && itemData.hasDescription) {
            return itemData.description;
        }
        ActualItemParameters emptyItemParameters = default(ActualItemParameters);
        // Actual secondary damage is looked up only when no provider was passed, an instance
        // exists and realValue is set. When the parameters stay default, Resolve shows base values
        // only.
        if (statProvider == null && instancedItem != null && realValue) {
            InventoryWeaponData inventoryWeaponData = itemData as InventoryWeaponData;
            float actualSecondaryDamage = 0f;
            if (inventoryWeaponData != null) {
                // If the container cannot resolve the provider, or the call throws, secondary
                // damage stays 0. The parameters are still marked as filled in.
                try {
                    statProvider = CoreLifetimeScope.SharedContainer.Resolve<IWeaponStatProvider>();
                    actualSecondaryDamage = statProvider.GetWeaponSecondDamage(inventoryWeaponData, instancedItem.Rarity, instancedItem);
                } catch (Exception) {
                    UnityEngine.Debug.Log("Can't resolve");
                }
            }
            emptyItemParameters = new ActualItemParameters {
                secondaryDamage = actualSecondaryDamage,
                isNotNull = true
            };
        }
        foreach (object obj in Enum.GetValues(typeof(TypeKeyDescription))) {
            TypeKeyDescription type = (TypeKeyDescription)obj;
            // This is a plain substring test, and GetKeyValue then uses StartsWith. An enum name
            // that is the prefix of another name also matches that other name's keys, and its
            // Resolve branch then handles them.
            if (text.Contains(type.ToString())) {
                // Each key found is replaced in place, so a key that appears several times is
                // replaced in every spot on the first pass. Later passes find nothing left to
                // replace.
                foreach (string k in GetKeyValue(text, type)) {
                    // With no instance to read from, values are resolved for Tier_1.
                    string v = Resolve(type, k, itemData, (instancedItem != null) ? instancedItem.Rarity : ItemRarity.Tier_1, manifest, emptyItemParameters);
                    text = text.Replace("{" + k + "}", v);
                }
            }
        }
        return text;
    }

    private static List<string> GetKeyValue(string text, TypeKeyDescription type) {
        List<string> list = new List<string>();
        foreach (string text2 in GetListKey(text)) {
            string text3 = text2.TrimStart('{');
            text3 = text3.TrimEnd('}');
            if (text3.StartsWith(type.ToString())) {
                list.Add(text3);
            }
        }
        return list;
    }

    /// <summary>
    /// Turns one placeholder key into display text for the given rarity. A type with no branch here
    /// returns the empty string.
    /// </summary>
    private static string Resolve(TypeKeyDescription type, string key, InventoryItemData itemData, ItemRarity rarity, UITooltipStyleManifest manifest, ActualItemParameters actualItemParameters) {
        // Falls back to the shared manifest. Without it, nothing is resolved and the placeholder
        // becomes empty.
        if (manifest == null) {
            manifest = UnityEngine.Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
        }
        if (manifest == null) {
            return "";
        }
        string result = "";
        // Keys take the form "TYPE@rule@index@flags...". For example, "RULE_PowerUp@1@0" reads
        // rule 1, power-up 0. Any further parts, such as "BaseDamage" or "NoPrefix", act as flags
        // that array.Contains checks.
        string[] array = key.Split("@", StringSplitOptions.None);
        int index = 0;
        int itemPowerUpIndex = 0;
        try {
            index = ((array.Length <= 1) ? 0 : int.Parse(array[1]));
            itemPowerUpIndex = ((array.Length <= 2) ? 0 : int.Parse(array[2]));
        } catch (Exception) {
            index = 0;
            itemPowerUpIndex = 0;
        }
        if (type == TypeKeyDescription.SECONDARY_AttackSpeed) {
            float num;
            if (itemData is InventoryWeaponData inventoryWeaponData && InventoryItemData.GetKeyedTieredValue(inventoryWeaponData.secondaryStats, rarity, ItemStatID.AttackSpeed, out num)) {
                result = num.ToString("F1") + "s";
            } else {
                result = "??s";
            }
        } else if (type == TypeKeyDescription.SECONDARY_SecondaryDamage) {
            if (itemData is InventoryWeaponData inventoryWeaponData2) {
                TieredDamage tieredDamage = InventoryItemData.GetTieredDamage(inventoryWeaponData2.secondaryDamage, rarity, 0f);
                float num2;
                float num3;
                // The "BaseDamage" flag skips the multiplier, so the raw tier base damage is
                // shown.
                if (InventoryItemData.GetKeyedTieredValue(inventoryWeaponData2.secondaryStats, rarity, ItemStatID.WeaponDamageMultiplier, out float multiplier) && !array.Contains("BaseDamage")) {
                    num2 = tieredDamage.baseDamage * multiplier;
                    num3 = actualItemParameters.secondaryDamage * multiplier;
                } else {
                    num2 = tieredDamage.baseDamage;
                    num3 = actualItemParameters.secondaryDamage;
                }
                // This is clamped at 0 so that a negative computed damage is never shown.
                num3 = Math.Max(0f, num3);
                // The "actual | base" pair is shown only when the rounded values differ and the
                // parameters were really filled in. A default ActualItemParameters has isNotNull
                // false, so a zero secondaryDamage never adds a pair.
                bool flag = Math.Round(num2) != Math.Round(num3) && actualItemParameters.isNotNull;
                // A value equal to or below the base is shown in the negative colour, and only a
                // strictly higher actual value gets the bonus colour.
                UnityEngine.Color color = (Math.Round(num2) >= Math.Round(num3))
                    ? manifest.colorPanelTextStatValueNegative
                    : manifest.colorTextStatBonus;
                result = (flag ? string.Format("<color=#{0}>{1}</color> | ", RGUtility.ColorToHex(color), Math.Round(num3)) : "")
                        + num2.ToString("F0");
            } else {
                result = "??s";
            }
        } else if (type == TypeKeyDescription.SECONDARY_BonusAttackSpeed) {
            if (itemData is InventoryWeaponData inventoryWeaponData3 && InventoryItemData.GetKeyedTieredValue(inventoryWeaponData3.secondaryStats, rarity, ItemStatID.WeaponAttackSpeedBonus, out float num4)) {
                result = (((num4 <= 0f) ? "" : "+") + num4.ToString("F0") + "%");
            } else {
                result = "??s";
            }
        } else if (type == TypeKeyDescription.SECONDARY_BonusDamage) {
            if (itemData is InventoryWeaponData inventoryWeaponData4 && InventoryItemData.GetKeyedTieredValue(inventoryWeaponData4.secondaryStats, rarity, ItemStatID.WeaponDamageBonus, out float num5)) {
                result = num5.ToString("F0");
            } else {
                result = "??s";
            }
        } else if (type == TypeKeyDescription.SECONDARY_ProcChance) {
            if (itemData is InventoryWeaponData inventoryWeaponData5 && InventoryItemData.GetKeyedTieredValue(inventoryWeaponData5.secondaryStats, rarity, ItemStatID.BurnChance, out float num6)) {
                float num7 = num6 * 100f;
                result = num7.ToString("F0") + "%";
            } else {
                result = "??%";
            }
        } else if (type == TypeKeyDescription.SECONDARY_ProcDuration) {
            if (itemData is InventoryWeaponData inventoryWeaponData6 && InventoryItemData.GetKeyedTieredValue(inventoryWeaponData6.secondaryStats, rarity, ItemStatID.WeaponDamageMultiplier, out float num8)) {
                result = num8.ToString("F0");
            } else {
                result = "??%";
            }
        } else if (type == TypeKeyDescription.SECONDARY_BounceChance) {
            if (itemData is InventoryWeaponData inventoryWeaponData7 && InventoryItemData.GetKeyedTieredValue(inventoryWeaponData7.secondaryStats, rarity, ItemStatID.BounceChance, out float num9)) {
                float num10 = num9 * 100f;
                result = num10.ToString("F0") + "%";
            } else {
                result = "??%";
            }
        } else if (type == TypeKeyDescription.RULE_ItemPowerUp) {
            try {
                float num11 = itemData.combinationData.rules[index].itemPowerUps[itemPowerUpIndex].value;
                string arg = Powerup.GetDisplayMode(itemData.combinationData.rules[index].itemPowerUps[itemPowerUpIndex].itemStatID) == StatDisplayMode.Percent
                    ? "%"
                    : "";
                if (array.Contains("BaseDamage")) {
                    arg = "";
                }
                // Values below 1 are read as fractions and shown as percents, so 0.25 gives "+25".
                // A value of 1 or more is shown as it is, which means a fraction of exactly 1.0 is
                // displayed as 1, not 100.
                float v = (num11 < 1f) ? (num11 * 100f) : num11;
                string arg2 = (v <= 0f) ? "" : "+";
                if (array.Contains("NoPrefix")) {
                    arg2 = "";
                }
                result = string.Format("{0}{1}{2}", arg2, v, arg);
            } catch (Exception arg3) {
                UnityEngine.Debug.LogError("TranslationResolve Error " + arg3);
                result = (itemData.description ?? "");
            }
        } else if (type == TypeKeyDescription.RULE_PowerUp) {
            try {
                float num12 = itemData.combinationData.rules[index].powerUps[itemPowerUpIndex].value;
                PowerUpStatID powerupStatID = itemData.combinationData.rules[index].powerUps[itemPowerUpIndex].powerupStatID;
                string str;
                if (Powerup.GetDisplayMode(powerupStatID) == StatDisplayMode.Percent) {
                    str = "%";
                }
                else if (Powerup.GetDisplayMode(powerupStatID) == StatDisplayMode.Invert) {
                    str = "%";
                }
                else {
                    str = "";
                }
                string arg4 = str;
                float num13 = (num12 < 1f) ? (num12 * 100f) : num12;
                result = string.Format("{0}{1}{2}", (num13 <= 0f) ? "" : "+", num13, arg4);
            } catch (Exception arg5) {
                UnityEngine.Debug.LogError("TranslationResolve Error " + arg5);
                result = (itemData.description ?? "");
            }
        } else if (type == TypeKeyDescription.STAT_DamageBonusPerKill) {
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
            if (!(itemData is InventoryWeaponData inventoryWeaponData9)) {
                return "";
            }
            // The number of kills per +1 is the reciprocal of the bonus per kill. For example, 0.2
            // gives 5, and halves round away from zero.
            string text = string.Format("{0}", (int)Math.Round((double)(1f / inventoryWeaponData9.damageBonusPerKill), 0, MidpointRounding.AwayFromZero));
            result = text;
        } else if (type == TypeKeyDescription.ITEM_KillCountAttackSpeed) {
            if (!(itemData is InventoryWeaponData inventoryWeaponData10)) {
                return "";
            }
            string text = string.Format("{0}", (int)Math.Round((double)(1f / inventoryWeaponData10.attackSpeedBonusPerKill), 0, MidpointRounding.AwayFromZero));
            result = text;
        } else if (type == TypeKeyDescription.POWERUP_Piece) {
            StatDisplayMode displayMode = Powerup.GetDisplayMode(PowerUpStatID.Piece);
            string arg8;
            if (displayMode == StatDisplayMode.Percent || displayMode == StatDisplayMode.Invert) {
                arg8 = "%";
            } else {
                arg8 = "";
            }
            string arg9 = arg8;
            // Find returns null when there is no Piece power-up.
            Powerup powerup = itemData.powerups.Find((Powerup pu) => pu.powerupStatID == PowerUpStatID.Piece);
            // Like the rule branches, values below 1 are shown as percents.
            float num14 = (powerup.value < 1f) ? (powerup.value * 100f) : powerup.value;
            result = string.Format("{0}{1}{2}", (num14 <= 0f) ? "" : "+", num14, arg9);
         } else if (type == TypeKeyDescription.ICON_MagicPower) {
             if (itemData is InventoryWeaponData inventoryWeaponData11) {
                 TieredDamage tieredDamage2 = InventoryItemData.GetTieredDamage(inventoryWeaponData11.secondaryDamage, rarity, 0f);
                 string str2;
                 if (!array.Contains("NoPrefix")) {
                     float num7 = tieredDamage2.magicScale * 100f;
                     str2 = num7.ToString() + "%";
                 }
                 else {
                     str2 = "";
                 }
                 result = str2 + " <sprite name=ICON_MagicPower>";
             } else {
                 result = "";
             }
         } else if (type == TypeKeyDescription.ICON_MeleePower) {
             if (itemData is InventoryWeaponData inventoryWeaponData12) {
                TieredDamage tieredDamage3 = InventoryItemData.GetTieredDamage(inventoryWeaponData12.secondaryDamage, rarity, 0f);
                result = string.Format("{0}% <sprite name=ICON_MeleePower>", tieredDamage3.strengthScale * 100f);
            } else {
                result = "";
            }
        } else if (type == TypeKeyDescription.ICON_ProjectilePower) {
            if (itemData is InventoryWeaponData inventoryWeaponData13) {
                TieredDamage tieredDamage4 = InventoryItemData.GetTieredDamage(inventoryWeaponData13.secondaryDamage, rarity, 0f);
                result = string.Format("{0}% <sprite name=ICON_ProjectilePower>", tieredDamage4.dexterityScale * 100f);
            } else {
                result = "";
            }
        } else if (type == TypeKeyDescription.SECONDARY_ProcAmount) {
            if (itemData is InventoryWeaponData inventoryWeaponData14 && InventoryItemData.GetKeyedTieredValue(inventoryWeaponData14.secondaryStats, rarity, ItemStatID.ProcCount, out float num15)) {
                result = num15.ToString("F0");
            } else {
                result = "??%";
            }
        } else if (type == TypeKeyDescription.DYNAMIC_POWERUP) {
            result = itemData.combinationData.rules[index].itemDynamicPowerUps[itemPowerUpIndex].GetDescription(PowerUpStatID.None);
        } else if (type == TypeKeyDescription.ELITE_Count) {
            // FindIndex returns -1 when there is no elite power-up, and "??" is shown then.
            int num16 = itemData.powerups.FindIndex((Powerup x) => x.powerupStatID == PowerUpStatID.EliteSpawnChance);
            if (num16 != -1) {
                Powerup powerup2 = itemData.powerups[num16];
                result = powerup2.value.ToString("F0");
            } else {
                result = "??";
            }
        } else if (type == TypeKeyDescription.POWERUPS_ContextItem) {
            result = "??";
            StringBuilder stringBuilder = new StringBuilder();
            if (itemData.contextItemPowerups != null && itemData.contextItemPowerups.Count > 0) {
                ItemPowerUp itemPowerUp = itemData.contextItemPowerups.LastOrDefault<ItemPowerUp>();
                // The list is built only when its last entry has a real stat. The last entry is
                // matched by its string form, so it gets no trailing comma.
                if (itemPowerUp.itemStatID != ItemStatID.None) {
                    foreach (ItemPowerUp itemPowerUp2 in itemData.contextItemPowerups) {
                        bool flag2 = itemPowerUp.ToString() == itemPowerUp2.ToString();
                        string termTranslationSafe = GetTermTranslationSafe(I2TermsUtility.GetItemStat(itemPowerUp2.itemStatID, false));
                        stringBuilder.Append(string.Format("{0}{1} {2}{3}",
                            itemPowerUp2.value,
                            Powerup.GetSuffix(itemPowerUp2.itemStatID, false),
                            termTranslationSafe, flag2 ? "" : ", "));
                    }
                    result = stringBuilder.ToString();
                }
            }
         } else if (type == TypeKeyDescription.CUSTOMDES_FireDamage_Percent) {
             result = "??";
             InventoryWeaponData inventoryWeaponData15 = itemData as InventoryWeaponData;
             if (inventoryWeaponData15 != null) {
                 // The out value is overwritten, and only a non-zero percent replaces "??".
                 float customDesValue = InventoryItemData.GetCustomDesValue(inventoryWeaponData15.customDesDatas, 0f, CustomDesType.FireDamage, out var num3, false);
                 if (customDesValue != 0f) {
                    num3 = customDesValue * 100f;
                    result = num3.ToString() + "%";
                 }
             }
         } else if (type == TypeKeyDescription.CUSTOMDES_IceDamage_Percent) {
             result = "??";
             InventoryWeaponData inventoryWeaponData16 = itemData as InventoryWeaponData;
             if (inventoryWeaponData16 != null) {
                 float customDesValue2 = InventoryItemData.GetCustomDesValue(inventoryWeaponData16.customDesDatas, 0f, CustomDesType.IceDamage, out var num3, false);
                 if (customDesValue2 != 0f) {
                     num3 = customDesValue2 * 100f;
                     result = num3.ToString() + "%";
                 }
             }
         } else if (type == TypeKeyDescription.CUSTOMDES_FireDamage) {
             result = "??";
             if (itemData is InventoryWeaponData inventoryWeaponData17) {
                 float customDesValue3 = InventoryItemData.GetCustomDesValue(inventoryWeaponData17.customDesDatas, 0f, CustomDesType.FireDamage, out float num19, true);
                 TieredDamage tieredDamage5 = InventoryItemData.GetTieredDamage(inventoryWeaponData17.damage, rarity, 0f);
                 // Fire damage is the tier base damage scaled by the custom value, then rounded.
                 if (customDesValue3 != 0f && tieredDamage5 != null) {
                    result = Math.Round(tieredDamage5.baseDamage * customDesValue3).ToString();
                 }
             }
         } else if (type == TypeKeyDescription.CUSTOMDES_FireDamage_Duration) {
             result = "??";
             if (itemData is InventoryWeaponData inventoryWeaponData18) {
                 InventoryItemData.GetCustomDesValue(inventoryWeaponData18.customDesDatas, 0f, CustomDesType.FireDamage, out float num20, true);
                 if (num20 != 0f) {
                     result = num20.ToString();
                 }
             }
         }
        return result;
    }

    /// <summary>
    /// Collects every "{...}" substring, braces included, in the order the keys appear.
    /// </summary>
    private static List<string> GetListKey(string text) {
        List<string> list = new List<string>();
        StringBuilder stringBuilder = new StringBuilder();
        bool flag = false;
        // A "}" closes the key and starts a fresh buffer, so braces that are not balanced still
        // give keys. A "}" with no "{" before it yields the lone string "}".
        foreach (char c in text) {
            if (c == '{')
            {
                flag = true;
            }
            else if (c == '}')
            {
                flag = false;
                stringBuilder.Append(c);
                list.Add(stringBuilder.ToString());
                stringBuilder = new StringBuilder();
            }
            if (flag)
            {
                stringBuilder.Append(c);
            }
        }
        return list;
    }

    public static string GetTierText(ItemRarity itemRarity) {
        // Tiers count from 1 in the text, so the enum value 0 shows as "Tier 1".
        return TranslationUtil.GetTermTranslationSafe("Item_String_Tier") + " " + ((int)itemRarity + 1).ToString();
    }
}
}
