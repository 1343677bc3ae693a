// Stand-in for UnityEngine.SkinnedMeshRenderer: a renderer of its own (skinned) mesh.
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }

        internal override Bounds MeshBounds => sharedMesh != null ? sharedMesh.bounds : default;
    }
}
