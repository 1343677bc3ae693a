using System;

namespace NORDEVEX
{
    /// <summary>
    /// Wander settings copied onto an enemy's SeekTarget: how far it roams, how close the hero must
    /// come before wandering starts, and how close before it breaks off to chase.
    /// </summary>
    [Serializable]
    public struct WanderingBehaviorConfig
    {
        public float wanderingRadius;
        public float wanderingActivationDistance;
        public float wanderingBreakDistance;
    }
}
