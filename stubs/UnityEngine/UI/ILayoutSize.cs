// Stand-in-only: what the layout groups ask of an element that measures its own preferred size (texts, images, nested groups).
namespace UnityEngine.UI
{
    internal interface ILayoutSize
    {
        /// <summary>The preferred size along an axis: 0 horizontal, 1 vertical.</summary>
        float GetPreferredSize(int axis);
    }
}
