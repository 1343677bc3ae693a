using System;

namespace NORDEVEX
{
    /// <summary>
    /// The noise a prop set is scattered by: the size of the gradient table, the scale a cell
    /// position is sampled at, and the noise value (0..1) from which a cell takes a prop.
    /// </summary>
    [Serializable]
    public struct NoiseSetting
    {
        public int tableSize;
        public float scale;
        public float threshold;
    }
}
