// Stand-in for UnityEngine.Canvas: the root of a UI; draws nothing.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }
}
