// Stand-in for UnityEngine.UI.Button: raises onClick.
namespace UnityEngine.UI
{
    public class Button : Selectable
    {
    }
}
