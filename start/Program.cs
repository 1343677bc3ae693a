using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameStart
{
    /// <summary>
    /// The engine's part of a launch: registers the game's scenes and assets, loads the first scene,
    /// runs the commands typed on standard input, then frames of 1/60 s until the game quits, or
    /// until the frame count given as the one optional argument.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int maxFrames = -1;
            if (args.Length > 0 && (!int.TryParse(args[0], out maxFrames) || maxFrames < 0))
            {
                Console.Error.WriteLine("usage: Start [frames]");
                return 2;
            }

            // The typed commands run first, between frames; then the game runs on.
            var input = Launch(Console.Out, Console.Error, maxFrames);
            input.Run(Console.In);
            while (!input.Stopped)
            {
                input.Execute("wait 1");
            }
            Console.WriteLine(EngineLoop.QuitRequested ? $"Quit after {input.Frames} frames." : $"Stopped after {input.Frames} frames.");
            return 0;
        }

        /// <summary>
        /// Registers the scenes and assets and loads the first scene; the typed input returned
        /// runs the frames, writing the screen to output and unreadable lines to error.
        /// </summary>
        public static TypedInput Launch(System.IO.TextWriter output, System.IO.TextWriter error, int maxFrames = -1)
        {
            GameScenes.Register();
            SceneManager.LoadScene(GameScenes.FirstScene);
            return new TypedInput(output, error, maxFrames);
        }
    }
}
