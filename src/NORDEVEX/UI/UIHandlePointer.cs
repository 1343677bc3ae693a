/*
 * Turns pointer enter, move and exit events into a hover state for a UI element, but only while
 * the element is active and the cursor manager is in Character control. Setting IsHover fades or
 * toggles a hover image, recolours the listed texts and images, and may play a sound. Setting
 * IsActive shows a disabled overlay and swaps colours. OnEnter and OnExit let other code react,
 * and the button helpers forward to an optional Button's onClick.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DuloGames.UI;
using DuloGames.UI.Tweens;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIHandlePointer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerMoveHandler
    {
        [SerializeField] Image hoverImage;

        [SerializeField] bool useInteractableOverlayImage;
        [SerializeField] Image interactableOverlayImage;
        [SerializeField] bool isActive = true;

        [SerializeField] bool enableColorChange;

        [Header("Color")] [SerializeField] Color textColorNormal;

        [SerializeField] private Color textColorDisabled;

        [Header("Text and image")]
        [SerializeField] List<TextMeshProUGUI> texts = new List<TextMeshProUGUI>();
        [SerializeField] List<Image> images = new List<Image>();

        [Header("Use fade hover image")] [SerializeField]
        protected bool useAnimation;

        [SerializeField] protected float tweenDuration = 0.15f;
        [SerializeField] protected Ease tweenEase = Ease.Linear;

        [Header("Is Button")] [SerializeField] private bool isButton;
        [SerializeField] protected Button button;
        
        [Header("Hover color")] 
        [SerializeField] private bool isHoverColor;
        [SerializeField] private Color colorHover;
        [SerializeField] private Color colorUnHover;
        [Header("Text and image hover need change color")] 
        [SerializeField] private List<TextMeshProUGUI> textsHover = new List<TextMeshProUGUI>();
        [SerializeField] private List<Image> imagesHover = new List<Image>();

        [Header("Sound hover")]
        [SerializeField] private bool useSoundHover;
        [SerializeField] private GameSoundID _soundID;
        
        private ICursorManager _cursorManager;
        private ISoundPlayer _soundPlayer;


        /// <summary>
        /// Tracks whether the pointer counts as inside. The IsHover setter also writes it, so
        /// setting IsHover from code changes whether the next enter or move is accepted.
        /// </summary>
        private bool entered;
        private bool isHover;

        public Action OnEnter;
        public Action OnExit;

        private void Start()
        {
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
        }

        public bool IsHover
        {
            get => isHover;
            set
            {
                // Picks start and end colours: showing hover starts from colorUnHover and ends at
                // colorHover, and hiding does the reverse; without animation only the end colour
                // is applied.
                Color colorHover = value ? this.colorUnHover : this.colorHover;
                Color colorUnHover = !value ? this.colorUnHover : this.colorHover;
                if (hoverImage)
                {
                    if (useAnimation)
                    {
                        var targetValue = value ? 1 : 0;
                        var color = hoverImage.color;
                        color.a = Mathf.Abs(1f - targetValue);
                        // The image stays enabled after a fade-out, left at alpha 0 rather than
                        // disabled.
                        hoverImage.enabled = true;
                        hoverImage.DOFade(targetValue, tweenDuration ).SetEase(tweenEase);
                    }

                    else
                    {
                        hoverImage.enabled = value;  
                    }

                }
                
                // Color
                if (isHoverColor)
                {
                    if (textsHover is { Count: > 0 })
                    {
                        foreach (var each in textsHover)
                        {
                            if (useAnimation)
                            {
                                each.color = colorHover;
                                each.DOColor(colorUnHover, tweenDuration).SetEase(tweenEase);
                            }
                            else
                            {
                                each.color = colorUnHover;
                            }
                        }
                    }
                    
                    if (imagesHover is { Count: > 0 })
                    {
                        foreach (var each in imagesHover)
                        {
                            if (useAnimation)
                            {
                                each.color = colorHover;
                                each.DOColor(colorUnHover, tweenDuration).SetEase(tweenEase);
                            }
                            else
                            {
                                each.color = colorUnHover;
                            }
                        }
                    }
                }

                // _soundPlayer is set in Start, so a hover before then is silent; unhovering never
                // plays a sound.
                if (_soundPlayer != null && useSoundHover && value == true)
                {
                    _soundPlayer.PlayUISound(_soundID);
                }

                isHover = value;
                entered = value;
            }
        }

        public bool IsActive
        {
            get => isActive;
            set
            {
                if (useInteractableOverlayImage && interactableOverlayImage)
                {
                    // The overlay is visible while the element is inactive.
                    interactableOverlayImage.gameObject.SetActive(!value);
                }

                // Change Color
                if (enableColorChange)
                {
                    if (texts != null)
                    {
                        foreach (var text in texts)
                        {
                            // Texts and images share textColorNormal and textColorDisabled.
                            text.color = value ? textColorNormal : textColorDisabled;
                        }
                    }

                    if (images != null)
                    {
                        foreach (var image in images)
                        {
                            image.color = value ? textColorNormal : textColorDisabled;
                        }
                    }
                }

                isActive = value;
            }
        }

        public bool Entered => entered;

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Ignored while inactive, while already entered, or when the cursor manager is not in
            // Character control.
            if (!isActive) return;
            if (entered || _cursorManager.GameControlState != ControlState.Character)
                return;
            entered = true;
            OnEnter?.Invoke();
            IsHover = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Exit is not gated on isActive, so an element deactivated while hovered still clears
            // its hover.
            if (!entered)
                return;
            entered = false;
            OnExit?.Invoke();
            IsHover = false;
        }

        public void OnPointerMove(PointerEventData eventData)
        {
            if (!isActive)
                return;
            // Repeats the enter check on every move, so hover starts when the pointer is already
            // over the element as it becomes active or control returns to Character, without a
            // fresh enter event.
            if (entered || _cursorManager.GameControlState != ControlState.Character) return;
            OnEnter?.Invoke();
            entered = true;
            IsHover = true;
        }

        public void EmitOnClickButton()
        {
            if (button == null)
                return;
            // Invokes the listeners directly, bypassing the Button's own click handling, so they
            // run even when the Button is not interactable.
            button.onClick?.Invoke();
        }

        public void AddListenerOnClickButton(UnityEngine.Events.UnityAction callback)
        {
            if (button == null)
                return;
            button.onClick.AddListener(callback);
        }

        public void RemoveAllListenerOnClickButton()
        {
            if (button == null)
                return;
            // Removes only listeners added from code; persistent ones set up in the Inspector
            // stay.
            button.onClick.RemoveAllListeners();
        }
    }
}
