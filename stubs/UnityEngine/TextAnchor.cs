// Stand-in for UnityEngine.TextAnchor: the anchor point of a text or layout (the points src/ names, engine values).
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        MiddleCenter = 4
    }
}
