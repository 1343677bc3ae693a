using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A scripted event wave: on levels levelSelector.x..y it occurs with occurenceChance (0..1)
    /// and takes powerDraw (0..1) of the level's whole power budget for scriptedEnemy.
    /// </summary>
    [Serializable]
    public class ScriptedWaveDescription
    {
        public EnemyID scriptedEnemy;
        public Vector2Int levelSelector;
        public float occurenceChance;
        public float powerDraw;
        public bool randomSpawnMode;
        public SpawnMode spawnMode;
        public bool randomSpawnLocationMode;
        public SpawnLocationMode spawnLocationMode;
    }
}
