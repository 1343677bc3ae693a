// Stand-in for UnityEngine.Texture: image data; keeps its size, holds no pixels.
namespace UnityEngine
{
    public class Texture : Object
    {
    }
}
