using System;

namespace NORDEVEX
{
    /// <summary>
    /// The weight of picking one data set for a room.
    /// </summary>
    [Serializable]
    public struct DataSetChance
    {
        public int setID;
        public int chance;
    }
}
