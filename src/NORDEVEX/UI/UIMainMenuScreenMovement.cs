/*
 * Drives keyboard or gamepad navigation of the main menu's vertical button list, and tracks which
 * button is selected. Start disables the Continue button when UIMainMenuScreen reports no saved
 * data, and selects New Game. Each frame, Update reads the vertical navigation axis and steps the
 * selection with wrap-around. A coroutine locks further moves for a delay that shrinks while the
 * direction is held. Buttons also call SetButtonSelected through the static Instance on pointer
 * events. The IsStartMenu flag lets the button skip its hover sound until the selection first
 * changes.
 */
using I2.Loc;
using UnityEngine;

namespace NORDEVEX.UI {
    public class UIMainMenuScreenMovement : MonoBehaviour {
        [SerializeField] private Transform groupButton;
        [SerializeField] private float holdTimeline;
        [SerializeField] private float timeDelayMovementNormal;
        [SerializeField] private float timeDelayHoldMovent;
        [SerializeField] private UICredits _uiCredits;
        
        private UIMainMenuScreen mainMenuScreen;
        private UIMainScreenButton currentSelectedButton;
        
        public UIMainScreenButton CurrentSelectedButton => currentSelectedButton;
        private int currentID;
        private bool isMoving = false;
        private float timeDelayMovement;

        private float startTime;
        private bool isHaveData;
        private bool isStartMenu;
         public bool IsStartMenu => isStartMenu;
        /// <summary>
        /// Only the first instance to wake is stored, so buttons call into that one.
        /// </summary>
        public static UIMainMenuScreenMovement Instance;

        private void Awake() {
            if (Instance == null) {
                Instance = this;
            }
            mainMenuScreen = GetComponent<UIMainMenuScreen>();
        }

        void Start() {
            // With no child buttons there is nothing to select, and Update's indexing of children
            // would have no valid target.
            if (groupButton.childCount == 0) {
                return;
            }

            isStartMenu = true;
            isHaveData = mainMenuScreen.CheckDataGame();
            for (int i = 0; i < groupButton.childCount; i++) {
                var button = groupButton.GetChild(i).GetComponent<UIMainScreenButton>();
                // A disabled Continue is skipped and never becomes the initial selection.
                if (button.ButtonType == UIMainScreenButtonType.Continue && !isHaveData) {
                    button.SetInteractable(false);
                    ButtonContinueID = i;
                    continue;
                }

                // The starting selection is the New Game button, wherever it sits in the
                // hierarchy.
                if (button.ButtonType == UIMainScreenButtonType.NewGame) {
                    SetButtonSelected(button);
                    currentID = i;
                }
            }

            timeDelayMovement = timeDelayMovementNormal;
        }

        void Update() {
            if (mainMenuScreen.IsShowOptions) {
                return;
            }

            // Holding a direction speeds up repeats: startTime grows each frame and the delay is
            // lerped from the normal value to the hold value. For example, holdTimeline 1, normal
            // 0.3 and hold 0.1 give a delay of 0.2 after half a second held. Releasing resets both
            // values.
            if (Utilities.GetNavigationVector().y != 0) {
                if (startTime < holdTimeline) {
                    float t = (float)startTime / holdTimeline;
                    timeDelayMovement = Mathf.Lerp(timeDelayMovementNormal, timeDelayHoldMovent, t);
                    startTime += Time.deltaTime;
                } 
                else {
                    timeDelayMovement = timeDelayHoldMovent;
                }
            }
            else {
                startTime = 0;
                timeDelayMovement = timeDelayMovementNormal;
            }
            
            // While a DelayMove coroutine is running, the delay and hold timer still update, but
            // the selection does not move.
            if (isMoving) {
                return;
            }
            
            if (Utilities.GetNavigationVector().y != 0) {
                if (Utilities.GetNavigationVector().y > 0) {
                    // Up steps to the previous sibling and wraps from the first to the last. With
                    // 4 buttons, index 0 goes to 3.
                    int newIndex = currentID - 1;
                    if (newIndex < 0) {
                        newIndex = groupButton.childCount - 1;
                    }
                    
                    currentID = newIndex;
                }
                else if (Utilities.GetNavigationVector().y < 0) {
                    int newIndex = currentID + 1;
                    if (newIndex > groupButton.childCount - 1) {
                        newIndex = 0;
                    }

                    currentID = newIndex;
                }

                // If this lands on a disabled button, SetButtonSelected refuses it and the
                // highlight stays put. currentID has already moved, so the next step continues
                // past the disabled button.
                var btn = groupButton.GetChild(currentID).GetComponent<UIMainScreenButton>();
                SetButtonSelected(btn);
                StartCoroutine(DelayMove(timeDelayMovement));
            }

            if (UIGetInputRewired.Instance.GetButtonDown("Select")) {
                currentSelectedButton.EmitOnclick();
            }
            
            if (UIGetInputRewired.Instance.PlayerUI.GetButtonDown("Back")) {
                _uiCredits.Hide(true);
            }
        }

        public void SetButtonSelected(UIMainScreenButton btnSelected) {
            // DisableButton mirrors the Button's interactable state, so a false value here means
            // the button is not interactable and cannot be selected.
            if (!btnSelected.DisableButton) {
                return;
            }
            if (currentSelectedButton == btnSelected) {
                return;
            }

            // The Unity object check is true only once a button has been selected. The first
            // change away from the initial selection ends start-menu mode, which enables hover
            // sounds.
            if (currentSelectedButton) {
                if (isStartMenu) {
                    isStartMenu = false;
                }
                HighlightButton(currentSelectedButton, false);
            }

            currentSelectedButton = btnSelected;
            // The index is taken from the hierarchy, so pointer selection keeps keyboard
            // navigation in step.
            currentID = btnSelected.transform.GetSiblingIndex();
            HighlightButton(currentSelectedButton, true);
        }

        void HighlightButton(UIMainScreenButton button, bool isHighlight) {
            // The current movement delay doubles as the hover slide duration, so highlights
            // animate faster while a direction is held.
            button.ShowHover(isHighlight, timeDelayMovement);
        }

        System.Collections.IEnumerator DelayMove(float timeDelay) {
            isMoving = true;
            yield return new WaitForSeconds(timeDelay);
            isMoving = false;
        }

        private int ButtonContinueID = -1;
    }
}
