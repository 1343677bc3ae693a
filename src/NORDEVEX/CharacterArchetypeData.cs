using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A character class: the characters (aspects) that belong to it, the first being the one
    /// shown in its selection slot.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/Character/CharacterArchetypeData")]
    public class CharacterArchetypeData : ScriptableObject
    {
        public CharacterArchetypeID archetypeID;
        public List<CharacterData> aspects = new List<CharacterData>();
    }
}
