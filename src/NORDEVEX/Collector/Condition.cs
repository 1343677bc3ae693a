using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.Collector
{
    /// <summary>
    /// A quest or achievement condition: which event type advances it, the rule parameters its
    /// handler reads, and how it is shown.
    /// </summary>
    [CreateAssetMenu(menuName = "CollectorSystem/Condition")]
    public class Condition : ScriptableObject
    {
        /// <summary>
        /// Rule parameters read by the collector's handlers.
        /// </summary>
        [Serializable]
        public class ConditionParameters
        {
            /// <summary>Target of the progress; a negative target means lower values are better.</summary>
            public int targetValue;
            /// <summary>Keep the latest value and compare it with valueComparator.</summary>
            public bool collectValueSatisfyComparision;
            public ConditionValueCompareOperator valueComparator;
            /// <summary>Keep the best single value instead of a total.</summary>
            public bool collectMaxValue;
            public bool requireWeaponTag;
            public ItemTag itemTag;
            public bool requireRarity;
            public ItemRarity itemRarity;
            public bool requireItemId;
            public ItemID itemID;
            /// <summary>The total must be reached within one run.</summary>
            public bool requireCompleteInSingleRun;
            /// <summary>The total must be reached within one floor.</summary>
            public bool requireCompleteInSingleFloor;
            /// <summary>Only counts while playing the given character.</summary>
            public bool requireCharacter;
            public CharacterID characterID;
        }

        public CollectorEventType eventType;
        public ConditionParameters parameters = new ConditionParameters();
        /// <summary>Display name, or a term key when it starts with "COND_".</summary>
        public string achievementName = "";
        /// <summary>Description, or a term key when it starts with "COND_".</summary>
        public string description = "";
        public Sprite image;

        /// <summary>
        /// The event types that advance this condition: its own event type.
        /// </summary>
        public virtual IEnumerable<CollectorEventType> UsedEventTypes
        {
            get { yield return eventType; }
        }
    }
}
