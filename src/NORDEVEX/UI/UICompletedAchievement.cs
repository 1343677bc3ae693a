/*
 * Shows a slide-in notification for a completed condition. Show fills the icon, quest name,
 * description and optional unlock text, then fades in while sliding the container from
 * positionXStart to positionXEnd. After waiting m_delay seconds it calls Hide, which reverses the
 * motion, deactivates the object and raises OnCompletedShow with the same data. A Show call that
 * arrives while the object is active is ignored. Every sequence uses SetUpdate(true), so the
 * animations run independently of Time.timeScale.
 */
using System;
using NORDEVEX.Collector;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class UICompletedAchievement : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private Image icon;
        [SerializeField] private TextMeshProUGUI nameQuest;
        [SerializeField] private TextMeshProUGUI description;
        [SerializeField] private RectTransform container;
        [SerializeField] private float positionXEnd;
        [SerializeField] private float positionXStart;

        [Header("Unlock text")] [SerializeField]
        private GameObject unlockObject;

        [SerializeField] private TextMeshProUGUI textUnlockObject;

        [SerializeField] [Range(1f, 10f)] private float m_delay = 2f;

        [Header("Tween")]
        [SerializeField] private float tweenHideDuration = 0.2f;
        [SerializeField] private Ease tweenHideEase = Ease.InOutCubic;
        [SerializeField] private float tweenSlideDuration = 0.2f;
        [SerializeField] private Ease tweenSlideEase = Ease.InOutCubic;

        [SerializeField]private bool isCheckUnlocked= true;
        /// <summary>
        /// Raised only after the hide animation has finished and the object is inactive, not when
        /// the notification appears.
        /// </summary>
        public Action<ConditionData> OnCompletedShow;

        private bool _isShowing;
        public bool IsShowing => _isShowing;

        /// <summary>
        /// Starts inactive and fully transparent, so the first Show fades in from zero.
        /// </summary>
        private void Awake()
        {
            gameObject.SetActive(false);
            _canvasGroup.alpha = 0f;
        }

        public void Show(ConditionData data)
        {
            if (gameObject.activeSelf)
            {
                return;
            }

            gameObject.SetActive(true);
            // The unlock row is visible only when the condition unlocks something.
            unlockObject.SetActive(data.unlockItem != null);
            // The container is reset to the start position before each slide, so every
            // notification enters from the same place.
            container.anchoredPosition = new Vector2(positionXStart, container.anchoredPosition.y);
            BuildData(data);
            _isShowing = true;
            var sequence = DOTween.Sequence();
            sequence.Append(_canvasGroup.DOFade(1, tweenHideDuration).SetEase(tweenHideEase));
            sequence.Join(container.DOAnchorPosX(positionXEnd, tweenSlideDuration).SetEase(tweenSlideEase));
            // The fade and slide run together because of Join, and the hold begins once both have
            // finished.
            sequence.AppendInterval(m_delay);
            sequence.SetUpdate(true);
            
            sequence.OnComplete(() => { Hide(data); });
        }

        public void Hide(ConditionData data)
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            // Snaps to the end position first, so an early Hide call still slides out from the
            // fully shown position.
            container.anchoredPosition = new Vector2(positionXEnd, container.anchoredPosition.y);
            var sequence = DOTween.Sequence();
            sequence.Append(_canvasGroup.DOFade(0, tweenHideDuration).SetEase(tweenHideEase));
            sequence.Join(container.DOAnchorPosX(positionXStart, tweenSlideDuration).SetEase(tweenSlideEase));
            sequence.SetUpdate(true);
            sequence.OnComplete(() =>
            {
                gameObject.SetActive(false);
                _canvasGroup.alpha = 0f;
                _isShowing = false;
                // State is reset before the callback fires, so a handler can call Show again
                // straight away.
                OnCompletedShow?.Invoke(data);
            });
        }

        private void BuildData(ConditionData data)
        {
            icon.sprite = data.condition.image;
            UIInforQuest.Resolve(data.condition, out var nameQuest, out var description);
            this.nameQuest.text = nameQuest;
            this.description.text = description;

            if (data.unlockItem != null)
            {
                // Replaces {0} with the translated name of the unlocked character, item or weapon,
                // or feature. Any other unlock type leaves the template unchanged.
                var unlockText = TranslationUtil.GetTermTranslationSafe("UI_Quest_Unlocked", "Unlock");
                if (data.unlockItem != null)
                {
                    var type = CollectorManager.Instance.GetTypeOfDataUnlock(data.unlockItem);
                    if (type == typeof(CharacterData))
                    {
                        var characterNameStr = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetCharacterClass(
                            CollectorManager.Instance.GetDataUnlockItem<CharacterData>(data.unlockItem).characterID
                                .ToString()));

                        unlockText = unlockText.Replace("{0}", $"{characterNameStr}");
                    }
                    else if (type == typeof(InventoryItemData) || type == typeof(InventoryWeaponData))
                    {
                        var itemNameStr = TranslationUtil.GetTermTranslationSafe(
                            I2TermsUtility.GetTermItemName(CollectorManager.Instance
                                .GetDataUnlockItem<InventoryItemData>(data.unlockItem)));
                        unlockText = unlockText.Replace("{0}", $"{itemNameStr}");
                    }
                    else if (type == typeof(FeatureData))
                    {
                        var tittleFeatureStr =
                            TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetTermFeatureName(
                                CollectorManager.Instance.GetDataUnlockItem<FeatureData>(data.unlockItem)));
                        unlockText = unlockText.Replace("{0}", $"{tittleFeatureStr}");
                    }
                    
                    textUnlockObject.text = unlockText;
                }
            }
        }

        /// <summary>
        /// Builds a ConditionData with zero rewards that is not yet unlocked. When isCheckUnlocked
        /// is set, it adds a new CharacterData with CharacterID.Base as the unlock item, then shows
        /// it.
        /// </summary>
        public void TestUI(Condition condition)
        {
            var data = new ConditionData
            {
                condition = condition,
                unlockItem = isCheckUnlocked ? new CharacterData()
                {
                    characterID = CharacterID.Base,
                } : null,
                rewardMaterial1 = 0,
                rewardMaterial2 = 0,
                isUnlocked = false
            };
            
            Show(data);
        }
    }
}
