using System;

namespace NORDEVEX
{
    /// <summary>
    /// One runtime bonus value for a stat, tagged with the source that set it.
    /// </summary>
    [Serializable]
    public struct PowerUpRuntimeData
    {
        public BonusPowerUpRuntimeType bonusPowerUpRuntimeType;
        public float value;
    }
}
