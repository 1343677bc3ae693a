using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// The entity an anchored item keeps aiming at while it exists.
    /// </summary>
    public struct LiveAimTarget
    {
        public Entity entity;
    }
}
