// Stand-in for UnityEngine.Collider: keeps its settings; there is no physics world.
namespace UnityEngine
{
    public class Collider : Component
    {
    }
}
