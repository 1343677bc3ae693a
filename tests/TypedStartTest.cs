using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GameStart;
using NORDEVEX;
using NORDEVEX.FSM;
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

        /// <summary>
        /// From the main menu's Start: the second archetype's slot (right of the first), whose one
        /// class opens its starting selection, confirmed (15 health, 2 armor, the dagger); the walk
        /// left and up to the tower gate, and its entrance: the run's first floor.
        /// </summary>
        protected const string EnterRun = "wait 300\nuse joystick\npress Select 60\nhold Left\\ Horizontal 1 3\nwait 20\npress Select 60\npress Select 60\n"
            + "hold Left\\ Horizontal -1 72\nhold Left\\ Vertical 1 144\nwait 30\npress EnterGate 200\n";

        /// <summary>
        /// Between floors: the level-up's cell taken, the stick onto the board, Switch Right to the
        /// next floor's button and Select.
        /// </summary>
        protected const string NextFloor = "wait 60\npress Select 60\nhold Left\\ Horizontal 1 1\nwait 10\npress Switch\\ Right 10\npress Select 10\n";

        protected static StateID State => GameStateMachine.Instance.CurrentStateID;

        /// <summary>The runs the run-record server's stand-in was sent.</summary>
        protected static IReadOnlyList<RunData> Runs => (IReadOnlyList<RunData>)typeof(BackendService)
            .GetProperty("SentRuns", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>The rolls start from one seed, so that a play goes the same way each time.</summary>
        protected TypedStartTest()
        {
            UnityEngine.Random.InitState(1);
            Listen();
        }

        private void Listen()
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

        /// <summary>Half seconds of play while the condition holds, at most the count given; watch sees each.</summary>
        protected void PlayWhile(Func<bool> condition, int halfSeconds, Action watch = null)
        {
            for (int i = 0; i < halfSeconds && condition(); i++)
            {
                Play("wait 30\n");
                watch?.Invoke();
            }
        }

        /// <summary>The program is closed and started anew on the same data folder: the next Play launches it again.</summary>
        protected void StartAnew()
        {
            EngineLoop.Reset();
            Listen();
            _start = null;
        }
    }
}
