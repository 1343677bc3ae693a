/*
 * Fills one quest progress row from a collector condition. An unlocked condition shows a green
 * Complete label and hides the progress bar. A locked one shows a progress/target count and fills
 * the bar by their ratio. Some comparison conditions, or a caller's flag, reduce the display to a
 * plain 0/1.
 */
using NORDEVEX.Collector;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI {
    public class UIProgressQuest : MonoBehaviour {
        [SerializeField] private TextMeshProUGUI progressQuestText;
        [SerializeField] private TextMeshProUGUI progressQuestValue;
        [SerializeField] private GameObject imageProgress;
        [SerializeField] private Image fillProgressQuest;

        [SerializeField] private LayoutElement _layoutElement;

        /// <summary>
        /// Reports the row's LayoutElement minimum height, and looks the component up if the field
        /// is unassigned.
        /// </summary>
        public float OffsetHeight {
            get {
                if (_layoutElement == null) {
                    _layoutElement = GetComponent<LayoutElement>();
                }

                return _layoutElement.minHeight;
            }
        }

        public void BuildContent(Collector.ConditionData data, bool forceProgressBarShowLockUnlock = false) {
            var textProgress = TranslationUtil.GetTermTranslationSafe("UI_Quest_Progress");
            var textComplete = TranslationUtil.GetTermTranslationSafe("UI_Quest_Complete");

            progressQuestText.text = textProgress + ":";
            imageProgress.SetActive(!data.isUnlocked);
            if (data.isUnlocked) {
                progressQuestValue.text = "<color=green>" + textComplete + "</color>";
            }
            else {
                var targetValue = data.condition.parameters.targetValue;
                var progress = data.progress;
                // When forced, or for a comparison condition whose operator is neither Equal nor
                // GreaterThanOrEqual, the display becomes 0/1 with an empty bar, and the real
                // progress is not shown.
                if (forceProgressBarShowLockUnlock || (data.condition.parameters.collectValueSatisfyComparision &&
                                                     data.condition.parameters.valueComparator !=
                                                     ConditionValueCompareOperator.Equal &&
                                                    data.condition.parameters.valueComparator !=
                                                    ConditionValueCompareOperator.GreaterThanOrEqual)) {
                    progress = 0;
                    targetValue = 1;
                }
                progressQuestValue.text = $"{progress}/{targetValue}";
                // The bar fills by the ratio of progress to target, so 3 of 10 fills it to 0.3.
                fillProgressQuest.fillAmount = (float)progress / targetValue;
            }
        }
    }
}
