using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// Damage the enemy side deals to the hero, cast by the CastingSystem when the hero is within
    /// radius; it hits once. A projectile with a velocity flies, and one with homing turns toward
    /// the hero.
    /// </summary>
    public struct EnemyProjectileComponent : IComponentData
    {
        public float damage;
        public float radius;
        public DamageShape damageShape;
        public float3 velocity;
        public bool homing;
        public bool hasHit;
    }
}
