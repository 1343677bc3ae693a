// Stand-in for UnityEngine.UI.HorizontalLayoutGroup: lays its children out in a row.
namespace UnityEngine.UI
{
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
