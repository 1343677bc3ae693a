/*
 * Shows the current character's archetype name, class name and icon in a row. It sizes a hover
 * backdrop to that row and opens a UICharacterInfoPanel with the character's data after a hover
 * delay. UpdateInfo reads the character from ICharacterStatProvider and must run first, since
 * ShowInforPerk does nothing while data is null. Showing starts a delayed coroutine; hiding
 * cancels it and closes the panel only if it is open, with _isTooltipShown keeping the two paired.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using UnityEngine;
using System.Collections;
using VContainer;

namespace NORDEVEX.UI
{
    public class UICharacterClassPreviewInfo : MonoBehaviour, IUICharacterClassPreviewInfo
    {
        [SerializeField]
        private TextMeshProUGUI txtArchetypeName;
        [SerializeField]
        private TextMeshProUGUI txtClassName;
        [SerializeField]
        private Image icon;
        [SerializeField]
        [Tooltip("How long of a delay to expect before showing the tooltip.")]
        [Range(0, 10)]
        private float m_Delay = 0.5f;
        [SerializeField]
        private UICharacterInfoPanel _inforPerk;

        [Header("Hover Tween")]
        [SerializeField]
        private float duration = .15f;
        [SerializeField]
        private Ease ease = Ease.OutQuad;

        [SerializeField]
        private Image hover;
        [SerializeField]
        private RectTransform _rectTransformPreviewInfo;

        [Header("Handle Pointer")]
        [SerializeField]
        private UIHandlePointer _pointer;

        CharacterData data;

        bool _isTooltipShown;

        private void Start()
        {
            _inforPerk.Hide(false);
            hover.color = new Color(1, 1, 1, 0);
            _pointer.OnEnter += ShowInforPerk;
            _pointer.OnExit += HideInforPerk;
        }

        public void UpdateInfo()
        {
            var characterStatProvicer = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            data = characterStatProvicer.CharacterData;
            var archetypeData = characterStatProvicer.CharacterDataManifest.archetypes.Find(x => x.aspects.Contains(data));
            // An overridden archetype or character ID takes precedence over the manifest archetype
            // and the character's own ID.
            var archetypeID = data.overriddenArchetypeID != CharacterArchetypeID.None ? data.overriddenArchetypeID :
                archetypeData.archetypeID;

            var className = I2TermsUtility.GetCharacterClass(
                data.overriddenCharacterID != CharacterID.None ? 
                data.overriddenCharacterID.ToString() : data.characterID.ToString());
            var translatedName = TranslationUtil.GetTermTranslationSafe(className);
            txtClassName.GetComponent<I2.Loc.Localize>().SetTerm(className);
            txtClassName.text = translatedName;
            var archetypeName = $"Character_{archetypeID}_Name";
            txtArchetypeName.text = archetypeID != CharacterArchetypeID.None ?
                TranslationUtil.GetTermTranslationSafe(archetypeName) : "Unknown";
            
            // Copying each text's preferred width into its LayoutElement makes the layout group
            // size the text to fit its content.
            txtArchetypeName.GetComponent<LayoutElement>().preferredWidth = txtArchetypeName.preferredWidth;

            txtClassName.GetComponent<LayoutElement>().preferredWidth = txtClassName.preferredWidth;

            var rect = hover.GetComponent<RectTransform>();
            var layout = GetComponent<HorizontalLayoutGroup>();
            // The row has three items, so there are two spacings between them; e.g. 120 + 32 + 90
            // + 2 × 10 = 262.
            var width = (txtArchetypeName.preferredWidth + icon.preferredWidth + txtClassName.preferredWidth) + (layout.spacing * 2);
            rect.sizeDelta = new Vector2(width, rect.sizeDelta.y);
            _rectTransformPreviewInfo.sizeDelta = new Vector2(width, _rectTransformPreviewInfo.sizeDelta.y);
        }

        public void ShowInforPerk()
        {
            if(data == null) return;

            if (m_Delay > 0)
            {
                // Started by name so StopCoroutine("DelayedShow") in HideInforPerk can cancel it;
                // leaving before m_Delay seconds means the panel never opens.
                StartCoroutine("DelayedShow");
            }
            else
            {
                InternalShowInforPerk();
            }
            _pointer.IsHover = true;
        }

        public void HideInforPerk()
        {
            StopCoroutine("DelayedShow");

            if (_isTooltipShown)
            {
                _isTooltipShown = false;
                OnInforPerk(false);
            }
            _pointer.IsHover = false;
        }

        public void HoverAnimation(bool isAnimated, bool isHover)
        {
            if(!isAnimated)
            {
                hover.gameObject.SetActive(isHover);
                return;
            }

            if(isHover)
            {
                hover.gameObject.SetActive(true);
                hover.color = new Color(1, 1, 1, 0);
            }

            // Convert.ToInt32 turns the flag into a target alpha of 1 or 0. The backdrop is
            // deactivated only after a fade-out finishes.
            hover.DOFade(System.Convert.ToInt32(isHover), duration)
                .SetEase(ease)
                .OnComplete(() =>
                {
                    if(!isHover)
                        hover.gameObject.SetActive(isHover);
                });
        }

        IEnumerator DelayedShow()
        {
            yield return new WaitForSeconds(m_Delay);
            InternalShowInforPerk();
        }

        void InternalShowInforPerk()
        {
            if (!_isTooltipShown)
            {
                _isTooltipShown = true;
                OnInforPerk(true);
            }
        }

        void OnInforPerk(bool show)
        {
            if(show) _inforPerk.UpdateData(data, true);
            else _inforPerk.Hide(true);
        }

        /// <summary>
        /// Removes the handlers added in Start so the pointer stops calling into a destroyed
        /// component.
        /// </summary>
        private void OnDestroy()
        {
            _pointer.OnEnter -= ShowInforPerk;
            _pointer.OnExit -= HideInforPerk;
        }
    }
}
