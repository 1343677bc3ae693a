using System;

namespace NORDEVEX
{
    /// <summary>
    /// Height rule for an attack's target point: with enableYPinning the target is put at
    /// pinYPosition.
    /// </summary>
    [Serializable]
    public struct TargetingConfiguration
    {
        public bool enableYPinning;
        public float pinYPosition;
    }
}
