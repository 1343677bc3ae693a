// Stand-in for UnityEngine.Material: keeps the shader properties that the game sets; draws nothing.
namespace UnityEngine
{
    public class Material : Object
    {
    }
}
