using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The number formats of the weapon stats (loaded from Resources
    /// "Manifests/WeaponStatFormatManifest").
    /// </summary>
    [CreateAssetMenu(menuName = "Database/Manifest/WeaponStatFormatManifest")]
    public class WeaponStatFormatManifest : ScriptableObject
    {
        [SerializeField] private List<WeaponStatFormat> formats = new List<WeaponStatFormat>();

        /// <summary>
        /// The format listed for the stat, or a plain one when none is.
        /// </summary>
        public WeaponStatFormat GetWeaponStatFormat(WeaponStatType type)
        {
            var format = formats.Find(x => x != null && x.type == type);
            return format ?? new WeaponStatFormat(type, "");
        }
    }
}
