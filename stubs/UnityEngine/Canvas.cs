// Stand-in for UnityEngine.Canvas: the root of a UI; keeps its camera and sorting order, draws nothing.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        [field: SerializeField] public Camera worldCamera { get; set; }

        [field: SerializeField] public int sortingOrder { get; set; }
    }
}
