using System;

namespace NORDEVEX
{
    /// <summary>
    /// Saved meta progress across runs: the two meta currencies.
    /// </summary>
    [Serializable]
    public class GlobalGameData
    {
        public int material1;
        public int material2;
    }
}
