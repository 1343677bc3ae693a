// Stand-in for UnityEngine.UI.Graphic: the base of the UI's drawn elements; keeps its colour and draws nothing.
namespace UnityEngine.UI
{
    public class Graphic : UnityEngine.EventSystems.UIBehaviour
    {
    }
}
