/*
 * Represents one main-menu button. It lets UIMainMenuScreenMovement select it by pointer, reports
 * whether it is interactable, and animates its hover bar and arrow. The hover bar slides
 * horizontally with DOTween, and a hover sound plays unless the menu is still in its start state.
 * Clicks play a UI sound through a listener that StopTweenArrow removes and PlayTweenArrow adds
 * back. These two methods also gate pointer selection through canSelect.
 */
using I2.Loc;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DG.Tweening;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI {
    public class UIMainScreenButton : MonoBehaviour, IPointerEnterHandler, IPointerMoveHandler {
        [SerializeField] private UIMainScreenButtonType buttonType;
        [SerializeField] private MMFeedbacks feedbacks;
        [SerializeField] private RectTransform hover;
        [SerializeField] private GameObject arrow;
        [SerializeField] private Ease hoverEase = Ease.Linear;
        
        [SerializeField] private DOTweenAnimation tween;
        private MMFeedbackScale feedbackScale;
        
        private ISoundPlayer _soundPlayer;
        private Button btn;

        /// <summary>
        /// Despite the name, this holds the Button's interactable value: true means the button can
        /// be selected.
        /// </summary>
        private bool disableButton = true;
        public bool DisableButton => disableButton;

        private bool canSelect = true;

        public UIMainScreenButtonType ButtonType => buttonType;

        private void Awake() {
            _soundPlayer =
                CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            btn = GetComponent<Button>();
            btn.onClick.AddListener(PlaySoundClick);
        }

        public void SetInteractable(bool isInteractable) {
            // Fetched locally rather than using the cached field, and the result is copied into
            // disableButton for SetButtonSelected to check.
            var btn = GetComponent<Button>();
            btn.interactable = isInteractable;
            disableButton = btn.interactable;
        }

        public void EmitOnclick() {
            // Runs the same listeners as a real click, including the click sound.
            btn.onClick?.Invoke();
        }

        public void OnEnable() {
            feedbacks.Initialization();
            // Looks up the feedback labelled "Scale" each time the object is enabled, and resets
            // its duration to 0.5 seconds. PlayFeedbacks later overrides that duration per call.
            feedbackScale = (MMFeedbackScale)feedbacks.Feedbacks.Find(fb => fb.Label == "Scale");
            feedbackScale.AnimateScaleDuration = .5f;
        }

        public void PlayFeedbacks(float durationScale) {
            feedbackScale.AnimateScaleDuration = durationScale;
            feedbacks.PlayFeedbacks();
        }

        public void OnPointerEnter(PointerEventData eventData) {
            // Pointer hover only selects while the cursor manager reports GameOnGoing and the
            // button has not been locked by StopTweenArrow.
            if (CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>().GameControlState != ControlState.GameOnGoing) {
                return;
            }

            if (!canSelect) {
                return;
            }

            UIMainMenuScreenMovement.Instance.SetButtonSelected(this);
        }

        public void OnPointerMove(PointerEventData eventData) {
            if (CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>().GameControlState !=
                ControlState.GameOnGoing && !canSelect) {
                return;
            }

            if (!canSelect) {
                return;
            }

            UIMainMenuScreenMovement.Instance.SetButtonSelected(this);
        }

        public void ShowHover(bool isShow, float timeShowHover) {
            // The bar's own width is the offset it travels. Showing slides its x position from
            // width to 0, and hiding slides it back from 0 to width.
            float width = hover.sizeDelta.x;
            arrow.SetActive(isShow);
            if (isShow) {
                TransitionHover(width, 0, timeShowHover);
                if (!UIMainMenuScreenMovement.Instance.IsStartMenu) {
                    _soundPlayer.PlayUISound(GameSoundID.UIHoverButton);
                }
            }
            else {
                TransitionHover(0, width, timeShowHover);
            }
        }

        public void TransitionHover(float start, float end, float duration) {
            // The getter returns the captured start value, so the tween always runs from start to
            // end. Each step rewrites only x and keeps y.
            DOTween.To(() => start, value => {
                hover.anchoredPosition = new Vector2(value, hover.anchoredPosition.y);
            }, end, duration).SetEase(hoverEase);
        }

        private void PlaySoundClick() {
            _soundPlayer.PlayUISound(GameSoundID.UIButtonClicked);
        }

        public void StopTweenArrow() {
            btn.onClick.RemoveListener(PlaySoundClick);
            canSelect = false;
            arrow.GetComponentInChildren<DOTweenAnimation>().DOPause();
        }

        public void PlayTweenArrow() {
            btn.onClick.AddListener(PlaySoundClick);
            canSelect = true;
            arrow.GetComponentInChildren<DOTweenAnimation>().DOPlay();
        }
    }
}
