using System.Collections.Generic;
using System.IO;
using GameStart;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Plays the game through the start with typed lines, as a player does, keeping each error or exception logged.</summary>
    public abstract class TypedStartTest : EngineTest
    {
        protected readonly List<string> Errors = new List<string>();
        private readonly StringWriter _screen = new StringWriter();
        private readonly StringWriter _unread = new StringWriter();
        private TypedInput _start;

        protected TypedStartTest()
        {
            Application.logMessageReceived += (condition, stackTrace, type) =>
            {
                if (type == LogType.Exception || type == LogType.Error)
                {
                    Errors.Add(condition + "\n" + stackTrace);
                }
            };
        }

        /// <summary>Runs the typed lines, launching the start on the first call; returns what their screen commands printed.</summary>
        protected string Play(string lines)
        {
            _start ??= Program.Launch(_screen, _unread);
            int printed = _screen.GetStringBuilder().Length;
            _start.Run(new StringReader(lines));
            Assert.Equal("", _unread.ToString());
            return _screen.ToString().Substring(printed);
        }

        /// <summary>The program is closed and started anew on the same data folder: the next Play launches it again.</summary>
        protected void StartAnew()
        {
            EngineLoop.Reset();
            _start = null;
        }
    }
}
