using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Trap settings by id, and how many traps each level places.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/TrapDataManifest")]
    public class TrapDataManifest : ScriptableObject
    {
        public List<TrapData> trapList = new List<TrapData>();
        /// <summary>
        /// Trap count of level i at index i; levels past the end use the last entry.
        /// </summary>
        [SerializeField] private List<int> trapCountByLevel = new List<int>();

        /// <summary>
        /// The first entry with this id, or null when there is none.
        /// </summary>
        public TrapData GetData(TrapID trapID)
        {
            return trapList.Find(x => x.trapID == trapID);
        }

        /// <summary>
        /// The prefab that damages enemies, or null.
        /// </summary>
        public GameObject GetEnemyAttackPrefab(TrapID trapID)
        {
            TrapData data = GetData(trapID);
            return data != null ? data.enemyAttackPrefab : null;
        }

        /// <summary>
        /// The prefab that damages the hero, or null.
        /// </summary>
        public GameObject GetPlayerAttackPrefab(TrapID trapID)
        {
            TrapData data = GetData(trapID);
            return data != null ? data.playerAttackPrefab : null;
        }

        public int GetTrapCount(int level)
        {
            if (trapCountByLevel == null || trapCountByLevel.Count == 0 || level < 0)
            {
                return 0;
            }
            return trapCountByLevel[Mathf.Min(level, trapCountByLevel.Count - 1)];
        }

        /// <summary>
        /// Damages grow with the level: x per level (counted from 1) plus y.
        /// </summary>
        [Serializable]
        public class TrapData
        {
            public TrapID trapID;
            public GameObject enemyAttackPrefab;
            public GameObject playerAttackPrefab;
            public Vector2 damageToEnemy;
            public Vector2 damageToHero;
            /// <summary>
            /// Box size of the area that damages enemies.
            /// </summary>
            public Vector3 areaOfEnemyDamage;
            public float radiusOfHeroDamage;
            public float posYOffsetWhenSpawn;
            /// <summary>
            /// Whether a placed trap delays its first action by a random time up to randomTime.
            /// </summary>
            public bool randomTimeStart;
            public float randomTime;
            public float cooldown;
            public float actionTime;
        }
    }
}
