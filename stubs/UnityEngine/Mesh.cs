// Stand-in for UnityEngine.Mesh: geometry data, kept as set.
namespace UnityEngine
{
    public class Mesh : Object
    {
    }
}
