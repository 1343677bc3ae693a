// Stand-in for UnityAtoms.BaseAtoms.BoolVariable (Unity Atoms): a shared bool value with its Changed event.
namespace UnityAtoms.BaseAtoms
{
    public class BoolVariable : AtomVariable<bool>
    {
    }
}
