// Stand-in for Rewired.Controller and Joystick: an input device and its kind (no device is ever attached).
using System;

namespace Rewired
{
    public abstract class Controller
    {
        public abstract ControllerType type { get; }
    }

    public sealed class Joystick : Controller
    {
        public override ControllerType type => ControllerType.Joystick;

        public Guid hardwareTypeGuid { get; }
    }
}
