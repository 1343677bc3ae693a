/*
 * Throttles vertical D-pad or navigation input while a dropdown's list items have focus, and moves
 * the selection up or down through UISettingsDropdown.NavigateDropdown. It only acts when the
 * left-stick vertical axis is idle, the settings controller reports element control, and the
 * selected object is a Toggle. Holding one direction gives one step, a pause of repeatDelay, then
 * steps at inputActionsPerSecond. That pacing is tracked across frames in consecutiveMoveCount,
 * prevActionTime and lastMoveVector.
 */
using NORDEVEX;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
    public class UISettingsDropdownController : MonoBehaviour
    {
        [SerializeField] private float repeatDelay = 0.5f;
        [SerializeField] private float inputActionsPerSecond = 10f;
        private UISettingsDropdown uISettingsDropdown;
        private IUISettingsController _settingsController;
        private int consecutiveMoveCount = 0;
        Vector2 lastMoveVector;
        private float prevActionTime = 0;
        bool isMove = false;

        private void Start()
        {
            uISettingsDropdown = GetComponentInParent<UISettingsDropdown>();
            _settingsController = CoreLifetimeScope.SharedContainer.Resolve<IUISettingsController>();
        }

        void Update()
        {
            if (EventSystem.current == null)
                return;

            MoveDropdownListDPad();
        }

        private void MoveDropdownListDPad()
        {
            if (UIGetInputRewired.Instance.GetAxisRaw("Left Vertical") != 0)
            {
                return;
            }

            if (EventSystem.current.currentSelectedGameObject == null)
            {
                return;
            }

            if (_settingsController.IsControlElement == true)
            {
                var toggle = EventSystem.current.currentSelectedGameObject.GetComponent<Toggle>();

                if (toggle == null)
                {
                    return;
                }

                // Unscaled time keeps the pacing working when Time.timeScale is 0, for example in
                // a paused menu.
                float timeNow = Time.unscaledTime;

                Vector2 vector = Utilities.GetNavigationVector();

                // A neutral input resets the repeat count, so the next press counts as a fresh
                // first step.
                if (Mathf.Approximately(vector.x, 0f) && Mathf.Approximately(vector.y, 0f))
                {
                    consecutiveMoveCount = 0;
                    return;
                }

                // A positive dot product means the input points roughly the same way as the last
                // step, so it counts as a held repeat.
                bool moveRepeatedly = Vector2.Dot(vector, lastMoveVector) > 0;

                // The second step of a hold waits repeatDelay (0.5 s by default). Other steps wait
                // 1 / inputActionsPerSecond (0.1 s at 10 per second). So holding down steps at 0,
                // then about 0.5 s, then every 0.1 s.
                if (moveRepeatedly && consecutiveMoveCount == 1)
                {
                    if (timeNow <= prevActionTime + repeatDelay)
                        return;
                }
                else
                {
                    if (timeNow <= prevActionTime + 1f / inputActionsPerSecond)
                        return;
                }

                if (vector != Vector2.zero)
                {
                    // Only the vertical part of the input moves the selection; a purely horizontal
                    // input still updates the timing state below.
                    if (vector.y != 0)
                    {
                        switch (SelectMoveDir(vector.y))
                        {

                            case MoveDirection.Up:

                                uISettingsDropdown.NavigateDropdown(toggle.FindSelectableOnUp());
                                break;

                            case MoveDirection.Down:

                                uISettingsDropdown.NavigateDropdown(toggle.FindSelectableOnDown());
                                break;
                        }
                    }

                    // A change of direction restarts the count at 1, so the next step in the new
                    // direction pays the repeatDelay pause.
                    if (!moveRepeatedly)
                        consecutiveMoveCount = 0;

                    consecutiveMoveCount++;
                    prevActionTime = timeNow;
                    lastMoveVector = vector;
                    isMove = false;
                }
                else
                {
                    consecutiveMoveCount = 0;
                }
            }
        }

        /// <summary>
        /// Maps the sign of the vertical input to a direction: positive is Up, negative is Down,
        /// and exactly zero is None.
        /// </summary>
        private MoveDirection SelectMoveDir(float ver)
        {
            if (ver == 0)
                return MoveDirection.None;
            else if (ver > 0)
                return MoveDirection.Up;
            else
                return MoveDirection.Down;
        }
    }
}
