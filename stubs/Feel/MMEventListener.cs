// Stand-in for MoreMountains.Tools.MMEventListener (Feel): a listener of one kind of event on the bus.
namespace MoreMountains.Tools
{
    public interface MMEventListener<T>
    {
        void OnMMEvent(T eventType);
    }
}
