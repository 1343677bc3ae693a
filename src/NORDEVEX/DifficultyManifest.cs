using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The difficulty sets, loaded from Resources ("Manifests/DifficultyManifest"); the game uses
    /// the first set.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/DifficultyManifest")]
    public class DifficultyManifest : ScriptableObject
    {
        /// <summary>
        /// One set of selectable difficulties, lowest first.
        /// </summary>
        [Serializable]
        public class DifficultyLevel
        {
            public List<DifficultyModifierData> difficulties = new List<DifficultyModifierData>();
        }

        public List<DifficultyLevel> levels = new List<DifficultyLevel>();
    }
}
