// Stand-in for Rewired.Player: a player's actions; there is no device, so a button is down and an axis off 0 only in a frame that the start or a test feeds it, and a controller is last active only when fed as such.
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

        /// <summary>True in a frame in which a button was fed.</summary>
        public bool GetAnyButton() => _buttonsDown.Count > 0;

        public bool GetAnyNegativeButton() => false;

        public float GetAxis(string actionName) => _axes.TryGetValue(actionName, out var value) ? value : 0f;

        public float GetAxisRaw(string actionName) => GetAxis(actionName);

        /// <summary>The player's controllers: none is attached and none was last active until one is fed with UseController.</summary>
        public sealed class ControllerHelper
        {
            private readonly List<Joystick> _joysticks = new List<Joystick>();
            private Controller _lastActive;

            public IList<Joystick> Joysticks => _joysticks;

            public Controller GetLastActiveController() => _lastActive;

            /// <summary>Stand-in only, the input fed: the player last used a controller of this type (a joystick of this
            /// hardware type is attached first if none is); it stays the last active one until another is used.</summary>
            public void UseController(ControllerType type, System.Guid hardwareTypeGuid = default)
            {
                if (type != ControllerType.Joystick)
                {
                    _lastActive = new OtherController(type);
                    return;
                }
                var joystick = _joysticks.Find(j => j.hardwareTypeGuid == hardwareTypeGuid);
                if (joystick == null)
                {
                    joystick = new Joystick(hardwareTypeGuid);
                    _joysticks.Add(joystick);
                }
                _lastActive = joystick;
            }
        }
    }
}
