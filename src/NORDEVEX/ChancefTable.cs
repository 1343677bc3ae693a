using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    /// <summary>
    /// Weighted random table with float weights. Each added value takes a slice of the weight
    /// line as long as its chance; entries with no weight are left out. A roll within the total
    /// weight always picks a value; TryRoll rolls within a fixed range (1 by default), so the
    /// part beyond the total weight picks nothing.
    /// </summary>
    public class ChancefTable<T>
    {
        /// <summary>
        /// One slice: value is picked for rolls below range (the running total of the weights
        /// up to and including this entry) and at or above the previous slice's range.
        /// </summary>
        [Serializable]
        public class ChanceRange
        {
            public float range;
            public T value;
        }

        private readonly List<ChanceRange> _ranges = new List<ChanceRange>();
        private float _maxRange;

        public List<ChanceRange> ranges => _ranges;

        /// <summary>
        /// Sum of the weights.
        /// </summary>
        public float MaxRange => _maxRange;

        /// <summary>
        /// False while the table has no weight, so a roll could pick nothing.
        /// </summary>
        public bool CanRoll => _ranges.Count > 0 && _maxRange > 0f;

        public void AddRange(float chance, T value)
        {
            if (!(chance > 0f))
            {
                return;
            }

            _maxRange += chance;
            _ranges.Add(new ChanceRange { range = _maxRange, value = value });
        }

        /// <summary>
        /// Picks a value with probability weight / total weight. An empty table gives default.
        /// </summary>
        public T RollWithinMaxRange(URandom random)
        {
            if (!CanRoll)
            {
                return default;
            }

            Pick(random.NextFloat(0f, _maxRange), out var value);
            return value;
        }

        /// <summary>
        /// Rolls within [0, maxRange) (1 when null): true with the picked value when the roll
        /// lands on an entry, false with default when it lands past the total weight.
        /// </summary>
        public bool TryRoll(URandom random, float? maxRange, out T value)
        {
            value = default;
            var limit = maxRange ?? 1f;
            if (_ranges.Count == 0 || !(limit > 0f))
            {
                return false;
            }

            var roll = random.NextFloat(0f, limit);
            if (roll >= _maxRange)
            {
                return false;
            }

            return Pick(roll, out value);
        }

        private bool Pick(float roll, out T value)
        {
            foreach (var range in _ranges)
            {
                if (roll < range.range)
                {
                    value = range.value;
                    return true;
                }
            }

            // A roll equal to the total weight falls on the last slice.
            value = _ranges[_ranges.Count - 1].value;
            return true;
        }
    }
}
