// Stand-in for MoreMountains.Tools.MMGameEvent (Feel): a named game event sent over the event bus.
namespace MoreMountains.Tools
{
    public struct MMGameEvent
    {
        public MMGameEvent(string newName)
        {
            EventName = newName;
        }

        public string EventName;

        public static void Trigger(string newName) => MMEventManager.TriggerEvent(new MMGameEvent(newName));
    }
}
