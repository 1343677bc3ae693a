// Stand-in for UnityEngine.CanvasGroup: alpha and interactability of a UI subtree.
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
    }
}
