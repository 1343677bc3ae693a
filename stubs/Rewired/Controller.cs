// Stand-in for Rewired.Controller, Joystick and Keyboard: an input device and its kind (attached only when a test or the start feeds one).
using System;

namespace Rewired
{
    public abstract class Controller
    {
        public abstract ControllerType type { get; }
    }

    public sealed class Joystick : Controller
    {
        internal Joystick(Guid hardwareTypeGuid) => this.hardwareTypeGuid = hardwareTypeGuid;

        public override ControllerType type => ControllerType.Joystick;

        public Guid hardwareTypeGuid { get; }
    }

    /// <summary>A controller that is not a joystick: the keyboard, the mouse or a custom one.</summary>
    internal sealed class OtherController : Controller
    {
        private readonly ControllerType _type;

        internal OtherController(ControllerType type) => _type = type;

        public override ControllerType type => _type;
    }
}
