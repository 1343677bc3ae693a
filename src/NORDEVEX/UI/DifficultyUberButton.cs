/*
 * Adds a difficulty icon, a lock icon, a highlight object and an optional hover text colour to a
 * button. Entering with the pointer always raises OnStartHighlight, but OnHighlight fires only
 * when the button is interactable and IsLockHover is false. Hover state is kept in the highlight
 * object's active flag, and IsInteractable is kept in the underlying button. Call SetLockIcon
 * after changing IsInteractable, because it reads the current state to choose which icon to show.
 * TransitionAnimation tweens only the icon's vertical anchored position, and ResetPos snaps it.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using NORDEVEX;

namespace NORDEVEX.UI
{
    public class DifficultyUberButton : UberButton
    {
        /// <summary>
        /// SetLockIcon shows either iconButton or iconButtonLock, never both; the animation methods
        /// move iconButtonRectTransform.
        /// </summary>
        [Header("Icon Difficulty Button")]
        [SerializeField] Image iconButton = null;
        [SerializeField] Image iconButtonLock = null;
        [SerializeField] Image highlight = null;
        [SerializeField] RectTransform iconButtonRectTransform = null;

        [Header("Text Color Hover")]
        [SerializeField] bool enableTextColorHover = false;
        [SerializeField] Color textColorHover = default(Color);
        [SerializeField] Color textColorNotHover = default(Color);

        /// <summary>
        /// While true, EmitOnHighlight drops OnHighlight; OnStartHighlight is unaffected.
        /// </summary>
        bool isLockHover = false;
        
        NORDEVEX.DifficultyModifierData _data;

        public event Action<DifficultyUberButton> OnHighlight;
        public event Action<DifficultyUberButton> OnStartHighlight;

        public NORDEVEX.DifficultyModifierData DifficultyModifierData
        {
            get => _data;
            set => _data = value;
        }

        public bool IsLockHover
        {
            get => isLockHover;
            set => isLockHover = value;
        }

        public Sprite Image
        {
            get
            {
                return iconButton.sprite;
            }
        }

        public override bool IsInteractable
        {
            get
            {
                return button.IsInteractable();
            }

            set
            {
                // With the overlay in use, a non-interactable button shows the overlay and hides
                // its label, and an interactable one does the reverse.
                if (useInteractableOverlayImage)
                {
                    interactableOverlayImage.gameObject.SetActive(!value);
                    text.gameObject.SetActive(value);
                }

                button.interactable = value;
            }
        }

        public bool IsHover
        {
            get
            {
                // There is no separate hover field, so the highlight's active flag is the single
                // source of truth.
                return highlight.gameObject.activeSelf;
            }
            set {
                if(enableTextColorHover)
                {
                    text.color = value ? textColorHover : textColorNotHover;
                }
                highlight.gameObject.SetActive(value);
            }
        }

        public void SetLockIcon()
        {
            if (IsInteractable == false)
            {
                iconButton.gameObject.SetActive(false);
                iconButtonLock.gameObject.SetActive(true);
            }
            else
            {
                iconButton.gameObject.SetActive(true);
                iconButtonLock.gameObject.SetActive(false);
            }
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            // Raised before the interactable check, so listeners also hear about entry on locked
            // buttons.
            OnStartHighlight?.Invoke(this);

            if (IsInteractable == false)
            {
                return;
            }

            EmitOnHighlight();
        }

        public override void EmitOnHighlight()
        {
            if (isLockHover) return;

            OnHighlight?.Invoke(this);
        }

        #region Animation
        public void TransitionAnimation(float end, float duration, Ease hoverEase, Action callBack = null)
        {
            // X is read again on every step and only y is written. For example, end 20 and
            // duration 0.3 move the icon from its current y to 20 over 0.3 s using hoverEase.
            DOTween.To(
                    () => this.iconButtonRectTransform.anchoredPosition.y,
                    value => this.iconButtonRectTransform.anchoredPosition = new Vector2(this.iconButtonRectTransform.anchoredPosition.x, value),
                    end,
                    duration
                ).SetEase(hoverEase)
                .OnComplete(() =>
                {
                    // Runs only on completion; a null callback is allowed.
                    if (callBack is not null) callBack?.Invoke();
                }
            );
        }

        public void ResetPos(float posY)
        {
            // Sets the position at once, with no tween, and keeps the current x.
            this.iconButtonRectTransform.anchoredPosition = new Vector2(this.iconButtonRectTransform.anchoredPosition.x, posY);

        }
        #endregion
    }

}
