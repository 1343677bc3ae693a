// Stand-in for UnityEngine.MeshFilter: holds the mesh that the object's MeshRenderer shows.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }
    }
}
