/*
 * Gives a UI button a highlight image that fades in and out on selection, a scale feedback and
 * sound on click, and a click event that fires after a short tween delay. Pointer enter, move and
 * click only act while the object is active and the cursor manager reports the JoystickMouse
 * control state. Enter and move pass this button to updateButtonID, so the owner can track the
 * current button and call OnSelected. Awake resolves the sound player and initializes the
 * feedbacks, so it must run before EmitOnClick.
 */
using System;
using DG.Tweening;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
    public class FlatFrameButton : MonoBehaviour, IPointerEnterHandler, IPointerMoveHandler, IPointerClickHandler
    {
        [SerializeField] private Image highlight;
        /// <summary>
        /// One duration serves three roles: the highlight fade time, the scale feedback duration
        /// set in Awake, and the delay before onClick is invoked.
        /// </summary>
        [SerializeField] private float timeDuration = 0.1f;
        [SerializeField] private Ease easeTween = Ease.OutQuad;
        [SerializeField] private TMPro.TextMeshProUGUI text;
        [SerializeField] private MMFeedbacks _feedbacks;

        [Space(5)] [SerializeField] private UnityEvent onClick;
        public UnityEvent OnClick
        {
            get => onClick;
            set => onClick = value;
        }

        private ISoundPlayer _soundPlayer;

        /// <summary>
        /// Called with this button on pointer enter and on every pointer move, so the owner is told
        /// about the hovered button repeatedly, not once.
        /// </summary>
        public Action<FlatFrameButton> updateButtonID;

        private void Awake()
        {
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();

            // set transition duration
            _feedbacks.Initialization();
            (_feedbacks.Feedbacks.Find(fb => fb.Label == "Scale") as MMFeedbackScale).AnimateScaleDuration = timeDuration;

            // The click sound is a listener on onClick itself, so it also plays when EmitOnClick
            // is called directly by navigation code rather than from a pointer click.
            this.onClick.AddListener(() => _soundPlayer.PlayUISound(GameSoundID.UIButtonClickSFX));
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!this.gameObject.activeSelf) return;
            if (CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>().GameControlState != ControlState.JoystickMouse) return;


            updateButtonID?.Invoke(this);
        }

        public void OnSelected(bool isSelected)
        {
            if (isSelected)
            {
                if (_soundPlayer != null) _soundPlayer.PlayUISound(GameSoundID.UIButtonSelectSFX);
                // SetUpdate(true) runs the tween on unscaled time, so the fade still plays while
                // Time.timeScale is 0.
                highlight.DOFade(1f, timeDuration).SetEase(easeTween).SetUpdate(true);
                return;
            }

            highlight.DOFade(0f, timeDuration).SetEase(easeTween).SetUpdate(true);
        }

        public void OnPointerMove(PointerEventData eventData)
        {
            if (!this.gameObject.activeSelf) return;
            if (CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>().GameControlState != ControlState.JoystickMouse) return;


            updateButtonID?.Invoke(this);
        }

        public void EmitOnClick()
        {
            _feedbacks.PlayFeedbacks();
            // With the default timeDuration of 0.1, listeners run 0.1 unscaled seconds after the
            // scale feedback starts, so the press animation is visible before the click takes
            // effect.
            DOTween.Sequence().AppendInterval(timeDuration).AppendCallback(() => onClick?.Invoke()).SetUpdate(true);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!this.gameObject.activeSelf) return;
            if (CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>().GameControlState != ControlState.JoystickMouse) return;

            EmitOnClick();
        }

        public void SetFontSizeText(float size)
        {
            text.fontSize = size;
        }
    }
}
