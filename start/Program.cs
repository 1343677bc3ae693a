using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameStart
{
    /// <summary>
    /// The engine's part of a launch: registers the game's scenes and assets, loads the first scene
    /// and runs frames of 1/60 s until the game quits, or until the frame count given as the one
    /// optional argument.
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

            GameScenes.Register();
            SceneManager.LoadScene(GameScenes.FirstScene);
            int frame = 0;
            while (!EngineLoop.QuitRequested && (maxFrames < 0 || frame < maxFrames))
            {
                EngineLoop.Step(1f / 60f);
                frame++;
            }
            Console.WriteLine(EngineLoop.QuitRequested ? $"Quit after {frame} frames." : $"Stopped after {frame} frames.");
            return 0;
        }
    }
}
