// Stand-in for UnityEngine.Space: the coordinate space that Transform.Translate takes.
namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }
}
