using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// One status effect on an entity (a buffer element). duration counts down in the
    /// UCCleanSystem, which removes the effect, and its vfxEntity, when it runs out.
    /// </summary>
    public struct StatusEffectComponent : IBufferElementData
    {
        public StatusEffectID statusID;
        public bool isEnemy;
        public float duration;
        public float value;
        public Entity vfxEntity;
    }
}
