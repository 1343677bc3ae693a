using System;

namespace NORDEVEX
{
    /// <summary>
    /// One set-bonus tier of an item tag: a power-up, and a second one when hasSecondary is set.
    /// </summary>
    [Serializable]
    public class PowerUpTuple
    {
        public Powerup powerup;
        public bool hasSecondary;
        public Powerup powerup2;
    }
}
