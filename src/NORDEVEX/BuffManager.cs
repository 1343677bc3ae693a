using System;

namespace NORDEVEX
{
    /// <summary>
    /// Modifiers on the hero, one value per buff, 0 when none is applied. DamageTaken scales the
    /// damage the hero receives: 0.25 means 25% more, -0.5 half.
    /// </summary>
    public class BuffManager
    {
        public enum BuffID
        {
            DamageTaken = 0,
        }

        private readonly float[] _values = new float[Enum.GetValues(typeof(BuffID)).Length];

        public float this[BuffID buffID]
        {
            get => _values[(int)buffID];
            set => _values[(int)buffID] = value;
        }
    }
}
