using System.Linq;
using MoreMountains.Tools;
using NORDEVEX;
using NORDEVEX.FSM;
using NORDEVEX.Collector;
using Unity.Entities;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class ScratchRunEnd : TypedStartTest
    {
        private readonly ITestOutputHelper _out;
        public ScratchRunEnd(ITestOutputHelper output) { _out = output; }
        private void State(string tag) => _out.WriteLine(tag + ": " + GameStateMachine.Instance.CurrentStateID + " " + TAGameManager.Instance.CurrentMasterGameState + " ts=" + Time.timeScale + " heroes=" + Object.FindObjectsOfType<Hero>().Length + " level=" + LevelManager.Instance.CurrentLevel + " hp=" + CharacterManager.Instance.Health + " mat=" + DataManager.Instance.GlobalGameData.material1);
        private const string EnterRun = "wait 300\nuse joystick\npress Select 60\npress Select 60\npress Select 60\npress Select 60\n"
            + "hold Left\\ Vertical 1 144\nwait 30\npress EnterGate 200\n";

        [Fact]
        public void Floors()
        {
            Play(EnterRun);
            TAGameManager.Instance.Hero.SetImmunity(9999);
            for (int f = 0; f < 3; f++)
            {
                _out.WriteLine(Play("wait 1400\nscreen\nhold Left\\ Horizontal 1 1\nwait 10\npress Switch\\ Right 10\npress Select 120\n"));
                State("floor" + f);
            }
            foreach (var e in Errors) _out.WriteLine("ERR " + e);
        }

        [Fact]
        public void Victory()
        {
            Play(EnterRun);
            LevelManager.Instance.CurrentLevel = 3;
            var system = World.DefaultGameObjectInjectionWorld.GetExistingSystem<UCCleanSystem>();
            for (int i = 0; i < 200; i++) system.SpawnCurrencyDropDirect(CharacterManager.Instance.HeroPosition + new Vector3(2, 0, 0), i + 2);
            MMGameEvent.Trigger("FinalBossDie");
            State("boss");
            _out.WriteLine(Play("wait 10\nscreen\n"));
            State("t10");
            _out.WriteLine(Play("wait 120\nscreen\n"));
            State("t130");
            _out.WriteLine("runs " + string.Join(",", ((System.Collections.Generic.IReadOnlyList<RunData>)typeof(BackendService).GetProperty("SentRuns", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Select(r => r.Floor + ":" + r.Win)));
            _out.WriteLine(Play("wait 60\nhold Left\\ Vertical 1 1\nwait 20\npress Select 60\nscreen\n"));
            State("menu");
            foreach (var e in Errors) _out.WriteLine("ERR " + e);
        }
    }
}
