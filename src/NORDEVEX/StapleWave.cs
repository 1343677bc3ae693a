using System;

namespace NORDEVEX
{
    /// <summary>
    /// A wave a difficulty always adds on one level. Its enemy is either enemyID or, with
    /// useMetaType, a random enemy of enemyMetaType at tier enemyTier. bucketValue is its share of
    /// the level's power budget, taken out of the budget when bucketMode is power.
    /// </summary>
    [Serializable]
    public class StapleWave
    {
        public int level;
        public bool useMetaType;
        public EnemyID enemyID;
        public EnemyMetaType enemyMetaType;
        public int enemyTier;
        public SpawnMode spawnMode;
        public SpawnLocationMode spawnLocationMode;
        public BucketMode bucketMode;
        public float bucketValue;
    }
}
