using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    /// <summary>
    /// A wave of a level: the enemy configs it releases, starting at timeStart seconds shifted by
    /// a random offset within ±timeJitter.
    /// </summary>
    [Serializable]
    public class WaveConfig
    {
        public string note;
        public float timeStart;
        public float timeJitter;
        public List<EnemyConfig> enemyConfigs = new List<EnemyConfig>();
    }
}
