// Stand-in for UnityEngine.Sprite: a 2D image's region.
namespace UnityEngine
{
    public class Sprite : Object
    {
    }
}
