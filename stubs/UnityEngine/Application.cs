// Stand-in for UnityEngine.Application: the running player's settings; Quit ends the start's frame loop.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>The folder of the player's saved data: the environment variable GAME_DATA_PATH when set.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static bool isPlaying => true;

        public static string version => "1.0";

        public static int targetFrameRate { get; set; } = -1;

        internal static bool QuitRequested { get; private set; }

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Raised with each message written to the log (Debug.Log and the others).</summary>
        public static event LogCallback logMessageReceived;

        internal static void Logged(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        /// <summary>There is no browser to open the address in.</summary>
        public static void OpenURL(string url)
        {
        }

        /// <summary>As the engine does on quitting, the preferences set so far are written to their file.</summary>
        public static void Quit()
        {
            QuitRequested = true;
            PlayerPrefs.SaveLoaded();
        }

        internal static void Reset()
        {
            QuitRequested = false;
            logMessageReceived = null;
            targetFrameRate = -1;
        }
    }
}
