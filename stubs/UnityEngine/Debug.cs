// Stand-in for UnityEngine.Debug: the engine's log, written to the console.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Prints each message to the console (errors to standard error) and hands it to
    /// Application.Logged; context arguments are ignored.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
            Application.Logged(message?.ToString(), "", LogType.Log);
        }

        public static void Log(object message, Object context) => Log(message);

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
            Application.Logged(message?.ToString(), "", LogType.Warning);
        }

        public static void LogWarning(object message, Object context) => LogWarning(message);

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
            Application.Logged(message?.ToString(), "", LogType.Error);
        }

        public static void LogError(object message, Object context) => LogError(message);

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
            Application.Logged(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }
    }
}
