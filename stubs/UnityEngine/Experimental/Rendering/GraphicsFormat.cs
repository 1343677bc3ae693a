// Stand-in for UnityEngine.Experimental.Rendering.GraphicsFormat: src/ names the namespace in a using and uses no format, so it has no values.
namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
    }
}
