// Stand-in for Rewired.Player: a player's actions; there is no device, so no button is pressed and every axis rests at 0.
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

        public bool GetButtonDown(string actionName) => false;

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
