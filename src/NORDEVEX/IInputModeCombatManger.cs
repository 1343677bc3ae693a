/*
 * Holds the current input mode and the gamepad aim axis, both readable and writable.
 */
using UnityEngine;

namespace NORDEVEX
{
    public interface IInputModeCombatManger
    {
        GameControlState InputMode {
            get;
            set;
        }
        Vector2 GamepadAimAxis
        {
            set;
            get;
        }
    }
}
