/*
 * Fills a tooltip-style panel describing one character. A locked character shows its unlock
 * condition or "???". An unlocked one shows its translated class name, coloured by difficulty
 * progress, and one text line per perk. UpdateData clears the content container, builds each
 * perk's sentence from a translated template by replacing its {0}/{1}/{2} placeholders, and passes
 * it to AddPerkLine, which instantiates the line prefab. FormatLine and FormatTier produce
 * coloured fragments that are embedded in those templates. Awake caches the difficulty list that
 * GetColor reads, and Hide optionally fades the panel out with DOTween.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX.Collector;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI;

public class UICharacterInfoPanel : MonoBehaviour
{
    [SerializeField] protected CanvasGroup canvasGroup;
    [SerializeField] protected Transform contentTransform;

    [SerializeField]
    protected TextMeshProUGUI textTitle;

    [Header("Tween Config")] [SerializeField]
    private float disappearDuration = 0.2f;

    [SerializeField] private Ease disappearEase = Ease.InOutCubic;

    [SerializeField]
    protected GameObject descriptionLinePrefab;

    [SerializeField]
    protected UITooltipStyleManifest styleManifest;


    /// <summary>
    /// Colour applied directly to unlock-condition lines, instead of the rich-text stat and content
    /// colours used for perk lines.
    /// </summary>
    [SerializeField] private Color customColorLine;
    [SerializeField] private ColorSchemeCollection colorScheme;

    [SerializeField]
    private DifficultyManifest _difficultyManifest;

    private IGameStateProvider _gameStateProvider;
    /// <summary>
    /// Stays empty when the difficulty manifest has no levels. In that case GetColor always returns
    /// the style manifest's default colour.
    /// </summary>
    List<DifficultyModifierData> difficulties = new List<DifficultyModifierData>();

    /// <summary>
    /// Resolves lazily from the shared container, so GetColor still works if it is called before
    /// Awake has run.
    /// </summary>
    public IGameStateProvider GameStateProvider
    {
        get
        {
            if (_gameStateProvider == null)
            {
                _gameStateProvider =
                    CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            }

            return _gameStateProvider;
        }
    }

    /// <summary>
    /// Loads the difficulty manifest from Resources when the inspector field is empty. Only the
    /// first level's difficulty list is kept.
    /// </summary>
    protected virtual void Awake()
    {
        _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
        if (_difficultyManifest == null)
        {
            _difficultyManifest = Resources.Load<DifficultyManifest>("Manifests/DifficultyManifest");
        }

        if (_difficultyManifest.levels.Count > 0)
        {
            difficulties = _difficultyManifest.levels[0].difficulties;
        }
    }


    /// <summary>
    /// Rebuilds the panel for one character and then makes it fully visible. isUnlocked chooses
    /// between the unlock-condition view and the perk list.
    /// </summary>
    public void UpdateData(CharacterData characterData, bool isUnlocked)
    {
        if (!isUnlocked)
        {
            // Title becomes "???" when no unlock condition is registered for this character.
            var result =
                CollectorManager.Instance.ManagedunlockDict.TryGetValue(characterData, out var conditionData);
            var text = TranslationUtil.GetTermTranslationSafe("UI_Character_Info_Unlock_Condition");
            textTitle.text = result ? text : "???";
            RGUtility.ClearChildren(contentTransform);
            // The condition line appears only when the condition's prerequisites are met.
            // Otherwise the title is overwritten with "???" and the content stays empty, even if a
            // condition exists.
            if (result && CollectorManager.Instance.CheckPrerequisiteUnlockCondition(conditionData))
            {
                UIInforQuest.Resolve(conditionData.condition, out var nameQuest, out var description);
                AddPerkLine(description, "", false, false, true);
            }
            else
            {
                textTitle.text = "???";
            }
        }
        else
        {
            var characterName = TranslationUtil.GetTermTranslationSafe(
                    I2TermsUtility.GetCharacterClass(characterData.characterID.ToString()));

            textTitle.text = characterName;
            // Title colour reflects the highest difficulty this character has cleared; see
            // GetColor.
            textTitle.color = GetColor(characterData.characterID);
            RGUtility.ClearChildren(contentTransform);
            foreach (var perk in characterData.perks)
            {
                // Computed for every perk, because several branches below embed the translated
                // stat name.
                var powerUpName = TranslationUtil.GetTermTranslationSafe(
                    I2TermsUtility.GetPowerup(perk.powerupStatID.ToString()));

                // Static power-ups render a signed value plus suffix. For example, a value of 5
                // with suffix "%" becomes "+5%". Reverse-colour stats show positive values in the
                // negative colour.
                if (perk.perkType == CharacterPerk.PerkType.PowerUp ||
                    perk.perkType == CharacterPerk.PerkType.PowerUpAttachToSkill)
                {
                    var suffix = Powerup.GetPowerUpStaticSuffix(perk.powerupStatID);
                    AddPerkLine(powerUpName, perk.value + suffix, perk.value > 0, true
                        , false, false, null, Powerup.IsUseReverseColor(perk.powerupStatID));
                }
                else if (perk.perkType == CharacterPerk.PerkType.PowerUpDynamic ||
                         perk.perkType == CharacterPerk.PerkType.PowerUpDynamicAttachToSkill)
                {
                    // A "%" is appended only for the PercentClean display mode.
                    var suffix = Powerup.GetDisplayMode(perk.powerupStatID) == StatDisplayMode.PercentClean ? "%" : "";
                    // Coloured, signed value fragment. For example, 2 with "%" gives "+2%" wrapped
                    // in the positive colour tag.
                    var line = FormatLine($"{perk.value}{suffix}", perk.value > 0, true);
                    // At this point format holds a term key, not text. Each branch below
                    // translates it, except Converter, which replaces it with its own template.
                    var format = perk.dynamicStatID == DynamicStatID.ItemRarityRestriction
                        ? I2TermsUtility.GetCharacterPerkPowerUpDynamicItemCountByCategory(
                            perk.dynamicStatID.ToString(), perk.notContainWeaponCategory)
                        : I2TermsUtility.GetCharacterPerkPowerUpDynamic(perk.dynamicStatID.ToString());

                    string finaLine;
                    // {0} receives the signed value with the stat name. {1} receives the secondary
                    // value rounded to a whole number with the secondary stat's name.
                    // MoreMoneyFromEverything uses a different template.
                    if (perk.dynamicStatID == DynamicStatID.Converter)
                    {
                        format = TranslationUtil.GetTermTranslationSafe("PowerUp_Converter");
                        var secondary =
                            TranslationUtil.GetTermTranslationSafe(
                                I2TermsUtility.GetPowerup(perk.secondaryStatID.ToString()));
                        if (perk.powerupStatID == PowerUpStatID.MoreMoneyFromEverything)
                        {
                            format = TranslationUtil.GetTermTranslationSafe("PowerUp_Converter_Bigger");
                        }
                        finaLine = format
                            .Replace("{0}", $"{line} {powerUpName}")
                            .Replace("{1}", $"{perk.secondaryValue:F0} {secondary}");
                    }
                    else if (perk.dynamicStatID == DynamicStatID.GainStatPerRewardWaveCompleted)
                    {
                        // The value is a per-wave rate. The line always shows "+1" of the stat,
                        // and {1} is the number of waves per point. For example, a value of 0.25
                        // gives Math.Round(4), printed as "4".
                        format = TranslationUtil.GetTermTranslationSafe(format);
                        finaLine = format
                            .Replace("{0}", FormatLine("1", true, true) + $" {powerUpName}")
                            .Replace("{1}", $"{Math.Round(1f / perk.value):F0}");
                    }
                    else if (perk.dynamicStatID == DynamicStatID.ItemRarityRestriction)
                    {
                        format = TranslationUtil.GetTermTranslationSafe(format);
                        // Uses weaponCategory's implicit bool conversion. When that is false, an
                        // empty term key is passed instead of a category tag.
                        var categories =
                            TranslationUtil.GetTermTranslationSafe(perk.weaponCategory
                                ? I2TermsUtility.GetItemTag(perk.weaponCategory._id,
                                    perk.notContainWeaponCategory)
                                : "");
                        finaLine = format
                            .Replace("{0}", $"{line} {powerUpName}")
                            .Replace("{1}", categories);
                    }
                    else if (perk.dynamicStatID == DynamicStatID.FractionPowerUp)
                    {
                        format = TranslationUtil.GetTermTranslationSafe(format);
                        // Shows the reciprocal as a whole number, for example 0.2 → 5. A
                        // non-positive value shows 0 and skips the division.
                        var value = perk.value > 0 ? Mathf.RoundToInt(1f / perk.value) : 0;
                        finaLine = format
                            .Replace("{0}", value.ToString());
                    }
                    else if (perk.dynamicStatID == DynamicStatID.TradeStat1ForStat2)
                    {
                        format = TranslationUtil.GetTermTranslationSafe(format);
                        // A magnitude below 1 is shown as one unit per N. For example, -0.25 gives
                        // "-1" with divisor "4", and 0.5 gives "+1" with divisor "2". A magnitude
                        // of 1 or more shows the value itself with divisor "1". Only positive
                        // values get a leading "+".
                        var isCloseTo1 = Mathf.Abs(perk.value) < 1f;
                        var isNegetive = perk.value < 0f;
                        var valueToDisplay = isCloseTo1 ? isNegetive ? "-1" : "1" : $"{perk.value}";
                        var valueDividedBy = isCloseTo1 ? Mathf.RoundToInt(1f / Mathf.Abs(perk.value)).ToString() : "1";
                        finaLine = format
                            .Replace("{0}", (perk.value > 0 ? "+" : "") + valueToDisplay + " " + powerUpName)
                            .Replace("{1}", valueDividedBy);
                    }
                    else
                    {
                        // Default dynamic template: {1} is the perk's rarity rendered by
                        // FormatTier.
                        format = TranslationUtil.GetTermTranslationSafe(format);
                        finaLine = format.Replace("{0}", $"{line} {powerUpName}")
                            .Replace("{1}", FormatTier(perk.rarityValue));
                    }


                    // The whole sentence goes in as text with an empty value. AddPerkLine
                    // therefore renders it in the content colour, after an empty stat-coloured
                    // value.
                    AddPerkLine(finaLine, "",
                        false, false, false,
                        false, null);
                }
                else if (perk.perkType == CharacterPerk.PerkType.WeaponPowerUp)
                {
                    // {0} combines the signed value, using the weapon stat's suffix, with the stat
                    // name. {1} names the weapon category.
                    var value = FormatLine($"{perk.value}{Powerup.GetSuffix(perk.weaponStatID)}", perk.value > 0,
                        true);
                    var format = TranslationUtil.GetTermTranslationSafe("Character_PowerUpWeapon_WeaponStat_ItemTag_Perk");
                    var stat = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(perk.weaponStatID));
                    var category =
                        TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemTag(perk.weaponCategory._id));
                    format = format.Replace("{0}", value + " " + stat);
                    format = format.Replace("{1}", category);
                    AddPerkLine(format, "", false, false, false, false, null);
                }
                else if (perk.perkType == CharacterPerk.PerkType.BanWeapon)
                {
                    // Either forbids a single category or, with exceptCategories, lists the only
                    // allowed categories separated by commas. For example, three categories render
                    // as "A, B, C".
                    if (!perk.exceptCategories)
                    {
                        var format = TranslationUtil.GetTermTranslationSafe("Character_ForbidWeapon_WeaponCategory_Perk");
                        var category =
                            TranslationUtil.GetTermTranslationSafe(
                                I2TermsUtility.GetItemTag(perk.forbidWeaponCategory._id.ToString()));
                        format = format.Replace("{0}", category);
                        AddPerkLine(format, "", false, false, false, false, null);
                    }
                    else
                    {
                        var format = TranslationUtil.GetTermTranslationSafe(
                            "Character_ForbidWeapon_CanOnlyUseWeapon_Perk");
                        var finalString = "";
                        for (var i = 0; i < perk.categories.Count(); i++)
                        {
                            var category =
                                TranslationUtil.GetTermTranslationSafe(
                                    I2TermsUtility.GetItemTag((perk.categories[i]._id.ToString())));
                            finalString += category + (i != perk.categories.Count() - 1 ? ", " : "");
                        }

                        format = format.Replace("{0}", finalString);
                        AddPerkLine(format, "", false, false, false, false, null);
                    }
                }
                else if (perk.perkType == CharacterPerk.PerkType.MultiModifeicationEffectiveness)
                {
                    // The sign chooses the "More" or "Less" template. {1} shows the magnitude
                    // as-is when it is above 1, otherwise as a percentage: 0.5 → "50", -0.25 →
                    // "25", 3 → "3".
                    var value =
                        TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetCharacterPerkStatModicationEffectiveness(
                            perk.value > 0 ? "More" : "Less"));
                    value = value.Replace("{0}", $"{powerUpName}");
                    value = value.Replace("{1}",
                        $"{(Mathf.Abs(perk.value) > 1f ? Mathf.Abs(perk.value) : Mathf.Abs(perk.value) * 100f):F0}");
                    AddPerkLine(value, "", false, false, false, false, null);
                }
                else if (perk.perkType == CharacterPerk.PerkType.AddInspectModifier)
                {
                    // Fixed translated sentence whose term key is derived from the perk type name;
                    // PowerUpOnLoadout below works the same way.
                    var value =
                        TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetCharacterPerk(perk.perkType.ToString()));
                    AddPerkLine(value, "", false, false, false, false, null);
                }
                else if (perk.perkType == CharacterPerk.PerkType.DynamicResolver)
                {
                    // The perk's resolver supplies the complete description.
                    string description = perk.resolver.GetDescription(perk.powerupStatID);
                    AddPerkLine(description, "", false, false, false, false, null);
                }
                else if (perk.perkType == CharacterPerk.PerkType.PowerUpOnLoadout)
                {
                    var value =
                        TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetCharacterPerk(perk.perkType.ToString()));
                    AddPerkLine(value, "", false, false, false, false, null);
                }
                else if (perk.perkType == CharacterPerk.PerkType.AddMoreMaxPowerUp)
                {
                    var value = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetCharacterPerk(perk.perkType.ToString()));
                    // {0} is always "+1", and {1} is the value as a whole number.
                    value = value.Replace("{0}", $"+1").Replace("{1}", perk.value.ToString("F0"));
                    AddPerkLine(value, "", false, false, false, false, null);
                }
                else if (perk.perkType == CharacterPerk.PerkType.CompleteWaveInstantlyChance)
                {
                    var value = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetCharacterPerk(perk.perkType.ToString()));
                    // The chance is stored as a fraction and shown as a signed percentage, for
                    // example 0.05 → "+5%".
                    AddPerkLine(value, $"{(perk.value * 100f).ToString("F0")}%", perk.value > 0, true, false, false, null);
                }
                else if (perk.perkType == CharacterPerk.PerkType.ConvertStatToStat)
                {
                    // Only a DynamicConvertStatToStat resolver produces a line; any other resolver
                    // adds nothing. The stat argument is just the enum default.
                    if (perk.resolver is DynamicConvertStatToStat)
                    {
                        string description = perk.resolver.GetDescription(default(PowerUpStatID));
                        AddPerkLine(description, "", false, false, false, false, null);
                    }
                }
                else if (perk.perkType == CharacterPerk.PerkType.FractionGoldToHp)
                {
                    var value =
                        TranslationUtil.GetTermTranslationSafe("Character_FractionGoldToHp_Perk");
                    AddPerkLine(value, "", false, false, false, false, null);
                }
                else if (perk.perkType == CharacterPerk.PerkType.PayHpToBuyItem)
                {
                    var value =TranslationUtil.GetTermTranslationSafe("Character_PayHpToBuyItem_Perk");
                    AddPerkLine(value, "", false, false, false, false, null);
                }
                else if (perk.perkType == CharacterPerk.PerkType.ExtraStartingItem)
                {
                    // The item manifest is loaded for each such perk. The displayed name stays the
                    // raw item ID string when the manifest has no matching item.
                    var item = Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest")
                        .GetItem(perk.itemID);
                    var itemName = perk.itemID.ToString();
                    if (item != null)
                    {
                        itemName = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetTermItemName(item),
                            perk.itemID.ToString());
                    }
                    var value = TranslationUtil.GetTermTranslationSafe("Character_ExtraStartingItem_Perk");
                    value = value.Replace("{0}", $"{itemName}");
                    AddPerkLine(value, "", true, false, false, false, null);
                }
                else if (perk.perkType == CharacterPerk.PerkType.ForbidStat)
                {
                    var value = TranslationUtil.GetTermTranslationSafe("Character_ForbidStat_Perk");
                    value = value.Replace("{0}", $"{TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetCharacterPerkForbidStat(perk.powerupStatID))}");
                    AddPerkLine(value, "", true, false, false, false, null);
                }
                else if (perk.perkType == CharacterPerk.PerkType.AOEFromShield)
                {
                    // Damage is shown at Legendary tier. When the item is missing or is not a
                    // weapon, {0} is replaced with an empty string.
                    var item = Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest")
                        .GetItem(perk.itemID);
                    var number = "";
                    if (item != null && item is InventoryWeaponData weaponData)
                    {
                        var tieredDamage = InventoryItemData.GetTieredDamage(weaponData.damage, ItemRarity.Legendary, 0);
                        number = tieredDamage.ToIcon();
                    }
                    var value = TranslationUtil.GetTermTranslationSafe("Character_AOEFromShield_Perk");
                    value = value.Replace("{0}", $"{number}");
                    AddPerkLine(value, "", true, false, false, false, null);
                }
                else if (perk.perkType == CharacterPerk.PerkType.AllWeaponUseAttackSpeedOfTheSlowestWeapon)
                {
                    var value = TranslationUtil.GetTermTranslationSafe("Character_AllWeaponUseAttackSpeedOfTheSlowestWeapon_Perk");
                    AddPerkLine(value, "", false, false, false, false, null);
                }
                else if (perk.perkType == CharacterPerk.PerkType.WeaponCategoryGainBonusPowerUpPerKill)
                {
                    var format = TranslationUtil.GetTermTranslationSafe("Character_WeaponCategoryGainBonusPowerUpPerKill_Perk");
                    var stat = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(perk.weaponStatID,true));
                    // Kills per bonus point, the reciprocal of the value; for example, 0.5 → "2".
                    // Categories are comma-joined as in the BanWeapon branch.
                    var value = 1 / perk.value;
                    var finalString = "";
                    for (var i = 0; i < perk.categories.Count(); i++)
                    {
                        var category =TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemTag((perk.categories[i]._id.ToString())));
                        finalString += category + (i != perk.categories.Count() - 1 ? ", " : "");
                    }
                    format = format.Replace("{0}", finalString);
                    format = format.Replace("{1}", stat);
                    format = format.Replace("{2}", $"{value}");
                    AddPerkLine(format, "", false, false, false, false, null);
                }
                else if (perk.perkType == CharacterPerk.PerkType.OverhealBehavior)
                {
                    var format = TranslationUtil.GetTermTranslationSafe("Character_OverhealBehavior_Perk");

                    // Fraction shown as a whole percentage, for example 0.3 → "30".
                    format = format.Replace("{0}", $"{perk.value * 100f:F0}");

                    AddPerkLine(format, "", false, false, false, false, null);
                }
            }
        }

        // Killing the tween without completing it stops a running Hide fade, so its OnComplete
        // never deactivates the panel that was just rebuilt. Alpha is then restored to 1.
        canvasGroup.DOKill();
        canvasGroup.alpha = 1;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Instantiates one line under newTransform, or under contentTransform when newTransform is
    /// null. The stat colour is the positive colour only for positive perks that are not
    /// reverse-coloured. With formatNumber, the value gets a "+" or "-" matching isPositivePerk
    /// unless it already starts with one; for example, "5" on a positive perk becomes "+5".
    /// </summary>
    protected void AddPerkLine(string text, string value, bool isPositivePerk, bool formatNumber, bool isUnlockCondition = false, bool isModifier = false,
        Transform newTransform = null, bool isUseReverseColor = false)
    {
        var line = Instantiate(descriptionLinePrefab, newTransform != null ? newTransform : contentTransform);
        var textitem = line.GetComponentInChildren<TextMeshProUGUI>();
        var stringColorStat = "#" + RGUtility.ColorToHex((isPositivePerk && !isUseReverseColor) ? styleManifest.colorPanelTextStatValue : styleManifest.colorPanelTextStatValueNegative);
        var stringColorContent = "#" + RGUtility.ColorToHex(styleManifest.colorPanelTextStatColor);
        if (formatNumber)
        {
            if (isPositivePerk && !value.StartsWith("+"))
            {
                value = "+" + value;
            }

            if (!isPositivePerk && !value.StartsWith("-"))
            {
                value = "-" + value;
            }
        }

        // Three layouts: unlock-condition lines show plain text in customColorLine and ignore
        // value; modifier lines put "text:" before the value; all other lines put the value before
        // the text.
        if (isUnlockCondition)
        {
            textitem.color = customColorLine;
            textitem.text = text;
        }
        else if (isModifier)
        {
            textitem.text = $"<color={stringColorContent}>{text}:</color> <color={stringColorStat}>{value} ";
        }
        else
        {
            textitem.text = $"<color={stringColorStat}>{value} <color={stringColorContent}>{text}";
        }
    }

    /// <summary>
    /// Applies the same sign rule as AddPerkLine but has no reverse-colour option. It returns a
    /// closed colour tag so the fragment can be embedded inside a translated template.
    /// </summary>
    private string FormatLine(string value, bool isPositivePerk, bool formatNumber)
    {
        var stringColorStat =
            "#" + RGUtility.ColorToHex(isPositivePerk ? styleManifest.colorPanelTextStatValue : styleManifest.colorPanelTextStatValueNegative);
        if (formatNumber)
        {
            if (isPositivePerk && !value.StartsWith("+"))
            {
                value = "+" + value;
            }

            if (!isPositivePerk && !value.StartsWith("-"))
            {
                value = "-" + value;
            }
        }

        return $"<color={stringColorStat}>{value}</color>";
    }

    /// <summary>
    /// Colours the tier text with the scheme entry whose tier matches the rarity. With no matching
    /// entry, plain text is returned.
    /// </summary>
    private string FormatTier(ItemRarity rarity)
    {
        var tierText = TranslationUtil.GetTierText(rarity);
        var color = colorScheme.textSchemes.colors.Find(x => x.tier == rarity);
        if (color != null)
        {
            var stringColorStat = "#" + RGUtility.ColorToHex(color.colorPrimary);
            tierText = $"<color={stringColorStat}>{tierText}</color>";
        }

        return tierText;
    }

    /// <summary>
    /// The animated path fades to zero, then deactivates the panel and resets alpha to 1 so the
    /// next display starts opaque.
    /// </summary>
    public void Hide(bool animated)
    {
        if (!animated)
        {
            gameObject.SetActive(false);
            return;
        }

        canvasGroup.DOFade(0, disappearDuration).SetEase(disappearEase).OnComplete(() =>
        {
            gameObject.SetActive(false);
            canvasGroup.alpha = 1;
        });
    }

    /// <summary>
    /// Maps the character's recorded maxDifficulty to the last difficulty passed. Normal stays
    /// Normal, and any other value becomes the enum value one below it. The result is clamped to
    /// the game config's maxDifficulty, and the matching modifier's colour is used. With no record,
    /// no difficulty list or no match, the style manifest colour is returned.
    /// </summary>
    public Color GetColor(CharacterID characterID)
    {
        Color defaultColor = styleManifest.colorTextStatValue;
        DifficultyID maxDiff = GameStateProvider.GameConfig.maxDifficulty;
        if (DataManager.Instance.TryGetDifficultyCharacterData(characterID, out var characterData))
        {
            if (difficulties.Count > 0)
            {
                DifficultyID diffPassed = characterData.maxDifficulty == DifficultyID.Normal ? DifficultyID.Normal : characterData.maxDifficulty-1;
                DifficultyModifierData difficulty = null;
                if (diffPassed> maxDiff)
                {
                    difficulty = difficulties.Find(x => x.difficultyID == maxDiff);
                }
                else
                {
                    difficulty = difficulties.Find(x => x.difficultyID == diffPassed);
                }
            
            
                if (difficulty)
                {
                    defaultColor = difficulty.color;
                }
            }
        }

        return defaultColor;

    }
}
