// Stand-in for UnityEngine.Animator: keeps its parameters and state, animates nothing.
namespace UnityEngine
{
    public class Animator : Behaviour
    {
    }
}
