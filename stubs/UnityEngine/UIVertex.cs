// Stand-in for UnityEngine.UIVertex: one vertex of a UI mesh.
namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector4 uv0;

        /// <summary>A vertex at the origin, white, with zero texture coordinates.</summary>
        public static UIVertex simpleVert => new UIVertex { position = Vector3.zero, color = new Color32(255, 255, 255, 255), uv0 = Vector4.zero };
    }
}
