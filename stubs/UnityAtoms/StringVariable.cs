// Stand-in for UnityAtoms.BaseAtoms.StringVariable (Unity Atoms): a shared string value with its Changed event.
namespace UnityAtoms.BaseAtoms
{
    public class StringVariable : AtomVariable<string>
    {
    }
}
