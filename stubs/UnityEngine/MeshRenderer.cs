// Stand-in for UnityEngine.MeshRenderer: a renderer of the mesh in the object's MeshFilter.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
        internal override Bounds MeshBounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : default;
            }
        }
    }
}
