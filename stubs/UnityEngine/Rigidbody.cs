// Stand-in for UnityEngine.Rigidbody: keeps its settings; nothing is simulated.
using System;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        [field: SerializeField] public bool useGravity { get; set; } = true;

        [field: SerializeField] public RigidbodyConstraints constraints { get; set; }
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezeAll = 126
    }
}
