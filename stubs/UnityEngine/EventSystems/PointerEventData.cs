// Stand-in for UnityEngine.EventSystems.PointerEventData: where the pointer is and which button it used.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0
        }

        public Vector2 position { get; set; }

        public InputButton button { get; set; }
    }
}
