using System;

namespace NORDEVEX
{
    /// <summary>
    /// A point in a melee attack at which the weapon's behavior is called (for example to spawn a
    /// projectile). Each trigger fires once per attack.
    /// </summary>
    [Serializable]
    public class AttackTrigger
    {
        public enum AttackTriggerMode
        {
            /// <summary>Fires when the attack's normalized time reaches triggerNormalizedValue.</summary>
            Time
        }

        public AttackTriggerMode triggerMode;
        public float triggerNormalizedValue;
    }
}
