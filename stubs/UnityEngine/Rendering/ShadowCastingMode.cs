// Stand-in for UnityEngine.Rendering.ShadowCastingMode: how a renderer casts shadows.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On
    }
}
