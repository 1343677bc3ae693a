// BreakableDropRule.cs
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The processor returns the profile of the first selector in list order that matches, and
    /// falls back to defaultProfile when none match.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/BreakableDropRule")]
    public class BreakableDropRule : ScriptableObject
    {
        public enum SelectorType
        {
            HealthRatioBelow,
        }

        [Serializable]
        public struct ProfileSelector
        {
            public SelectorType selectorType;
            /// <summary>
            /// Threshold for the selector. For HealthRatioBelow it is compared strictly against
            /// Health / MaxHealth, so a value of 0.3 matches a ratio of 0.25 but not 0.3.
            /// </summary>
            public float value;
            public BreakableDropProfile profile;
        }

        public List<ProfileSelector> selectors;     // Sắp xếp ưu tiên
        public BreakableDropProfile defaultProfile; 
    }
}
