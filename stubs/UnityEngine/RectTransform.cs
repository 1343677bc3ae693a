// Stand-in for UnityEngine.RectTransform: a UI element's rectangle within its parent.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
    }
}
