using System;

namespace NORDEVEX
{
    /// <summary>
    /// Tuning of the poison clouds left by poison kills: life, proc, placement height and the
    /// distance under which a new cloud merges into an old one.
    /// </summary>
    [Serializable]
    public struct PoisonCloudData
    {
        public DynamicPowerUpResolver dynamicPowerUpResolver;
        public float lifeTime;
        public float chance;
        public float slowValue;
        public float duration;
        public float procDuration;
        public float damageBase;
        public float yPosition;
        public float maxDistanceMergeCloud;
    }
}
