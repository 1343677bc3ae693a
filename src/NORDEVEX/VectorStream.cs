using System;

namespace NORDEVEX
{
    /// <summary>
    /// A table of values read by index.
    /// </summary>
    [Serializable]
    public class VectorStream
    {
        public float[] stream = new float[0];
    }
}
