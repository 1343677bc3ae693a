// Stand-in for UnityEngine.Light: keeps its settings, lights nothing.
namespace UnityEngine
{
    public class Light : Behaviour
    {
    }
}
