// Stand-in for UnityEngine.UI.LayoutRebuilder: lays out the row and column groups under a rectangle now.
namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        /// <summary>Each row or column group in the hierarchy, parents first, measures and places its children.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null)
            {
                return;
            }
            foreach (var group in layoutRoot.GetComponentsInChildren<HorizontalOrVerticalLayoutGroup>())
            {
                if (!group.isActiveAndEnabled)
                {
                    continue;
                }
                group.CalculateLayoutInputHorizontal();
                group.SetLayoutHorizontal();
                group.CalculateLayoutInputVertical();
                group.SetLayoutVertical();
            }
        }
    }
}
