/*
 * Builds the description panel for one difficulty: a coloured title, a completion reward, either
 * one line per non-zero modifier or a single summary line, and lines for new elites, new enemies
 * and a final boss. UpdateData copies the data's modifier fields into a nested
 * DifficultyCustomData dictionary and uses its queries to decide which lines to add. Lines are
 * instantiated under contentTransform, through AddLine or the inherited AddPerkLine. Each call
 * first asks RGUtility to clear the existing lines, and ends by killing any canvas-group tween and
 * forcing alpha to 1 so the panel shows at once. A null data hides the panel instead.
 */
using DG.Tweening;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

namespace NORDEVEX.UI
{
    public class UIDifficultyInfoPanel : UICharacterInfoPanel
    {
        [Header("Enemies Modifier")]
        [SerializeField] private GameObject contentEnemiesModifier;

        /// <summary>
        /// When true, each non-zero modifier gets its own line with a signed percentage; when
        /// false, only one generic "enemies stronger" line is added in their place.
        /// </summary>
        [SerializeField] private bool showDetailParameter = false;

        public void UpdateData(DifficultyModifierData data)
        {
            // Built before the null check; AddDifficultyModifier returns early on null and leaves
            // the dictionary empty.
            DifficultyCustomData _customData = new DifficultyCustomData();
            _customData.AddDifficultyModifier(data);

            // Cleared before the null check, so a null call hides the panel with no lines left
            // over from the previous difficulty.
            RGUtility.ClearChildren(contentTransform, destroyIt: false);

            if (data == null)
            {
                Hide(false);
                return;
            }
            string diffNameTranslated = TranslationUtil.GetTermTranslationSafe($"UI_Difficulty_Data_{data.difficultyID}_Name");
            textTitle.text = diffNameTranslated;
            textTitle.color = data.color;
            // IsHaveModifier only counts values above zero. A difficulty whose only modifier is
            // enemyDamageModifier = -0.2, with no new enemies or elites, takes this branch: it
            // shows only the "no modifiers" line and skips the reward and final boss lines.
            if (!data.NewElitesAppearModifier && !data.NewEnemiesAppearModifier && !_customData.IsHaveModifier())
            {
                string noModifierText = TranslationUtil.GetTermTranslationSafe($"UI_Difficulty_Data_NoModifiers");
                AddLine(noModifierText);
                // Killing the tween first keeps a running fade from overwriting the alpha of 1 set
                // on the next line.
                canvasGroup.DOKill();
                canvasGroup.alpha = 1;
                gameObject.SetActive(true);
                return;
            }
            if (!data.completionReward.IsNull())
            {
                // The translated term holds a {0} placeholder, which Replace fills with the reward
                // icon wrapped in a TextMeshPro color tag using the style manifest's stat-value
                // colour.
                string valueColorHex = "#" + RGUtility.ColorToHex(styleManifest.colorPanelTextStatValue);
                string completionRewardText = TranslationUtil.GetTermTranslationSafe($"UI_Difficulty_Data_CompletionReward", "Run Completion Reward: {0}");
                completionRewardText = completionRewardText.Replace("{0}", $"<color={valueColorHex}>{data.completionReward.ToIcon()}</color>");
                AddLine(completionRewardText);
            }

            if (showDetailParameter)
            {
                var panelTransform = contentTransform;
                if (_customData.IsEnemiesStronger())
                {
                    string buttonEnemiesStrongerTerm = $"UI_Difficulty_Data_EnemiesStronger";
                    AddLine(TranslationUtil.GetTermTranslationSafe(buttonEnemiesStrongerTerm));
                    // When any enemy or boss stat is raised, a header line is added and every
                    // modifier line after it, gold and experience included, goes into a fresh
                    // contentEnemiesModifier instance. Otherwise the lines go straight into
                    // contentTransform.
                    panelTransform = Instantiate(contentEnemiesModifier, contentTransform).transform;
                }

                foreach (var modifier in _customData._modifierDict)
                {
                    (Modifier modifierEnum, float modifierValue) = (modifier.Key, modifier.Value);

                    // Zero values are skipped; negative ones are still listed.
                    if(modifierValue == 0) continue;
                    var describeTranslatedKey = "UI_Difficulty_Data_" + modifierEnum;
                    var describeTranslated = TranslationUtil.GetTermTranslationSafe(describeTranslatedKey);
                    // Example: EnemiesHealth 0.25 gives formatNumber "+", isPositive false and
                    // value "+25%". Gold 0.1 gives "+", true and "+10%". EnemiesSpeed -0.1 gives
                    // "", true and "-10%", because the negative integer's ToString supplies its
                    // own minus sign.
                    bool isPositive = DifficultyCustomData.isPositive(modifierEnum, modifierValue, out var formatNumber);
                    string suffix = DifficultyCustomData.GetSuffix(modifierEnum);
                    AddPerkLine(text: describeTranslated,
                        value: formatNumber + Mathf.RoundToInt(modifierValue * 100).ToString() + suffix,
                        isPositivePerk: isPositive,
                        formatNumber: false,
                        isUnlockCondition: false,
                        isModifier: true,
                        newTransform: panelTransform);
                }
            }
            else
            {
                // This line is added whenever the no-modifier check above was passed, whatever
                // IsEnemiesStronger would report.
                string enemyStrongerKeyTerm = $"UI_Difficulty_Data_EnemiesStronger";
                AddLine(TranslationUtil.GetTermTranslationSafe(enemyStrongerKeyTerm));
            }

            if (data.NewElitesAppearModifier)
            {
                string newElitesAppear = "UI_Difficulty_Data_NewElitesAppear";
                AddLine(TranslationUtil.GetTermTranslationSafe(newElitesAppear));
            }
            if (data.NewEnemiesAppearModifier)
            {
                string newEnemiesAppear = "UI_Difficulty_Data_NewEnemiesAppear";
                AddLine(TranslationUtil.GetTermTranslationSafe(newEnemiesAppear));
            }

            if (data.isFinalBoss)
            {
                string finalBoss = TranslationUtil.GetTermTranslationSafe($"UI_Difficulty_Data_FinalBoss", "Zhor, the Overlord Appears");
                AddLine(finalBoss);
            }
            
            canvasGroup.DOKill();
            canvasGroup.alpha = 1;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Instantiates descriptionLinePrefab under contentTransform and writes into the first
        /// TextMeshProUGUI found in it. A null text becomes an empty string, so the line is still
        /// created.
        /// </summary>
        private void AddLine(string text)
        {
            if (text is null)
            {
                text = "";
            }
            var tmp = Instantiate(descriptionLinePrefab, contentTransform).GetComponentInChildren<TMPro.TextMeshProUGUI>();
            tmp.text = text;
        }

        /// <summary>
        /// Maps each Modifier to a fractional value, where 0.25 is rendered as 25% by UpdateData.
        /// </summary>
        public class DifficultyCustomData
        {
            public Dictionary<Modifier, float> _modifierDict = new Dictionary<Modifier, float>();

            public void AddDifficultyModifier(DifficultyModifierData modifierData)
            {
                if (modifierData == null)
                {
                    return;
                }

                var id = modifierData.GetInstanceID();

                // Nine fields are copied. Calling this again overwrites each key, so only the
                // latest data's values remain.
                AddModifer(Modifier.EnemiesDamage, modifierData.enemyDamageModifier);
                AddModifer(Modifier.EnemiesHealth, modifierData.enemyHealthModifier);
                AddModifer(Modifier.EnemiesSpeed, modifierData.enemySpeedModifier);
                AddModifer(Modifier.EnemiesAmount, modifierData.enemyAmountModifier);
                AddModifer(Modifier.BossesDamage, modifierData.bossDamageModifier);
                AddModifer(Modifier.BossesHealth, modifierData.bossHealthModifier);
                AddModifer(Modifier.BossesSpeed, modifierData.bossSpeedModifier);
                AddModifer(Modifier.Gold, modifierData.goldGainModifier);
                AddModifer(Modifier.Experience, modifierData.experienceGainModifier);
            }

            private void AddModifer(Modifier modifier, float value)
            {
                // The indexer assigns rather than adds, so a key that is already present is
                // replaced instead of throwing.
                _modifierDict[modifier] = value;
            }

            /// <summary>
            /// True when any value above zero belongs to a key other than Gold or Experience,
            /// meaning an enemy or boss stat is raised.
            /// </summary>
            public bool IsEnemiesStronger()
            {
                foreach (var modifier in _modifierDict)
                {
                    var (modifierEnum, modifierValue) = (modifier.Key, modifier.Value);
                    if (modifierValue > 0 && modifierEnum != Modifier.Experience && modifierEnum != Modifier.Gold)
                    {
                        return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// Unlike IsEnemiesStronger, this counts every key including Gold and Experience, but
            /// still only values above zero.
            /// </summary>
            public bool IsHaveModifier()
            {
                foreach (var modifier in _modifierDict)
                {
                    var (modifierEnum, modifierValue) = (modifier.Key, modifier.Value);
                    if (modifierValue > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
            
            /// <summary>
            /// Reports whether the change favours the player: for enemy and boss stats a decrease
            /// does, for Gold and Experience an increase does. formatNumber is "+" for the
            /// non-negative side and "" otherwise, since negative numbers print their own sign. A
            /// zero enemy stat gives "+" and false, but callers skip zeros.
            /// </summary>
            public static bool isPositive(Modifier modifier, float value, out string formatNumber)
            {
                if (modifier != Modifier.Gold && modifier != Modifier.Experience)
                {
                    formatNumber = value < 0 ? "" : "+";
                    return value < 0;
                }
                formatNumber = value > 0 ? "+" : "";
                return value > 0;
            }

            /// <summary>
            /// Every modifier uses the same percent suffix.
            /// </summary>
            public static string GetSuffix(Modifier modifier)
            {
                return "%";
            }
        }
    }
}
