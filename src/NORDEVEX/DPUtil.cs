using System.Collections.Generic;

namespace NORDEVEX
{
    public static class DPUtil
    {
        /// <summary>
        /// Deals the items out in turn to two hands and returns the first hand: indexes 0, 2, 4...
        /// The caller takes the rest as the second hand, so 5 items give 3 and 2.
        /// </summary>
        public static List<T> Distribute<T>(List<T> items)
        {
            var firstHand = new List<T>();
            for (int i = 0; i < items.Count; i += 2)
            {
                firstHand.Add(items[i]);
            }
            return firstHand;
        }
    }
}
