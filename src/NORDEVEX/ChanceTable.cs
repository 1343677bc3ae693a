using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    /// <summary>
    /// Weighted random table with whole-number weights: a value with weight 3 is three times as
    /// likely as one with weight 1. Entries with no weight are left out.
    /// </summary>
    public class ChanceTable<T>
    {
        /// <summary>
        /// One slice: value is picked for rolls below range (the running total of the weights
        /// up to and including this entry) and at or above the previous slice's range.
        /// </summary>
        [Serializable]
        public class ChanceRange
        {
            public int range;
            public T value;
        }

        private readonly List<ChanceRange> _ranges = new List<ChanceRange>();
        private int _maxRange;

        public List<ChanceRange> ranges => _ranges;

        /// <summary>
        /// Sum of the weights.
        /// </summary>
        public int MaxRange => _maxRange;

        public bool CanRoll => _ranges.Count > 0 && _maxRange > 0;

        public void AddRange(int chance, T value)
        {
            if (chance <= 0)
            {
                return;
            }

            _maxRange += chance;
            _ranges.Add(new ChanceRange { range = _maxRange, value = value });
        }

        /// <summary>
        /// Picks a value with probability weight / total weight. An empty table gives default.
        /// </summary>
        public T Roll(URandom random)
        {
            if (!CanRoll)
            {
                return default;
            }

            var roll = random.NextFloat(0f, _maxRange);
            foreach (var range in _ranges)
            {
                if (roll < range.range)
                {
                    return range.value;
                }
            }

            return _ranges[_ranges.Count - 1].value;
        }
    }
}
