using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Stats of an enemy unit: health, damage, and what it drops when it dies.
    /// </summary>
    public struct UnitStatComponent : IComponentData
    {
        public EnemyID enemyID;
        public bool isBoss;
        public int experience;
        public int gold;
        public int material;
        public bool hasLoot;
        public bool relocate;
        public float attackSkillChance;
        public float health;
        public float maxHealth;
        public float damage;
        public float damageProjectile;
        public float damageMod;
        public bool discardExp;
        public float variantScale;
        /// <summary>Weapon instance of the last hit taken (0 for none), credited with the kill.</summary>
        public int lastHitInstanceID;
    }
}
