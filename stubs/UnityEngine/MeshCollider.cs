// Stand-in for UnityEngine.MeshCollider: a mesh shape; there is no physics world.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        [field: SerializeField] public bool convex { get; set; }
    }
}
