using System;

namespace NORDEVEX
{
    /// <summary>
    /// A routine entry of an item: the routine and the amount it is run with.
    /// </summary>
    [Serializable]
    public class ParameterizedRoutine
    {
        public NodeRoutine routine;
        public float value;
    }
}
