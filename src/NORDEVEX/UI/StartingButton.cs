/*
 * A selectable button on the starting-selection screen whose StartingButtonType decides which
 * child visuals it shows: character-class buttons hide the icon group, and difficulty buttons show
 * the glow and icon text. OnEnableCustom sets that layout once per enable cycle, guarded by the
 * onEnable flag that OnDisable clears. UpdateIconItem, HideIcon and UpdateIconDifficulty then fill
 * the icon from outside calls. OnPress, PlayFeedback and OnEffect drive the press overlay, the
 * MMFeedbacks and the particle effect. Fades use tweenDuration and tweenEase, which are not
 * declared here and so come from UIHandlePointer.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MoreMountains.Feedbacks;
using DG.Tweening;

namespace NORDEVEX.UI
{
    public class StartingButton : UIHandlePointer
    {
        public bool IsHoverIconObject
        {
            get => isHoverIconObject;

            // Does nothing when iconHover is unassigned. With animation the image is enabled first
            // so the fade is visible, then tweened to alpha 1 or 0; after a fade-out the image
            // stays enabled but transparent. Without animation the image is simply switched on or
            // off.
            set
            {
                if (iconHover)
                {
                    if (useAnimation)
                    {
                        float vFade = value ? 1 : 0;
                        Color color = iconHover.color;
                        color.a = Mathf.Abs(1 - vFade);
                        iconHover.enabled = true;
                        iconHover.DOFade(vFade, tweenDuration).SetEase(tweenEase);
                    }
                    else
                        iconHover.enabled = value;
                }
            }
        }

        public StartingButtonType ButtonType
        {
            get => buttonType;
        }

        public TextMeshProUGUI Title
        {
            get => title;
        }

        [HeaderAttribute("Starting Button")]

        [SerializeField] private TextMeshProUGUI title;

        [SerializeField] StartingButtonType buttonType;

        [SerializeField] UnityEngine.UI.Image pressOverlay;
        [SerializeField] float alphaPressOverlay;


        [SerializeField] UnityEngine.UI.Image icon;

        [SerializeField] UnityEngine.UI.Image glow;

        [HeaderAttribute("Icon Object")]

        [SerializeField] GameObject iconObject;
        [SerializeField] TextMeshProUGUI iconText;
        [SerializeField] UnityEngine.UI.Image iconHover;
        [SerializeField] Sprite iconNone;

        [SerializeField] float randomDiceAlpha = 0.75f;

        [HeaderAttribute("Feedback")]

        [SerializeField] private MMFeedbacks _mmFeedbacks;

        [HeaderAttribute("Effect")]

        [SerializeField] bool useEffect;

        [SerializeField] UIParticleEffect _effect;

        bool isHoverIconObject;

        private bool onEnable;

        /// <summary>
        /// Only character-class buttons accept a title; any other button type ignores the call.
        /// </summary>
        public void SetTitleCharacterClass(string titleStr)
        {
            if (buttonType != StartingButtonType.CharacterClass)
                return;

            title.text = titleStr;
        }


        /// <summary>
        /// The glow is shown only for the "none" state. A null item falls through to HideIcon with
        /// the same flag. Otherwise the icon is sized, placed, rotated and scaled from the item's
        /// sprite and its starting-selection config.
        /// </summary>
        public void UpdateIconItem(InventoryItemData itemData, bool isNone = false)
        {
            if (icon == null)
                return;

            if (glow)
                glow.gameObject.SetActive(isNone);

            if (itemData == null)
            {
                HideIcon(isNone);
                return;
            }

            icon.gameObject.SetActive(true);

            RectTransform rect = icon.GetComponent<RectTransform>();
            if (rect)
            {
                // The RectTransform takes the sprite's own pixel size, so the icon shows at native
                // resolution; for a 128x64 sprite the sizeDelta becomes (128, 64).
                Vector2 size = itemData.sprite.rect.size;
                rect.sizeDelta = size;
                rect.anchoredPosition = itemData.startingSelectionItemConfig.iconPos;
                rect.localRotation = Quaternion.Euler(itemData.startingSelectionItemConfig.iconRotation);
                // A zero scale in the config is treated as unset and replaced by (1,1,1), so an
                // unfilled config never collapses the icon to nothing.
                rect.localScale = itemData.startingSelectionItemConfig.iconScale == Vector3.zero ? Vector3.one : itemData.startingSelectionItemConfig.iconScale;
                icon.sprite = itemData.sprite;

                // Sua chung cho Random Loadout
                if ((int)itemData.ItemID == 60001 || (int)itemData.ItemID == 60000)
                    icon.color = new Color(icon.color.r, icon.color.g, icon.color.b, randomDiceAlpha);
                else
                    icon.color = new Color(icon.color.r, icon.color.g, icon.color.b, 1f);
            }
        }

        /// <summary>
        /// When isNone is true the icon stays visible with the iconNone sprite at native size,
        /// centered, unrotated and at unit scale. When it is false the icon, glow and icon text are
        /// all hidden.
        /// </summary>
        public void HideIcon(bool isNone)
        {
            if (isNone)
            {
                icon.gameObject.SetActive(true);
                RectTransform rect = icon.GetComponent<RectTransform>();
                if (rect)
                {
                    Vector2 size = iconNone.rect.size;
                    rect.sizeDelta = size;
                    rect.anchoredPosition = Vector2.zero;
                    rect.localRotation = Quaternion.identity;
                    rect.localScale = Vector3.one;
                    icon.sprite = iconNone;
                }
                return;
            }

            icon.gameObject.SetActive(false);
            glow.gameObject.SetActive(false);

            iconText.gameObject.SetActive(false);
        }

        /// <summary>
        /// Needs both the icon and the text label assigned; if either is missing, neither is
        /// updated.
        /// </summary>
        public void UpdateIconDifficulty(Sprite sprite, string diff)
        {
            if (icon == null || iconText == null)
                return;

            iconText.text = diff;
            icon.sprite = sprite;
        }


        /// <summary>
        /// Resets the children to a base layout (icon group and icon on, glow and text off, effect
        /// following useEffect), then adjusts for the button type. Calls after the first do nothing
        /// until OnDisable clears the flag.
        /// </summary>
        public void OnEnableCustom()
        {
            if (onEnable)
                return;

            iconObject.SetActive(true);

            icon.gameObject.SetActive(true);
            
            glow.gameObject.SetActive(false);

            iconText.gameObject.SetActive(false);

            _effect.gameObject.SetActive(useEffect);

            if (buttonType == StartingButtonType.CharacterClass)
            {
                iconObject.SetActive(false);
            }
            else if (buttonType == StartingButtonType.Difficulty)
            {
                glow.gameObject.SetActive(true);
                iconText.gameObject.SetActive(true);
            }

            onEnable = true;
        }

        private void OnDisable()
        {
            onEnable = false;
        }

        /// <summary>
        /// Fades the press overlay to alphaPressOverlay while pressed and back to 0 on release.
        /// </summary>
        public void OnPress(bool isPress)
        {
            if(pressOverlay)
            {
                float toA = isPress ? alphaPressOverlay : 0;
                pressOverlay.DOFade(toA, tweenDuration).SetEase(tweenEase);
            }
        }

        public void PlayFeedback()
        {
            if(_mmFeedbacks)
            {
                _mmFeedbacks.PlayFeedbacks();
            }
        }

        public void OnEffect(bool isPlay)
        {
            if(isPlay)
                _effect.Play();
            else
                _effect.Stop();
        }
    }
}
