/*
 * Drives keyboard and gamepad navigation over the FlatFrameButton components below this object.
 * OnEnable collects the buttons and subscribes to each one's updateButtonID, so a button can also
 * move the current index itself, then selects the first button. Each Update reads the vertical
 * navigation axis, shortens the repeat delay while the axis is held, steps the selection with
 * wraparound and blocks further steps through the DelayMove coroutine. "Select" clicks the current
 * button, limited by a cooldown that also starts on enable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NORDEVEX.UI
{
    public class UISupportController : MonoBehaviour
    {
        [SerializeField] private float timeDelayMovementNormal = 0.2f;
        [SerializeField] private float holdTimeline = 0.5f;
        [SerializeField] private float timeDelayHoldMovement = 0.1f;
        [SerializeField] private float defaultFontSize = 48f;

        [SerializeField] private float fixedFontSize = 40f;
        [Header("font size")]
        [SerializeField] private bool isFixedFontsize;

        [Header("Time Delay Click Button When OnEnable")]
        [SerializeField] private float duration = 0.5f;
        private List<FlatFrameButton> _buttons = new List<FlatFrameButton>();
        private int currentID;

        private FlatFrameButton currentButton;
        private bool isMoving;
        private float timeDelayMovement;
        private float startTime;
        private float timeDelayClickButton;

        private void Update()
        {
            if (_buttons.Count == 0) return;

            if (Utilities.GetNavigationVector().y != 0)
            {
                // Held-input acceleration. With the defaults (normal 0.2, hold 0.1, holdTimeline
                // 0.5), holding for 0.25 s gives t = 0.5 and a delay of 0.15 s; from 0.5 s on the
                // delay stays at 0.1 s. Unscaled time keeps this working when timeScale is
                // changed.
                if (startTime < holdTimeline)
                {
                    float t = startTime / holdTimeline;
                    timeDelayMovement = Mathf.Lerp(timeDelayMovementNormal, timeDelayHoldMovement, t);
                    startTime += Time.unscaledDeltaTime;
                }
                else
                {
                    timeDelayMovement = timeDelayHoldMovement;
                }
            }
            else
            {
                startTime = 0;
                timeDelayMovement = timeDelayMovementNormal;
            }


            // While a DelayMove step is pending, the method returns here. This also skips Select
            // handling and the click cooldown countdown for that frame.
            if (isMoving == true) return;

            int verticalAmount = Utilities.GetNavigationVector().y;
            if (verticalAmount != 0)
            {
                // Positive y (up) moves to a lower index. For example, currentID 0 with y = 1
                // gives -1, which wraps to the last button, and stepping past the last wraps to 0.
                int index = currentID - verticalAmount;

                if (index < 0) index = _buttons.Count - 1;
                else if (index > _buttons.Count - 1) index = 0;

                SetCurrentID(_buttons[index]);
                StartCoroutine(DelayMove(timeDelayMovement));
            }

            if (UIGetInputRewired.Instance.GetButtonDown("Select") && timeDelayClickButton <= 0)
            {
                _buttons[currentID].EmitOnClick();
                // A click restarts the cooldown. A second Select within duration seconds is
                // ignored.
                timeDelayClickButton = duration;
            }


            if (timeDelayClickButton > 0) timeDelayClickButton -= Time.unscaledDeltaTime;

        }

        private void OnEnable()
        {
            Clear();
            FlatFrameButton[] buttonArr = GetComponentsInChildren<FlatFrameButton>();
            // With no child buttons, _buttons stays empty after Clear, and Update returns at its
            // first check.
            if (buttonArr.ToList().Count > 0)
            {
                _buttons = buttonArr.ToList();
                SetButtonFontSize();
                foreach (var button in _buttons)
                {
                    button.updateButtonID += SetCurrentID;
                }
                SetCurrentID(_buttons[0]);
            }

            // Starting the cooldown on enable means a Select press in the first duration seconds
            // does not click.
            timeDelayClickButton = duration;

        }

        private void SetButtonFontSize()
        {
            // Font sizes are only overridden when isFixedFontsize is set. Japanese and German get
            // fixedFontSize, and every other language gets defaultFontSize.
            if (!isFixedFontsize) return;

            string currentLanguage = I2.Loc.LocalizationManager.CurrentLanguage;

            foreach (var button in _buttons)
            {
                if (currentLanguage == "Japanese" || currentLanguage == "German")
                {
                    button.SetFontSizeText(fixedFontSize);
                }
                else
                {
                    button.SetFontSizeText(defaultFontSize);
                }
            }


        }

        private void OnDisable()
        {
            Clear();
            currentButton = null;
        }

        private void SetCurrentID(FlatFrameButton button)
        {
            if (_buttons.Count == 0) return;
            // Reselecting the current button does nothing. OnDisable nulls currentButton, so after
            // re-enabling, the first button is highlighted again. IndexOf yields -1 for a button
            // not in the list.
            if (button == currentButton) return;
            currentID = _buttons.IndexOf(button);
            currentButton = button;
            UpdateSelectedButton();
        }

        private void UpdateSelectedButton()
        {
            if (_buttons.Count == 0) return;

            // Exactly one index is marked selected and all others are cleared. If currentID is -1,
            // none is selected.
            for (int i = 0; i < _buttons.Count; i++)
            {
                if (i == currentID)
                {
                    _buttons[i].OnSelected(true);
                }
                else
                {
                    _buttons[i].OnSelected(false);
                }
            }
        }

        private IEnumerator DelayMove(float timeDelay)
        {
            isMoving = true;
            // Realtime wait, so the step lock ends even while timeScale is 0.
            yield return new WaitForSecondsRealtime(timeDelay);
            isMoving = false;
        }

        /// <summary>
        /// Leaves currentButton as it is. OnDisable clears that separately.
        /// </summary>
        public void Clear()
        {
            _buttons.Clear();
            currentID = -1;
            isMoving = false;
        }
    }
}
