using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// One status effect on an entity (a buffer element), acting through the StatusEffectSystem.
    /// duration counts down in the UCCleanSystem, which removes the effect, and its vfxEntity, when
    /// it runs out.
    /// </summary>
    public struct StatusEffectComponent : IBufferElementData
    {
        public StatusEffectID statusID;
        public bool isEnemy;
        public float duration;
        public float value;
        public Entity vfxEntity;
        /// <summary>Seconds to the effect's next damage tick; 0 ticks at once.</summary>
        public float tickTimer;
    }
}
