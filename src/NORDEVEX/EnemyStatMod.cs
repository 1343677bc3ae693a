using System;

namespace NORDEVEX
{
    /// <summary>
    /// Per-level stat modifiers used when scoring enemies for wave generation; 0 means unchanged,
    /// 0.5 means 50% more.
    /// </summary>
    [Serializable]
    public struct EnemyStatMod
    {
        public float healthMod;
        public float damageMod;
        public float speedMod;
    }
}
