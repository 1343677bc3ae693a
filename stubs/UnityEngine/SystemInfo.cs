// Stand-in for UnityEngine.SystemInfo: what the machine reports of itself.
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceName => System.Environment.MachineName;
    }
}
