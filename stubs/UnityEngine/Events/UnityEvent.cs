// Stand-in for UnityEngine.Events.UnityEvent: an event whose listeners are really called.
namespace UnityEngine.Events
{
    public class UnityEvent
    {
    }
}
