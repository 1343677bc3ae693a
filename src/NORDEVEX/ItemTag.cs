using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A category of items (Sword, Magic, Unique...). Items carrying the same tag form a set whose
    /// bonus tiers start at two items; the tag can also give its items secondary damage.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/Inventory/Tag")]
    public class ItemTag : ScriptableObject
    {
        /// <summary>
        /// The tag's id, the key of its localisation term.
        /// </summary>
        public string _id;

        /// <summary>
        /// Bit index of the tag in a tag mask; below 32.
        /// </summary>
        public int maskValue;

        /// <summary>
        /// Extra shop weight for an owned tag; 0.5 makes it 1.5 times as likely.
        /// </summary>
        public float rollChanceAdjustmentModifier;

        /// <summary>
        /// Set bonus tiers: entry 0 is active with two tagged items, entry 1 with three, and so on.
        /// </summary>
        public List<PowerUpTuple> setBonuses = new List<PowerUpTuple>();

        public bool haveDynamicSecondaryDamage;
        public DynamicSecondaryDamageData dynamicSecondaryDamageData;

        public string Id => _id;
    }
}
