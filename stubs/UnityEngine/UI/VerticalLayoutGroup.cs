// Stand-in for UnityEngine.UI.VerticalLayoutGroup: lays its children out in a column, top to bottom.
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
