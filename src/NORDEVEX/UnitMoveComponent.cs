using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// Movement and life flags of an enemy unit, read by the UnitMoveSystem. die marks it for the
    /// UCCleanSystem, which removes it unless keepAlive is set; a unit with hasLifetime dies when
    /// lifetime runs out.
    /// </summary>
    public struct UnitMoveComponent : IComponentData
    {
        public EnemyID enemyID;
        /// <summary>Other units within this distance push the unit off at avoidanceSpeed.</summary>
        public float avoidanceDistance;
        public float avoidanceSpeed;
        /// <summary>How fast a knockback dies out, on top of UnitMoveSystem.KnockbackDampingBase.</summary>
        public float knockbackDamping;
        /// <summary>Speed the unit is pushed along knockbackDirection, damped each frame.</summary>
        public float knockbackForce;
        public float3 knockbackDirection;
        /// <summary>The unit does not walk (it still turns unless lockRotation).</summary>
        public bool isStationary;
        public bool lockRotation;

        public float3 chargeDirection;
        public bool charging;
        public float chargingForce;
        /// <summary>Set while a ChargeComponent is being run for this unit.</summary>
        public bool chargeSystem;

        public float hitDistance;
        /// <summary>Seconds the unit stands before it walks (its spawn animation's lead).</summary>
        public float hitTimer;
        public bool hasLifetime;
        public float lifetime;

        public bool isBoss;
        public bool isElite;
        public bool isBuffType;
        public bool isMarked;

        /// <summary>Factor on the SeekTarget speed, 1 when nothing changes it.</summary>
        public float speedMod;
        /// <summary>The level's speed factor, already in the SeekTarget speed; the unit's frames play at it.</summary>
        public float levelSpeedMod;

        public bool invulnerable;
        public bool untargetable;
        public bool keepAlive;
        public bool die;
    }
}
