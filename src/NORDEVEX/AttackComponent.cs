using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// A hit the hero's side deals to enemies, cast by the CastingSystem onto every enemy within
    /// radius of the entity. It hits each enemy once unless multihit (then once a second); it is
    /// spent (hits no more) after passthroughCount enemies unless alwayPassthrough.
    /// </summary>
    public struct AttackComponent : IComponentData
    {
        public ItemID weapon;
        public int itemInstanceID;
        public ImpactType impactType;
        public float damage;
        /// <summary>Chance (0 to 1) that a hit is critical, dealing damage times critModifier.</summary>
        public float critChance;
        public float critModifier;
        /// <summary>Chance (0 to 1) that a hit steals life for the hero.</summary>
        public float lifeStealChance;
        public float force;
        /// <summary>Point enemies are pushed away from.</summary>
        public float3 forceOrigin;
        /// <summary>Hit radius; 0 reads as 1, the stand-in conversion carrying no collider size.</summary>
        public float radius;
        public bool alwayPassthrough;
        public int passthroughCount;
        /// <summary>
        /// Change of the damage for each enemy the attack has passed through, as a share: -0.5
        /// halves it each time.
        /// </summary>
        public float pierceDamageReduce;
        /// <summary>Set when the attack was spawned by code rather than by a weapon.</summary>
        public bool manually;
        /// <summary>When set, a hit for 0 damage is not a hit.</summary>
        public bool noDamageNoHit;
        public ProcData procData;
        public float duration;
        public bool multihit;

        public int hitCount;
        public float hitTimer;
        public bool spent;
    }
}
