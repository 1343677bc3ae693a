using System;

namespace NORDEVEX
{
    /// <summary>
    /// One row of the stat panel: the stat field it shows (key), the power-up stat its bonuses
    /// come from, and whether its description has no positive/negative variants.
    /// </summary>
    [Serializable]
    public struct StructStatValue
    {
        public string key;
        public PowerUpStatID statID;
        public bool haveOneDescription;
    }
}
