using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A difficulty's fixed wave content: staple and filler waves per level, elite counts per
    /// level, scripted events, and floor ranges that limit where an enemy may appear.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/StapleWaveTemplate")]
    public class StapleWaveTemplate : ScriptableObject
    {
        public List<StapleWave> waves = new List<StapleWave>();
        public List<StapleWave> fillerWaves = new List<StapleWave>();
        public List<EliteWave> eliteWaves = new List<EliteWave>();
        public List<ScriptedWaveDescription> scriptedWaveDescriptions = new List<ScriptedWaveDescription>();
        public List<EnemyFloorSelector> enemyFloorSelectors = new List<EnemyFloorSelector>();

        [Serializable]
        public class EliteWave
        {
            public int level;
            public int eliteCount;
        }

        /// <summary>
        /// The enemy is only picked for template waves on floors floorMin..floorMax.
        /// </summary>
        [Serializable]
        public class EnemyFloorSelector
        {
            public EnemyID enemyID;
            public int floorMin;
            public int floorMax;
        }
    }
}
