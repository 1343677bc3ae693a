// Stand-in for UnityAtoms.BaseAtoms.FloatVariable (Unity Atoms): a shared float value with its Changed event.
namespace UnityAtoms.BaseAtoms
{
    public class FloatVariable : AtomVariable<float>
    {
    }
}
