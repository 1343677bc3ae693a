using System;

namespace NORDEVEX
{
    /// <summary>
    /// A power-up that lasts a number of floors; the character lowers duration at each floor load.
    /// </summary>
    [Serializable]
    public struct TemporalPowerup
    {
        public Powerup powerup;
        public int duration;
    }
}
