using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The tier colour schemes of the game (loaded from Resources "TierColorSchemes"): tier texts,
    /// grid cells and the shop items' VFX.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/Manifest/ColorSchemeCollection")]
    public class ColorSchemeCollection : ScriptableObject
    {
        public TierScheme textSchemes = new TierScheme();
        public TierScheme cellSchemes = new TierScheme();
        public TierScheme vfxItem3DSchemes = new TierScheme();
    }
}
