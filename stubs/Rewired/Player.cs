// Stand-in for Rewired.Player: a player's actions; there is no device, so a button is down and an axis off 0 only in a frame that the start or a test feeds it.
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

        private readonly Dictionary<string, float> _axes = new Dictionary<string, float>();

        /// <summary>Stand-in only, the input fed for a frame: the action's axis holds the value in the next frame and rests at 0 after it.</summary>
        public void SetAxis(string actionName, float value) => _axes[actionName] = value;

        internal void ReleaseButtons()
        {
            _buttonsDown.Clear();
            _axes.Clear();
        }

        public bool GetAnyButton() => false;

        public bool GetAnyNegativeButton() => false;

        public float GetAxis(string actionName) => _axes.TryGetValue(actionName, out var value) ? value : 0f;

        public float GetAxisRaw(string actionName) => GetAxis(actionName);

        /// <summary>The player's controllers: none is attached, so none was last active and the joystick list is empty.</summary>
        public sealed class ControllerHelper
        {
            private readonly List<Joystick> _joysticks = new List<Joystick>();

            public IList<Joystick> Joysticks => _joysticks;

            public Controller GetLastActiveController() => null;
        }
    }
}
