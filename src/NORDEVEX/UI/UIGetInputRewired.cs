/*
 * Wraps the Rewired player used for UI input behind a static instance. Every query returns false
 * or 0 while StopInput is set, and otherwise forwards to that player.
 */
using Rewired;
using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// Runs Awake early so Instance is set before scripts with the default execution order read it.
    /// </summary>
    [DefaultExecutionOrder(-102)]
    public class UIGetInputRewired : MonoBehaviour
    {
        public static UIGetInputRewired Instance;

        private int playerId = 0;
        private Rewired.Player playerUI;

        private bool _stopInput;

        private void Awake()
        {
            Debug.Log("UIGetInputRewired Awake");
            // Only the first instance registers; later ones leave Instance unchanged.
            if (Instance == null)
            {
                Instance = this;
            }
        }

        /// <summary>
        /// Null until Start fetches player playerId (0) from ReInput, so calls made before Start
        /// have no player to read.
        /// </summary>
        public Rewired.Player PlayerUI => playerUI;


        public bool StopInput
        {
            get => _stopInput;
            set => _stopInput = value;
        }

        public Rewired.ControllerType LastActiveControllerType()
        {
            Controller controller = playerUI.controllers.GetLastActiveController();
            // With no controller used yet, reports Keyboard.
            return controller == null ? ControllerType.Keyboard : controller.type;
        }

        public string GetHardwareTypeGuid()
        {
            // Any non-keyboard type reads the first joystick's GUID. A mouse or custom controller
            // as the last active device still indexes Joysticks[0] when a joystick is connected.
            return LastActiveControllerType() == ControllerType.Keyboard || playerUI.controllers.Joysticks.Count == 0 ? ControllerType.Keyboard.ToString() : playerUI.controllers.Joysticks[0].hardwareTypeGuid.ToString();
        }

        private void Start()
        {
            playerUI = ReInput.players.GetPlayer(playerId);
        }

        public bool GetButtonDown(string actionName)
        {
            if (StopInput)
                return false;
            return playerUI.GetButtonDown(actionName);
        }

        public float GetAxis(string actionName)
        {
            if (StopInput)
                return 0;
            return playerUI.GetAxis(actionName);
        }

        public bool GetAnyButton()
        {
            if (StopInput)
                return false;
            return playerUI.GetAnyButton();
        }

        public bool GetAnyNegativeButton()
        {
            if (StopInput)
                return false;
            return playerUI.GetAnyNegativeButton();
        }

        public float GetAxisRaw(string actionName)
        {
            if (StopInput)
                return 0;
            return playerUI.GetAxisRaw(actionName);
        }
    }
}
