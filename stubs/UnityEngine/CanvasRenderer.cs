// Stand-in for UnityEngine.CanvasRenderer: the renderer of a UI element; draws nothing.
namespace UnityEngine
{
    public class CanvasRenderer : Component
    {
    }
}
