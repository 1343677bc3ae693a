// Stand-in for UnityEngine.LogType: the kind of a message of the engine's log.
namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }
}
