// Stand-in for UnityEngine.Texture2D: a 2D image.
namespace UnityEngine
{
    public class Texture2D : Texture
    {
    }
}
