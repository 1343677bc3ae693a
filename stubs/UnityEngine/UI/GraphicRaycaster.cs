// Stand-in for UnityEngine.UI.GraphicRaycaster: the canvas's pointer raycaster; there is no pointer, it finds nothing.
namespace UnityEngine.UI
{
    public class GraphicRaycaster : UnityEngine.EventSystems.UIBehaviour
    {
    }
}
