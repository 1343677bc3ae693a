// Stand-in for Rewired.ControllerType: the kinds of device the game tells apart.
namespace Rewired
{
    public enum ControllerType
    {
        Keyboard,
        Mouse,
        Joystick,
        Custom
    }
}
