// Stand-in for TMPro.TMP_FontAsset (TextMeshPro): a font that a text is set to; holds no glyphs.
namespace TMPro
{
    public class TMP_FontAsset : UnityEngine.ScriptableObject
    {
    }
}
