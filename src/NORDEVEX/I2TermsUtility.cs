using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NORDEVEX.UI;

namespace NORDEVEX
{
    /// <summary>
    /// Builds the localisation term keys from ids, so every screen names a term the same way
    /// ("Item_Stat_Damage", "Character_Warrior_Class", ...). Only keys are built here; the lookups
    /// go through TranslationUtil.
    /// </summary>
    public static class I2TermsUtility
    {
        private const string NotSuffix = "_Not";

        /// <summary>
        /// The name each item stat is declared under first. Some stats have a second name of the same
        /// value (CriticalHitChance is CritChance), and ToString may give either, so a key built from
        /// it would name a term the game does not have.
        /// </summary>
        private static readonly Dictionary<ItemStatID, string> ItemStatNames = typeof(ItemStatID)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .GroupBy(field => (ItemStatID)field.GetValue(null))
            .ToDictionary(group => group.Key, group => group.First().Name);

        /// <summary>
        /// The translation of the key, or the key in brackets when the term is missing.
        /// </summary>
        public static string GetTermTranslationSafe(this string key)
        {
            return TranslationUtil.GetTermTranslationSafe(key);
        }

        /// <summary>
        /// The translation of the key, or defaultText in brackets when the term is missing.
        /// </summary>
        public static string GetTermTranslationSafe(this string key, string defaultText)
        {
            return TranslationUtil.GetTermTranslationSafe(key, defaultText);
        }

        /// <summary>
        /// Name of a power-up stat, e.g. "PowerUpStat_Damage" (the same form as
        /// "PowerUpStat_DamageBase").
        /// </summary>
        public static string GetPowerup(this string powerUpStatID)
        {
            return "PowerUpStat_" + powerUpStatID;
        }

        /// <summary>
        /// Name of an item stat, e.g. "Item_Stat_Damage" (the form of "Item_Stat_DPS"); the short
        /// form adds "_Short".
        /// </summary>
        public static string GetItemStat(this ItemStatID itemStatID, bool shortForm = false)
        {
            var name = ItemStatNames.TryGetValue(itemStatID, out var declared) ? declared : itemStatID.ToString();
            return "Item_Stat_" + name + (shortForm ? "_Short" : "");
        }

        /// <summary>
        /// Name of an item tag, e.g. "Item_Tag_Sword"; the negated form ("not a sword") adds "_Not".
        /// </summary>
        public static string GetItemTag(this string tagID, bool notContain = false)
        {
            return "Item_Tag_" + tagID + (notContain ? NotSuffix : "");
        }

        /// <summary>
        /// Requirement text of an unlock condition, e.g. "COND_Requirement_NumberItemTag".
        /// </summary>
        public static string GetRequirementDes(this ConditionUnlock conditionUnlock)
        {
            return "COND_Requirement_" + conditionUnlock;
        }

        /// <summary>
        /// Name of an item, e.g. "Item_Name_Dagger".
        /// </summary>
        public static string GetTermItemName(this InventoryItemData itemData)
        {
            return "Item_Name_" + itemData.ItemID;
        }

        /// <summary>
        /// Description of an item, e.g. "Item_Description_Dagger".
        /// </summary>
        public static string GetItemDescription(this ItemID itemID)
        {
            return "Item_Description_" + itemID;
        }

        /// <summary>
        /// Description line of a dynamic power-up, e.g. "PowerUpDynamic_KillCount".
        /// </summary>
        public static string GetItemPowerUpDynamic(string dynamicStatID)
        {
            return "PowerUpDynamic_" + dynamicStatID;
        }

        /// <summary>
        /// Name of a status effect, e.g. "StatusEffect_Burn".
        /// </summary>
        public static string GetStatusEffect(StatusEffectID statusEffectID)
        {
            return "StatusEffect_" + statusEffectID;
        }

        /// <summary>
        /// Class name of a character, e.g. "Character_Warrior_Class" (beside
        /// "Character_{archetype}_Name").
        /// </summary>
        public static string GetCharacterClass(string characterID)
        {
            return "Character_" + characterID + "_Class";
        }

        /// <summary>
        /// Name of a character stat, e.g. "Character_armor_Stat" (its description is
        /// "Character_armor_Stat_Description").
        /// </summary>
        public static string GetCharacterStat(string statID)
        {
            return "Character_" + statID + "_Stat";
        }

        /// <summary>
        /// Line of a character perk, e.g. "Character_AOEFromShield_Perk".
        /// </summary>
        public static string GetCharacterPerk(string perkType)
        {
            return "Character_" + perkType + "_Perk";
        }

        /// <summary>
        /// Perk line of a dynamic power-up, e.g. "Character_PowerUpDynamic_KillCount_Perk".
        /// </summary>
        public static string GetCharacterPerkPowerUpDynamic(string dynamicStatID)
        {
            return "Character_PowerUpDynamic_" + dynamicStatID + "_Perk";
        }

        /// <summary>
        /// Perk line of a dynamic power-up counting items by category; the negated form ("items
        /// not of the category") adds "_Not".
        /// </summary>
        public static string GetCharacterPerkPowerUpDynamicItemCountByCategory(string dynamicStatID, bool notContain)
        {
            return "Character_PowerUpDynamic_" + dynamicStatID + "_ItemCountByCategory" + (notContain ? NotSuffix : "") + "_Perk";
        }

        /// <summary>
        /// Perk line of a stat modification effectiveness, by "More" or "Less".
        /// </summary>
        public static string GetCharacterPerkStatModicationEffectiveness(string moreOrLess)
        {
            return "Character_StatModificationEffectiveness_" + moreOrLess + "_Perk";
        }

        /// <summary>
        /// The stat named in the forbid-stat perk: the power-up stat's own name.
        /// </summary>
        public static string GetCharacterPerkForbidStat(PowerUpStatID powerUpStatID)
        {
            return GetPowerup(powerUpStatID.ToString());
        }

        /// <summary>
        /// Name of an unlockable feature, e.g. "Feature_TemporaryPosition_Name".
        /// </summary>
        public static string GetTermFeatureName(FeatureData featureData)
        {
            return "Feature_" + featureData.featureID + "_Name";
        }

        /// <summary>
        /// Label of a controller button hint, e.g. "UI_Controller_Button_Select".
        /// </summary>
        public static string GetUIControllerButtonType(TypeUIControllerButton type)
        {
            return "UI_Controller_Button_" + type;
        }

        /// <summary>
        /// Label of a context menu button from its text, e.g. "UI_ContextMenu_Sell".
        /// </summary>
        public static string GetTermButtonContextMenu(string buttonText)
        {
            return "UI_ContextMenu_" + buttonText;
        }

        /// <summary>
        /// Title of a credits section, e.g. "UI_Credits_Programming".
        /// </summary>
        public static string GetKeyTypeCredits(string typeCredits)
        {
            return "UI_Credits_" + typeCredits;
        }

        /// <summary>
        /// Steam achievement id of a condition: its name, as the achievements' sync reads them.
        /// </summary>
        public static string GetAchievementID(string conditionName)
        {
            return conditionName;
        }
    }
}
