using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A point around the hero where a weapon's model hangs. Implemented by MountingSlot.
    /// </summary>
    public interface IMountingSlot
    {
        bool IsFree { get; }
        Transform Transform { get; }
        Transform ItemTransform { get; }
        InstancedItem InstancedItem { get; }
    }
}
