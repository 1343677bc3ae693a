using System;

namespace NORDEVEX
{
    /// <summary>
    /// Settings of one breakable drop type, found in EntityPropManifest by type.
    /// </summary>
    [Serializable]
    public struct BreakablePropID
    {
        public BreakableEntityType type;
        /// <summary>
        /// Distance from which the dropped pickup is pulled toward the hero.
        /// </summary>
        public float attractDistance;
        /// <summary>
        /// The prop (of EntityPropManifest) that a drop of this type spawns.
        /// </summary>
        public EntityPropID propID;
    }
}
