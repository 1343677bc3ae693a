using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace NORDEVEX
{
    /// <summary>
    /// One enemy type: identity, base stats, rewards, movement and look, and its place in wave
    /// generation (metaType, metaTier and the score one unit is worth).
    /// </summary>
    [CreateAssetMenu(menuName = "Database/EnemyData")]
    public class EnemyData : ScriptableObject
    {
        [Header("Identity")]
        public EnemyID enemyID;
        public string enemyName;
        public bool isBoss;
        public bool isElite;
        /// <summary>
        /// Boss controller prefab, preloaded for bosses.
        /// </summary>
        public AssetReference controllerObjectRef;
        /// <summary>
        /// Spawn indicator of this enemy; when null the spawner's shared indicator is used.
        /// </summary>
        public GameObject indicatorPrefab;
        public FrameAnimationData animationData;

        [Header("Wave generation")]
        public EnemyMetaType metaType;
        /// <summary>
        /// Tier 0 to 4.
        /// </summary>
        public int metaTier;
        /// <summary>
        /// Power one unit is worth before the level's stat modifiers.
        /// </summary>
        public float score = 1f;

        [Header("Stats")]
        public float maxHealth;
        public float damage;
        public float damageProjectile;
        public float speed;
        public float attackSkillChance;
        public float hitDistance;
        public float knockbackResist;
        public float avoidanceDistance;
        public float avoidanceSpeed;

        [Header("Rewards")]
        public ExpRange exp;
        public GoldDrop gold;
        public bool discardExp;

        [Header("Movement")]
        public WanderingBehavior wanderingBehavior;
        public WanderingBehaviorConfig wanderingBehaviorConfig;
        public KeepDistanceBehavior keepDistanceBehavior;
        public float keepDistance;
        public bool enableDirectionOffset;
        /// <summary>
        /// Degrees; the heading is offset by a random angle within ±directionOffset.
        /// </summary>
        public float directionOffset;
        public float directionOffsetDampingDistance;

        [Header("Buff domain")]
        public bool isBuffType;
        public BuffDomainType buffDomainType;
        public float buffDomainRange;

        [Header("Look")]
        public bool fixedDisplayFrame;
        public bool enableSizeVariants;
        public Vector2 sizeVariantRange = Vector2.one;

        /// <summary>
        /// Power of one unit under the level's modifiers: the base score scaled by the health,
        /// damage and speed modifiers, e.g. score 4 with +50% health is 6.
        /// </summary>
        public float CalcScore(EnemyStatMod statMod)
        {
            return score * (1f + statMod.healthMod) * (1f + statMod.damageMod) * (1f + statMod.speedMod);
        }

        [Serializable]
        public struct ExpRange
        {
            public int minExp;
            public int maxExp;
        }

        [Serializable]
        public struct IntRange
        {
            public int min;
            public int max;
        }

        /// <summary>
        /// Gold drops with chance (0..1) and is rolled in range.
        /// </summary>
        [Serializable]
        public struct GoldDrop
        {
            public float chance;
            public IntRange range;
        }
    }
}
