// Stand-in for TMPro.TMP_Text (TextMeshPro): a text; keeps its string, colour and size, draws nothing.
namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
    }
}
