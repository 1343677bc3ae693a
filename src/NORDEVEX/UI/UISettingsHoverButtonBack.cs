/*
 * Hover and click feedback for the settings screen's back button. Pointer enter and move show a
 * hover graphic and tell the settings controller the back button is hovered. Pointer exit hides
 * the graphic and asks the controller to update the tab's item. All three pointer handlers do
 * nothing unless the cursor manager is in keyboard-and-mouse mode. OnFeedback plays a scale
 * feedback and a confirm sound, then runs the callback after timeDuration.
 */
using NORDEVEX;
using DG.Tweening;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.EventSystems;
using VContainer;

namespace NORDEVEX.UI
{
    public class UISettingsHoverButtonBack : MonoBehaviour, IPointerEnterHandler, IPointerMoveHandler, IPointerExitHandler
    {
        [SerializeField] private float timeDuration = 0.1f;
        [SerializeField] private GameObject hover;
        [SerializeField] private MMFeedbacks _feedbacks;

        private ICursorManager _cursorManager;
        private IUISettingsController _settingsController;
        private void Start()
        {
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _settingsController = CoreLifetimeScope.SharedContainer.Resolve<IUISettingsController>();
            ((MMFeedbackScale)_feedbacks.Feedbacks.Find(fb => fb.Label == "Scale")).AnimateScaleDuration = timeDuration;

            hover.SetActive(false);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_cursorManager.GameControlState != NORDEVEX.ControlState.KeyboardAndMouse)
            {
                return;
            }

            _settingsController.OnHoverButtonBack();
            ShowHover();
        }

        public void OnPointerMove(PointerEventData eventData)
        {
            if (_cursorManager.GameControlState != NORDEVEX.ControlState.KeyboardAndMouse)
            {
                return;
            }

            _settingsController.OnHoverButtonBack();
            ShowHover();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_cursorManager.GameControlState != NORDEVEX.ControlState.KeyboardAndMouse)
            {
                return;
            }

            _settingsController.UpdateItemInTab();
            HideHover();
        }

        /// <summary>
        /// The sound plays only when the hover switches from off to on, so repeated OnPointerMove
        /// calls do not replay it.
        /// </summary>
        public void ShowHover()
        {
            if (!hover.activeSelf)
            {
                SoundManager.Instance.PlayUISound(GameSoundID.Hover_UI);
                hover.SetActive(true);
            }
        }

        public void HideHover()
        {
            if (!hover.activeSelf)
                return;

            hover.SetActive(false);
        }

        /// <summary>
        /// With no callback, nothing is played at all. SetUpdate(true) makes the delay run on
        /// unscaled time, so the callback still fires while the game is paused.
        /// </summary>
        public void OnFeedback(System.Action callback = null)
        {
            if (callback == null)
                return;

            _feedbacks.PlayFeedbacks();
            SoundManager.Instance.PlayUISound(GameSoundID.Confirm_UI);

            DOTween.Sequence().AppendInterval(timeDuration).AppendCallback(() =>
            {
                callback?.Invoke();
            }).SetUpdate(true);
        }
    }
}
