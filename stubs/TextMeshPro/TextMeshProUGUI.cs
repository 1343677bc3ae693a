// Stand-in for TMPro.TextMeshProUGUI (TextMeshPro): a UI text.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
