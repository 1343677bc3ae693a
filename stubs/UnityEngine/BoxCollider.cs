// Stand-in for UnityEngine.BoxCollider: a box shape (centre and size in the object's own space); there is no physics world.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }

        [field: SerializeField] public Vector3 size { get; set; } = Vector3.one;
    }
}
