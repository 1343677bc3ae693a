using System;

namespace NORDEVEX
{
    /// <summary>
    /// One life-stealing hit, collected in a set per frame; equal when it comes from the same item
    /// instance.
    /// </summary>
    public struct LifeStealData : IEquatable<LifeStealData>
    {
        public int instanceID;

        public bool Equals(LifeStealData other)
        {
            return instanceID == other.instanceID;
        }

        public override bool Equals(object obj)
        {
            return obj is LifeStealData other && Equals(other);
        }

        public override int GetHashCode()
        {
            return instanceID;
        }
    }
}
