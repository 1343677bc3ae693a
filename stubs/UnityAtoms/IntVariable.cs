// Stand-in for UnityAtoms.BaseAtoms.IntVariable (Unity Atoms): a shared int value with its Changed event.
namespace UnityAtoms.BaseAtoms
{
    public class IntVariable : AtomVariable<int>
    {
    }
}
