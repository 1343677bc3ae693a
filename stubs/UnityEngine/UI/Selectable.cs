// Stand-in for UnityEngine.UI.Selectable: the base of the UI's interactive widgets.
namespace UnityEngine.UI
{
    public class Selectable : UnityEngine.EventSystems.UIBehaviour
    {
    }
}
