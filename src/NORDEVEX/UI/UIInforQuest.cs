/*
 * Fills and sizes a quest information panel from a ConditionData: a title, a description, a reward
 * line and a stack of progress entries instantiated from a prefab. Show stores the data and the
 * lock flag and calls ShowAnimated, which rebuilds the content and then fades or snaps the canvas
 * group in; HideInfor kills tweens and clears the stored data. BuildContent takes the full path
 * for unlocked data and the prerequisite path for locked data. It records how far it grew the
 * panel in offsetHeight so the next build can undo that growth first. Resolve and GetNameAndDes
 * turn conditions into localized names and descriptions and fill their numbered placeholders.
 */
using System;
using System.Linq;
using System.Text;
using NORDEVEX.Collector;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class UIInforQuest : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField, Header("Tween")] private float tweenHideDuration = 0.2f;
        [SerializeField] private Ease tweenHideEase = Ease.OutQuad;

        [Header("Infor Quest")]
        [SerializeField] private TextMeshProUGUI nameQuest;
        [SerializeField] private TextMeshProUGUI descriptionQuest;
        [SerializeField] private TextMeshProUGUI rewardQuest;
        [SerializeField] private UIProgressQuest uiProgressQuestPrefabs;
        [SerializeField] private Transform uiProgressQuestContain;
        [SerializeField] private RectTransform rectTransformRewardQuest;
        [SerializeField] private UITooltipStyleManifest styleManifest;
        
        [SerializeField] private float prerequisiteLineHeight = 1.25f;
        
        /// <summary>
        /// These are the sprite names used in TextMeshPro sprite tags for the two reward materials.
        /// </summary>
        private const string iconMeta0 = "IconsRes_0";
        private const string iconMeta1 = "IconsRes_1";

        private bool _useAnimation;
        private ConditionData _data;
        private bool _isLock;

        /// <summary>
        /// This is the height added to the panel by the last build. Each build subtracts it before
        /// computing a new one, so repeated builds do not accumulate height.
        /// </summary>
        private float offsetHeight;
        private RectTransform _rectTransform;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            // The panel starts hidden with no data, so it stays transparent and non-interactable
            // until Show is called.
            HideInfor();
        }

        public void ShowAnimated()
        {
            BuildContent(_data,_isLock);
            // Content is rebuilt before this check. A repeated call while the group is
            // interactable but alpha is still zero therefore refreshes the text and layout without
            // starting another fade.
            if (canvasGroup.interactable && canvasGroup.alpha == 0)
            {
                return;
            }

            canvasGroup.interactable = true;
            if (_useAnimation)
            {
                canvasGroup.DOFade(1, tweenHideDuration).SetEase(tweenHideEase);
            }
            else
            {
                canvasGroup.alpha = 1;
            }
        }

        private void BuildContent(ConditionData data, bool isLock)
        {
            // Only non-null, unlocked data takes the full quest path. Locked data takes the
            // prerequisite path, and OnLockContext hides the reward line for it.
            var hasData = (data != null && !isLock) ? 1 : 0;
            OnLockContext(hasData == 1);
            if (hasData == 1)
            {
                Resolve(data.condition, out var displayName, out var description);
                BuildReward(data);
                nameQuest.text = displayName;
                descriptionQuest.text = description;
                // destroy all children
                uiProgressQuestContain.ClearChildren();
                // This shrinks the panel back by whatever the previous build added, before
                // offsetHeight is reset and recomputed.
                UpdateUIInforQuest(-offsetHeight);
                offsetHeight = 0;
                var spacing = 20f;
                // Spacing defaults to 20 and is replaced by the container's VerticalLayoutGroup
                // spacing when one exists, so the height math matches the layout.
                var verticalLayoutGroup = uiProgressQuestContain.GetComponent<VerticalLayoutGroup>();
                if (verticalLayoutGroup != null)
                {
                    spacing = verticalLayoutGroup.spacing;
                }
                var allow = true;
                var needOnlyOneShot = false;
                // A combined quest that is still locked lists its children individually instead of
                // showing one entry from the parent, except in the one-remaining-child case below.
                if (data.condition is CombinedCondition && !data.isUnlocked)
                {
                    allow = false;
                    //need display only 1 dayHasFun if dayHasFun is the only one that is not completed
                    if (data.childrenConditionData != null)
                    {
                        var childrenCount = data.childrenConditionData.Length;
                        if (childrenCount > 0)
                        {
                            foreach (var childCond in data.childrenConditionData)
                            {
                                if (childCond.condition.eventType == CollectorEventType.WinDay)
                                {
                                    // WinDay children are never listed, so they are subtracted
                                    // from the count; four children with one WinDay among them
                                    // leave three to display.
                                    childrenCount--;
                                }
                            }
                            if (childrenCount == 1)
                            {
                                // When exactly one non-WinDay child remains, one entry is built
                                // from the parent data with needOnlyOneShot set, instead of
                                // spawning an entry per child.
                                allow = true;
                                needOnlyOneShot = true;
                            }
                            else
                            {
                                //Spawn children
                                foreach (var childCond in data.childrenConditionData)
                                {
                                    if (childCond.condition.eventType == CollectorEventType.WinDay)
                                    {
                                        continue;
                                    }
                                    var tempCondition = Instantiate(uiProgressQuestPrefabs, uiProgressQuestContain);
                                    tempCondition.BuildContent(childCond, false);
                                    if (offsetHeight == 0)
                                    {
                                        // The height of the first spawned child that reports a
                                        // nonzero value is used for every child.
                                        offsetHeight = tempCondition.OffsetHeight;
                                    }
                                }
                                // The first entry fits in the panel's base height, so only the
                                // extra entries add height. Three children of height 40 with
                                // spacing 20 give 2 * 40 + 2 * 20 = 120.
                                offsetHeight = (childrenCount-1) * offsetHeight + spacing * (childrenCount-1);
                            }
                        }
                    }
                }
                if (allow)
                {
                    var uiProgressQuest = Instantiate(uiProgressQuestPrefabs, uiProgressQuestContain);
                    // This is reached for a non-combined quest, an unlocked combined quest or the
                    // one-remaining-child case, and each of these produces a single entry.
                    uiProgressQuest.BuildContent(data, needOnlyOneShot);
                }
                // This grows the panel by the new offset and pushes the reward block down by the
                // same amount. The offset is zero when only one entry is shown.
                UpdateUIInforQuest(offsetHeight);
            }
            else
            {
                var name = TranslationUtil.GetTermTranslationSafe("COND_Requirement_Tile");
                
                // Each prerequisite condition is passed through Resolve only to get its display
                // name.
                var prerequisiteNames = data.prerequisiteConditions
                    .Select(cond => { Resolve(cond.condition, out var n, out _); return n; })
                    .ToArray();
                
                
                nameQuest.text = name;
                
                // A description term named after the condition, upper-cased and followed by
                // _PREREQUISITE_DESCRIPTION, takes priority over the generated prerequisite text.
                var desKey = $"{data.condition.name.ToUpper()}_PREREQUISITE_DESCRIPTION";
                
                if (TranslationUtil.HasI2Key(desKey))
                {
                    descriptionQuest.text = TranslationUtil.GetTermTranslationSafe(desKey);
                }
                else
                {
                    if (prerequisiteNames.Length == 1)
                {
                    var fmt = TranslationUtil.GetTermTranslationSafe("COND_Requirement_Complete_Quest");
                    // The format term receives one argument: the single prerequisite name, wrapped
                    // in the style manifest's default description colour.
                    descriptionQuest.text = string.Format(fmt, $"<color=#{styleManifest.colorTextDescriptionDefault.ColorToHex()}>{prerequisiteNames[0]}</color>");
                }
                else
                {
                    // Line height is written as a percentage of the multiplier, so the default
                    // 1.25 emits line-height=125%. Each name then goes on its own bulleted,
                    // indented line.
                    var header = $"<line-height={prerequisiteLineHeight*100}%>" +  TranslationUtil.GetTermTranslationSafe("COND_Requirement_Complete_Quest_Multiple") + "<br>";
                    foreach (var pn in prerequisiteNames)
                    {
                        header += $"<line-height={prerequisiteLineHeight*100}%><margin-left=0.5em>•<indent=1em><color=#{styleManifest.colorTextDescriptionDefault.ColorToHex()}>{pn}</color></indent></margin><br>";
                    }

                    descriptionQuest.text = header;
                }
                }

                // destroy all children
                uiProgressQuestContain.ClearChildren();
                // Locked panels show no progress entries, so any growth from an earlier unlocked
                // build is removed and offsetHeight returns to zero.
                UpdateUIInforQuest(-offsetHeight);
                offsetHeight = 0;
            }
        }
        
        

        /// <summary>
        /// A positive offsetHeight makes the panel taller and moves the reward block down by the
        /// same amount. A negative value reverses an earlier call.
        /// </summary>
        private void UpdateUIInforQuest(float offsetHeight)
        {
            if (_rectTransform == null)
            {
                _rectTransform = GetComponent<RectTransform>();
            }

            // Without the reward RectTransform, an error is logged and neither the panel size nor
            // the reward position changes.
            if (rectTransformRewardQuest == null)
            {
                Debug.LogError("rectTransformRewardQuest is null");
                return;
            }
            _rectTransform.sizeDelta = new Vector2(_rectTransform.sizeDelta.x, _rectTransform.sizeDelta.y + offsetHeight);
            rectTransformRewardQuest.anchoredPosition = new Vector2(rectTransformRewardQuest.anchoredPosition.x, rectTransformRewardQuest.anchoredPosition.y - offsetHeight);
        }

        private void BuildReward(ConditionData data)
        {
            var sb = new StringBuilder();

            if (data.unlockItem != null)
            {
                // The unlock item's data type decides which lookup produces its localized name.
                // Any other type adds nothing to the reward text.
                var unlockType = CollectorManager.Instance.GetTypeOfDataUnlock(data.unlockItem);

                if (unlockType == typeof(CharacterData))
                {
                    var d = CollectorManager.Instance.GetDataUnlockItem<CharacterData>(data.unlockItem);
                    var characterName =
                        TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetCharacterClass(d.characterID.ToString()));
                    sb.Append(characterName);
                }
                else if (unlockType == typeof(InventoryItemData) || unlockType == typeof(InventoryWeaponData))
                {
                    var d = CollectorManager.Instance.GetDataUnlockItem<InventoryItemData>(data.unlockItem);
                    var itemName = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetTermItemName(d));
                    sb.Append(itemName);
                }
                else if (unlockType == typeof(FeatureData))
                {
                    var d = CollectorManager.Instance.GetDataUnlockItem<FeatureData>(data.unlockItem);
                    var featureName = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetTermFeatureName(d), d.featureName);
                    sb.Append(featureName);
                }
            }

            if (data.rewardMaterial1 > 0)
            {
                var entry1 = string.Format("{0} <sprite name={1}>", data.rewardMaterial1, iconMeta0);
                // Entries are joined with ", ", so an unlock name followed by rewardMaterial1 = 50
                // gives "Name, 50 <sprite name=IconsRes_0>".
                sb.Append(sb.Length > 0 ? ", " + entry1 : entry1);
            }

            if (data.rewardMaterial2 > 0)
            {
                var entry2 = string.Format("{0} <sprite name={1}>", data.rewardMaterial2, iconMeta1);
                sb.Append(sb.Length > 0 ? ", " + entry2 : entry2);
            }

            // When there is neither an unlock nor a positive material reward, the reward line's
            // parent object is hidden.
            if (sb.Length == 0)
            {
                rewardQuest.transform.parent.gameObject.SetActive(false);
                return;
            }
            rewardQuest.transform.parent.gameObject.SetActive(true);
            rewardQuest.text = string.Format("{0}", sb);
        }
        
        private void OnLockContext(bool hasData)
        {
            // This method only hides the reward line. BuildReward sets it active again when there
            // is reward text.
            if (!hasData)
            {
                rewardQuest.transform.parent.gameObject.SetActive(false);
            }
        }

        public void HideInfor()
        {
            // Killing any running fade first stops it from raising alpha again after this snap to
            // hidden.
            canvasGroup.DOKill();
            canvasGroup.alpha = 0;
            canvasGroup.interactable = false;
            _useAnimation = false;
            _data = null;
        }

        public void Show(bool useAnimation, ConditionData data, bool isLock)
        {
            _useAnimation = useAnimation;
            _data = data;
            _isLock = isLock;
            ShowAnimated();
        }
        
        /// <summary>
        /// This method is public and static, so other code can resolve condition text. The name and
        /// description stay empty strings unless a branch fills them.
        /// </summary>
        public static void Resolve(Condition condition, out string name, out string des)
        {
            name = "";
            des = "";
            var achievementKey = condition.name + "_ACHIEVEMENT_NAME";
            var desKey = condition.name + "_DESCRIPTION";
            if (condition is CombinedCondition combinedCondition)
            {

                // A field that starts with "COND_" is itself a term key. Otherwise the key is the
                // condition's asset name, upper-cased, plus a suffix, and the raw field is passed
                // as the second argument.
                name = combinedCondition.achievementName.StartsWith("COND_")
                    ? TranslationUtil.GetTermTranslationSafe(combinedCondition.achievementName)
                    : TranslationUtil.GetTermTranslationSafe(achievementKey.ToUpper(), combinedCondition.achievementName);
                if (combinedCondition.childrenConditions == null)
                {
                    // A combined condition without children gets a fixed placeholder description
                    // and keeps the name resolved above.
                    des = "Child not found";
                    return;
                }

                var temp = combinedCondition.childrenConditions;
                var count = temp.Length;

                if (count <= 0)
                {
                    des = "Child not found";
                    return;
                }

                des = combinedCondition.description.StartsWith("COND_")
                    ? TranslationUtil.GetTermTranslationSafe(combinedCondition.description)
                    : TranslationUtil.GetTermTranslationSafe(desKey.ToUpper(), combinedCondition.description);

                for (int i = 0; i < count; i++)
                {
                    GetNameAndDes(combinedCondition.childrenConditions[i], out _, out var childDes);
                    // Child descriptions fill numbered placeholders by index, so "{0} and {1}"
                    // receives the first and second children's descriptions. Placeholders with no
                    // matching child stay as written.
                    des = des.Replace("{" + i + "}", childDes);
                }
                
                return;
            }
            GetNameAndDes(condition, out name, out des);
        }
        
        private static void GetNameAndDes(Condition condition, out string name, out string des)
        {
            name = "";
            des = "";
            
            // Victory conditions that require a specific character use a shared name and
            // description template, filled with the character's class name and archetype name.
            if (condition.eventType == CollectorEventType.WinRunWithCharacter && condition.parameters.requireCharacter)
            {
                var characterDataManifest = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>().CharacterDataManifest;

                var nameCharacter =
                    TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetCharacterClass(condition.parameters.characterID.ToString()));
                var findArchetype = characterDataManifest.FindArchetype(condition.parameters.characterID);
                // If the character ID has no archetype in the manifest, both the name and the
                // description stay empty.
                if (findArchetype == null) return;
                name = TranslationUtil.GetTermTranslationSafe("COND_RUN_VICTORY_WITH_CHAR_NAME");
                des = TranslationUtil.GetTermTranslationSafe("COND_RUN_VICTORY_WITH_CHAR_DESCRIPTION");

                if (name.Contains("{0}"))
                {
                    name = name.Replace("{0}", nameCharacter);
                }
                
                if (des.Contains("{0}"))
                {
                    des = des.Replace("{0}", nameCharacter);
                }

                if (des.Contains("{1}"))
                {
                    // The archetype name comes from a key built from the archetype ID, so
                    // archetypeID 3 gives "Character_3_Name".
                    var characterNamekey = $"Character_{findArchetype.archetypeID}_Name";
                    des = des.Replace("{1}", TranslationUtil.GetTermTranslationSafe(characterNamekey));
                }
            }
            else
            {
                var achievementKey = condition.name + "_ACHIEVEMENT_NAME";
                var desKey = condition.name + "_DESCRIPTION";

                name = condition.achievementName.StartsWith("COND_") ? TranslationUtil.GetTermTranslationSafe(condition.achievementName) : TranslationUtil.GetTermTranslationSafe(achievementKey.ToUpper(), condition.achievementName);
                des = condition.description.StartsWith("COND_") ? TranslationUtil.GetTermTranslationSafe(condition.description) : TranslationUtil.GetTermTranslationSafe(desKey.ToUpper(), condition.description);

                if (des.Contains("{0}"))
                {
                    // Other conditions fill {0} with the target value, so "Win {0} runs" with
                    // targetValue 5 becomes "Win 5 runs".
                    des = des.Replace("{0}", condition.parameters.targetValue.ToString());
                }
            }
        }
    }
}
