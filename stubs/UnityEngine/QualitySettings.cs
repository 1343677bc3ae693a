// Stand-in for UnityEngine.QualitySettings: the settings as the game sets them; nothing is drawn.
namespace UnityEngine
{
    public static class QualitySettings
    {
        static QualitySettings() => EngineLoop.Resetting += () =>
        {
            vSyncCount = 1;
            qualityLevel = 0;
        };

        public static int vSyncCount { get; set; } = 1;

        public static int qualityLevel { get; private set; }

        public static void SetQualityLevel(int index) => qualityLevel = index;
    }
}
