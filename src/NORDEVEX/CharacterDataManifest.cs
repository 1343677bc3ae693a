using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Every character and character class, and the characters available without unlocking.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/Character/CharacterDataManifest")]
    public class CharacterDataManifest : ScriptableObject
    {
        public List<CharacterData> list = new List<CharacterData>();
        public List<CharacterArchetypeData> archetypes = new List<CharacterArchetypeData>();
        public List<CharacterData> preunlockedCharacters = new List<CharacterData>();

        /// <summary>
        /// The class one of whose aspects has the character ID, or null.
        /// </summary>
        public CharacterArchetypeData FindArchetype(CharacterID characterID)
        {
            return archetypes.Find(archetype =>
                archetype != null && archetype.aspects.Exists(aspect => aspect != null && aspect.characterID == characterID));
        }
    }
}
