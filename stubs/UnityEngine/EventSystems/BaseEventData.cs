// Stand-in for UnityEngine.EventSystems.BaseEventData: the data an event system passes to a handler.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }
}
