using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// The converted prop entity used for gold amounts from min to max (inclusive), and the scale
    /// it is shown at.
    /// </summary>
    public struct EntitySelector
    {
        public int min;
        public int max;
        public EntityPropID propID;
        public Entity entity;
        public float scale;
    }
}
