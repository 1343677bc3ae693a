using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// Movement and life flags of an enemy unit. die marks it for the UCCleanSystem, which removes
    /// it unless keepAlive is set; a unit with hasLifetime dies when lifetime runs out.
    /// </summary>
    public struct UnitMoveComponent : IComponentData
    {
        public EnemyID enemyID;
        public float avoidanceDistance;
        public float avoidanceSpeed;
        public float knockbackDamping;
        public float knockbackForce;
        public bool isStationary;
        public bool lockRotation;

        public float3 chargeDirection;
        public bool charging;
        public float chargingForce;
        /// <summary>Set while a ChargeComponent is being run for this unit.</summary>
        public bool chargeSystem;

        public float hitDistance;
        public float hitTimer;
        public bool hasLifetime;
        public float lifetime;

        public bool isBoss;
        public bool isElite;
        public bool isBuffType;
        public bool isMarked;

        public float speedMod;
        public float levelSpeedMod;

        public bool invulnerable;
        public bool untargetable;
        public bool keepAlive;
        public bool die;
    }
}
