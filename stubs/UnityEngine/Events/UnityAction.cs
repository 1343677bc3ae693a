// Stand-in for UnityEngine.Events.UnityAction: the listener delegates of the engine's events.
namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);
}
