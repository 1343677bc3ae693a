/*
 * Moves the highlight through UICharacterClassMenu's buttons with the vertical navigation axis and
 * clicks the selected button on the "Select" input. Update acts only while the menu's CanMove is
 * true and its button list is not empty. Holding the axis shortens the repeat delay, blending from
 * timeDelayMovementNormal to timeDelayHoldMovent over holdTimeline seconds. Each step wraps around
 * the list, selects the new button, and blocks further steps for the current delay through a
 * coroutine.
 */
using System.Collections;
using DuloGames.UI;
using DG.Tweening;
using UnityEngine;

namespace NORDEVEX.UI
{
    public class UICharacterClassMenuMovent : MonoBehaviour
    {
        [SerializeField]
        private Transform contentContainer;
        [SerializeField]
        private Ease tweenEase = Ease.OutQuad;
        [SerializeField]
        private float holdTimeline;
        [SerializeField]
        private float timeDelayMovementNormal;
        [SerializeField]
        private float timeDelayHoldMovent;
        private bool isMoving = false;
        private float timeDelayMovement;
        private float startTime = 0;
        
        private UberButton currentSelectedButton;
        private int currentID = 0;

        public int CurrentID { get => currentID; set => currentID = value; }

        private UICharacterClassMenu classMenu;

        private void Start()
        {
            classMenu = GetComponent<UICharacterClassMenu>();
        }

        private void Update()
        {
            if (!classMenu.CanMove) return;

            if (classMenu.ButtonList.Count == 0) return;
            
            // The hold ramp runs even while a step is blocked, so holding keeps counting. Example:
            // holdTimeline 1, normal 0.3, hold 0.1; after 0.5 s held, progress is 0.5 and the
            // delay is 0.2. Releasing resets to the normal delay.
            if (Utilities.GetNavigationVector().y != 0)
            {
                if(startTime < holdTimeline)
                {
                    var progress = startTime / holdTimeline;
                    timeDelayMovement = Mathf.Lerp(timeDelayMovementNormal, timeDelayHoldMovent, progress);
                    startTime += Time.deltaTime;
                }
                else
                {
                    timeDelayMovement = timeDelayHoldMovent;
                }
            }
            else
            {
                startTime = 0;
                timeDelayMovement = timeDelayMovementNormal;
            }

            // Select below is also ignored while a step delay is running.
            if(isMoving) return;

            if (Utilities.GetNavigationVector().y != 0)
            {
                var panelViewerCurrentID = Utilities.GetNavigationVector().y;

                // Positive y moves to the previous index and negative y to the next, wrapping.
                // With 4 buttons, up from 0 gives 3 and down from 3 gives 0.
                if (panelViewerCurrentID > 0)
                {
                    var prevID = currentID - 1;
                    if (prevID < 0)
                        prevID = classMenu.ButtonList.Count - 1;

                    currentID = prevID;
                }
                else if (panelViewerCurrentID < 0)
                {
                    var nextID = currentID + 1;
                    if (nextID > classMenu.ButtonList.Count - 1)
                        nextID = 0;

                    currentID = nextID;
                }

                var nextBtn = contentContainer.GetChild(currentID).GetComponent<UberButton>();  
                SetButtonSelected(nextBtn); 
                StartCoroutine(DelayMove(timeDelayMovement));
            }

            if(UIGetInputRewired.Instance.GetButtonDown("Select"))
            {
                // Locked slots are not interactable, so Select on them does nothing.
                if (currentSelectedButton.IsInteractable)
                    currentSelectedButton.Button.onClick?.Invoke();
            }
        }

        /// <summary>
        /// The early return for the already selected button prevents repeated hover sounds and
        /// re-highlighting. currentID comes from IndexOf, so a button not in ButtonList yields -1.
        /// </summary>
        public void SetButtonSelected(UberButton btnSelected)
        {
            if(currentSelectedButton == btnSelected) return;

            if (currentSelectedButton)
            {
                HighlightButton(currentSelectedButton, false);
            }
            
            classMenu.PlaySoundHover();

            currentSelectedButton = btnSelected;
            currentID = classMenu.ButtonList.IndexOf(btnSelected);

            HighlightButton(currentSelectedButton, true);
        }

        private void HighlightButton(UberButton button, bool isHighlight)
        {
            var highlight = button.GetComponent<CustomHighlight>();
            if (isHighlight)
            {
                highlight.TransitionHover(1, .2f, tweenEase);
                // If this raises the menu's OnHighlight handler, that handler's SetButtonSelected
                // call returns at the equality check, since currentSelectedButton is already this
                // button.
                button.EmitOnHighlight();
            } 
            else
                highlight.TransitionHover(0, .2f, tweenEase);
        }

        private bool CheckIsInteractableButton(int id)
        {
            return contentContainer.GetChild(id).GetComponent<UberButton>().IsInteractable;
        }

        IEnumerator DelayMove(float timeDelay)
        {
            isMoving = true;
            yield return new WaitForSeconds(timeDelay);
            isMoving = false;
        }

        /// <summary>
        /// Disabling stops running coroutines, so DelayMove would never clear isMoving; without
        /// this reset, navigation would stay blocked after re-enabling.
        /// </summary>
        private void OnDisable()
        {
            if (isMoving)
                isMoving = false;
        }
    }
}
