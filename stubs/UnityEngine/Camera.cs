// Stand-in for UnityEngine.Camera: keeps its settings, renders nothing.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
    }
}
