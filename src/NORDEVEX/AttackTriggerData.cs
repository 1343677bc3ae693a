using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// What a melee attack hands to its behavior when a trigger fires.
    /// </summary>
    public struct AttackTriggerData
    {
        public Vector3 attackPosition;
        public Vector3 attackDirection;
        public Quaternion slashRotation;
    }
}
