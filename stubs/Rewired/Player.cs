// Stand-in for Rewired.Player: a player's actions; there is no device, so a button is down only in a frame that the start or a test feeds it, and every axis rests at 0.
using System.Collections.Generic;

namespace Rewired
{
    public sealed class Player
    {
        internal Player(int id)
        {
            this.id = id;
            controllers = new ControllerHelper();
        }

        public int id { get; }

        public ControllerHelper controllers { get; }

        private readonly HashSet<string> _buttonsDown = new HashSet<string>();

        public bool GetButtonDown(string actionName) => _buttonsDown.Contains(actionName);

        /// <summary>Stand-in only, the input fed for a frame: the action's button goes down in the next frame and is up again after it.</summary>
        public void PressButton(string actionName) => _buttonsDown.Add(actionName);

        internal void ReleaseButtons() => _buttonsDown.Clear();

        public bool GetAnyButton() => false;

        public bool GetAnyNegativeButton() => false;

        public float GetAxis(string actionName) => 0f;

        public float GetAxisRaw(string actionName) => 0f;

        /// <summary>The player's controllers: none is attached, so none was last active and the joystick list is empty.</summary>
        public sealed class ControllerHelper
        {
            private readonly List<Joystick> _joysticks = new List<Joystick>();

            public IList<Joystick> Joysticks => _joysticks;

            public Controller GetLastActiveController() => null;
        }
    }
}
