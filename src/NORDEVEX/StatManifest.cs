using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The rows of the character stat panel, in groups shown one after the other.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/Character/StatManifest")]
    public class StatManifest : ScriptableObject
    {
        [Serializable]
        public class StatGroup
        {
            public string name;
            public List<StructStatValue> listStat = new List<StructStatValue>();
        }

        public List<StatGroup> list = new List<StatGroup>();
    }
}
