/*
 * Each frame, reads both Rewired sticks to decide whether the player is on a gamepad or on mouse
 * and keyboard, records that mode and a shaped right-stick aim vector on the character manager,
 * and places a UI cursor around the hero's screen position. Start runs Init before any Update.
 * Init creates the cursor and resolves the character manager, which Update dereferences every
 * frame. Update does nothing until the character is initialized, does nothing while the cursor
 * manager reports UseUIGame, and hides the cursor whenever the state machine is not in GameState.
 */
using NORDEVEX.FSM;
using NORDEVEX.UI;
using Unity.Mathematics;
using UnityEngine;
using Rewired;

namespace NORDEVEX
{
    public class AimController : MonoBehaviour
    {
        [SerializeField] private UICursor cursorPrefab;
        [SerializeField] private Transform parentTf;
        /// <summary>
        /// Converts the aim vector into a screen-space offset. Because it is added to a
        /// WorldToScreenPoint result, it is measured in pixels.
        /// </summary>
        [SerializeField] private float distance;
        private UICursor cursor;
        private IInputModeCombatManger _inputMode;
        private CharacterManager characterManager;

        private ICursorManager _cursorManager;

        private void Start()
        {
            Init();
        }

        void Init()
        {
            // The cursor is created only once and starts inactive. Later visibility is left to the
            // ShowCursor and HideCursor calls in Update.
            if (cursor == null)
            {
                cursor = Instantiate(cursorPrefab, parentTf);
                cursor.SetActiveCursor(false);
            }

            characterManager = FindObjectOfType<CharacterManager>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<CursorManager>();
            // The character manager also acts as the input-mode sink, so the InputMode and
            // GamepadAimAxis writes below change state on that same object.
            _inputMode = characterManager;
        }
        private void Update()
        {
            if (!characterManager.IsCharacterInitialized) return;
            if (_cursorManager.UseUIGame) return;
            if (GameStateMachine.Instance.CurrentStateID != StateID.GameState)
            {
                cursor.gameObject.SetActive(false);
                return;
            }

            float invertY = UIGetInputRewired.Instance.GetAxis("Right Vertical");
            float x = UIGetInputRewired.Instance.GetAxis("Right Horizontal");
            
            float invertY_left = UIGetInputRewired.Instance.GetAxis("Left Vertical");
            float x_left = UIGetInputRewired.Instance.GetAxis("Left Horizontal");
            // Movement on either stick counts only if Rewired's last active controller is a
            // joystick. The left stick can switch the mode, but the aim vector below is built from
            // the right stick only.
            if ((x != 0 || invertY != 0 || invertY_left != 0 || x_left != 0) 
                && UIGetInputRewired.Instance.LastActiveControllerType() == ControllerType.Joystick)
            {
                if (characterManager.IsTwinStickMode)
                {
                    cursor.ShowCursor();
                }
                else
                {
                    cursor.HideCursor(false);
                }
                
                _inputMode.InputMode = GameControlState.Gamepad;

                Vector2 gamepadInput = new Vector2(x, invertY);

                float gx = gamepadInput.x;
                float gy = gamepadInput.y;

                // Squares each component while keeping its sign, then divides by the vector
                // length. For example, (1, 0) stays (1, 0), while (0.5, 0.5) has length 0.707 and
                // becomes (0.354, 0.354). The length check avoids dividing by zero when only the
                // left stick moved.
                float length = Mathf.Sqrt(gx * gx + gy * gy);
                if (length > 0f)
                {
                    gx = gx * Mathf.Abs(gx) / length;
                    gy = gy * Mathf.Abs(gy) / length;
                }

                gamepadInput = new Vector2(gx, gy);
                
                if (gamepadInput != Vector2.zero)
                {
                    _inputMode.GamepadAimAxis = gamepadInput;
                }
                else
                {
                    _inputMode.GamepadAimAxis = Vector2.zero;
                }

            }
            else if ((UIGetInputRewired.Instance.LastActiveControllerType() == ControllerType.Keyboard ||
                      (Input.GetAxisRaw("Mouse X") != 0 && Input.GetAxisRaw("Mouse Y") != 0)))
            {
                _inputMode.InputMode = GameControlState.MouseKeyboard;

                cursor.HideCursor(true);
            }

            if (!cursor.gameObject.activeSelf) return;

            Vector3 heroPosition = characterManager.HeroPosition.ToPinnedY();
            // The cursor is positioned only when CurrentAimingTarget.y is exactly zero. Otherwise
            // it keeps its last position as far as this method is concerned.
            if (characterManager.CurrentAimingTarget.y == 0)
            {
                Vector2 screenPos = Camera.main.WorldToScreenPoint(heroPosition);
                // Offsets the hero's screen point by the aim vector scaled by distance. For
                // example, an aim of (0.354, 0.354) with distance 200 moves the cursor about 71
                // pixels right and 71 pixels up.
                cursor.OnScreenPositionChanged(screenPos + _inputMode.GamepadAimAxis * distance);
            }
        }
    }
}
