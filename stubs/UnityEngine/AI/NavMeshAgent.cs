// Stand-in for UnityEngine.AI.NavMeshAgent: src/ names the namespace in usings and calls no member, so it moves nothing and holds nothing.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
    }
}
