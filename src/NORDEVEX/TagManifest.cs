using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Every item tag of the game.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/Manifest/TagManifest")]
    public class TagManifest : ScriptableObject
    {
        [SerializeField] private List<ItemTag> tags = new List<ItemTag>();

        public List<ItemTag> Tags => tags;
    }
}
