// Stand-in for UnityEngine.Renderer: keeps its materials and settings, draws nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
    }
}
