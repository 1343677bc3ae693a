/*
 * Fills a tooltip with the localized name and description of a character stat, inserts the stat's
 * value into the description as colored rich text, and positions the tooltip vertically. The
 * description key gets a _Positive or _Negative suffix from the value's sign, unless the stat has
 * a single description. The {0} placeholder is filled one way for recovery, dodge chance and
 * armor, and another way for every other stat.
 */
using System;
using TMPro;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIDescriptionStat : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI statName;
        [SerializeField] private TextMeshProUGUI statDescription;
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private float offsetPosY;
        [SerializeField] private CharacterStatScalingConfig statScalingConfig;
        private UITooltipStyleManifest _tooltipStyleManifest;

        /// <summary>
        /// Loaded from Resources on first use, and loaded again on any later access while the
        /// result is still null.
        /// </summary>
        private UITooltipStyleManifest TooltipStyleManifest
        {
            get
            {
                if (_tooltipStyleManifest == null)
                {
                    _tooltipStyleManifest =
                        Resources.Load<UITooltipStyleManifest>($"Manifests/TooltipStyleManifest");
                }

                return _tooltipStyleManifest;
            }
        }

        private void BuildContent(StatValue statValue)
        {
            string key = I2TermsUtility.GetCharacterStat(statValue._ID);

            string typeStat = GetTypeKeyStat(statValue, out int number);
            // Example: a stat with ID "armor", a negative value and two descriptions reads
            // "Character_armor_Stat_Description_Negative".
            string keyDescription = "Character_" + statValue._ID + "_Stat_Description" + typeStat;

            string statCharacter = key.GetTermTranslationSafe();
            string description = keyDescription.GetTermTranslationSafe();

            // Descriptions without a placeholder are shown unchanged.
            if (description.Contains("{0}"))
            {
                if (statValue._ID == "recovery")
                {
                    float value = Convert.ToSingle(statValue.Value);

                    // Negative values display as 0. Other values are scaled by regenIncrease,
                    // divided by 60 and rounded to two decimals, so value 6 with regenIncrease 1
                    // shows 0.1.
                    float valueRecovery = value < 0 ? 0 : value * statScalingConfig.regenIncrease / 60f;
                    description =
                        description.Replace("{0}", SetColorValue(Mathf.Round(valueRecovery * 100f) / 100f));
                }

                else if (statValue._ID == "dodgeChance")
                {
                    var characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();

                    int iVal = Convert.ToInt32(statValue.Value);

                    // The displayed cap is MaxDodgeChance as a whole percent: 0.6 gives 60, so a
                    // value of 75 shows 60, and {1} is replaced with the cap without color.
                    int max = Mathf.RoundToInt(100 * characterStatProvider.MaxDodgeChance);

                    int cVal = Math.Clamp(iVal, 0, max);
                    
                    description =
                        description.Replace("{0}", SetColorValue(cVal));

                    if (description.Contains("{1}"))
                    {
                        description = description.Replace("{1}", $"{max}");
                    }
                }

                else if (statValue._ID == "armor")
                {
                    int armorPercentage = Math
                        .Abs(Convert.ToInt32(statValue.Value)); // Convert armor value to percentage
                    float armorNumber =
                        Math.Abs(statScalingConfig.GetArmorValueMapping(armorPercentage)); // Map the armor percentage

                    // Shows the raw percentage while it stays below the mapped fraction, and
                    // otherwise the mapped fraction as a rounded percent. Armor 30 mapped to 0.25
                    // shows 25; armor 20 mapped to 0.25 shows 20.
                    float armorValue = (armorPercentage / 100f) < armorNumber
                        ? armorPercentage
                        : Mathf.Round(armorNumber * 100);

                    description =
                        description.Replace("{0}",
                            SetColorValue(armorValue)); // Replace the placeholder with the mapped percent value
                }

                else
                {
                    // Other stats use the number from GetTypeKeyStat, which is 0 for negative
                    // single-description stats.
                    description = description.Replace("{0}", SetColorValue(number));
                }
            }

            statName.text = statCharacter;
            statDescription.text = description;
        }

        private void SetPosition(float posY)
        {
            // Only y changes; x keeps the tooltip's current horizontal position.
            rectTransform.anchoredPosition =
                new Vector2(rectTransform.anchoredPosition.x, posY - offsetPosY);
        }

        public void Show(StatValue statValue, float posY)
        {
            BuildContent(statValue);
            SetPosition(posY);
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private string GetTypeKeyStat(StatValue statValue, out int value)
        {
            string type = "";
            value = 0;

            int valuePoint = statValue.ObjectToInt(statValue.Value);

            // Single-description stats use no suffix and never show a negative number.
            if (statValue.HasOneDescription)
            {
                if (valuePoint > 0)
                {
                    value = valuePoint;
                }
                else
                {
                    value = 0;
                }

                return "";
            }

            // Zero counts as positive.
            if (valuePoint >= 0)
            {
                type = "_Positive";
            }
            else
            {
                type = "_Negative";
            }

            value = valuePoint;
            return type;
        }

        public string FormatString(object objVal)
        {
            // Floats are rounded to the nearest integer; any other value goes through
            // Convert.ToInt32.
            if (objVal is float)
            {
                float floatVal = (float)objVal;
                int roundedVal = Mathf.RoundToInt(floatVal);
                string message = SetColorValue(roundedVal);

                return message;
            }

            return SetColorValue(System.Convert.ToInt32(objVal));
        }

        private string SetColorValue(float value)
        {
            string hexCode = "";

            // The sign picks the color while the text shows the absolute value, so −5 appears as 5
            // in the negative color, and 0 uses the neutral text color.
            if (value < 0)
            {
                hexCode = "#" + TooltipStyleManifest.colorPanelTextStatValueNegative.ColorToHex();
            }
            else if (value > 0)
            {
                hexCode = "#" + TooltipStyleManifest.colorPanelTextStatValue.ColorToHex();
            }
            else
            {
                hexCode = "#" + TooltipStyleManifest.colorTextStatValue.ColorToHex();
            }

            return string.Format("<color={0}>{1}</color>", hexCode, Mathf.Abs(value));
        }
    }
}
