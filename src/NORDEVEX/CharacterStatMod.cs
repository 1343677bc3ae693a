using System.Collections.Generic;

namespace NORDEVEX
{
    /// <summary>
    /// How effective power-up gains are for each stat. An entry of -0.5 halves the gains of that
    /// stat and 0.25 adds a quarter; entries for the same stat add up. Losses are not scaled.
    /// </summary>
    public class CharacterStatMod
    {
        private readonly Dictionary<PowerUpStatID, float> _modifiers = new Dictionary<PowerUpStatID, float>();

        public void Add(PowerUpStatID powerUpStatID, float value)
        {
            _modifiers.TryGetValue(powerUpStatID, out var current);
            _modifiers[powerUpStatID] = current + value;
        }

        /// <summary>
        /// The factor applied to gains of the stat; 1 when no entry exists, never below 0.
        /// </summary>
        public float GetMultiplier(PowerUpStatID powerUpStatID)
        {
            if (_modifiers.TryGetValue(powerUpStatID, out var value))
            {
                return value < -1f ? 0f : 1f + value;
            }

            return 1f;
        }

        /// <summary>
        /// The amount actually gained from a power-up of the given value.
        /// </summary>
        public float Apply(PowerUpStatID powerUpStatID, float value)
        {
            return value > 0f ? value * GetMultiplier(powerUpStatID) : value;
        }
    }
}
