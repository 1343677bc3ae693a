using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MoreMountains.Tools;
using NORDEVEX;
using NORDEVEX.FSM;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>A run's end played through the start: the pause screen, a death, the victory and the progress kept.</summary>
    public class RunEndTests : TypedStartTest
    {
        private const string Down = "hold Left\\ Vertical -1 1\nwait 20\n";
        private const string Up = "hold Left\\ Vertical 1 1\nwait 20\n";

        /// <summary>The runs the run-record server's stand-in was sent.</summary>
        private static IReadOnlyList<RunData> Runs => (IReadOnlyList<RunData>)typeof(BackendService)
            .GetProperty("SentRuns", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        private static StateID State => GameStateMachine.Instance.CurrentStateID;

        /// <summary>
        /// From the main menu's Start: the first archetype's first class with its first weapon
        /// confirmed, the walk up to the tower gate and into the tower's first floor.
        /// </summary>
        private const string EnterRun = "wait 300\nuse joystick\npress Select 60\npress Select 60\npress Select 60\npress Select 60\n"
            + "hold Left\\ Vertical 1 144\nwait 30\npress EnterGate 200\n";

        [Fact]
        public void PauseShowsTheHerosStatsAndItsButtonsResumeOpenTheSettingsRestartTheRunAndLeaveForTheMainMenu()
        {
            string paused = Play(EnterRun + "press Pause\\ Game 40\nscreen\n");
            Assert.Equal(StateID.PAUSE, State);
            Assert.Equal(0f, Time.timeScale);
            Assert.Contains("Value: 10 / 10", paused);
            Assert.Contains("Label: Resume\nLabel: Settings\nLabel: Restart\nLabel: Main Menu", paused.Replace("\r", ""));

            // The settings open over it; Back closes them and the pause screen is back.
            string[] settings = Play(Down + "press Select 30\nscreen\npress Back 40\nscreen\n").Split("hero:");
            Assert.Contains("Label: GRAPHICS", settings[0]);
            Assert.DoesNotContain("Label: Resume", settings[0]);
            Assert.Contains("Label: Resume", settings[1]);
            Assert.Equal(StateID.PAUSE, State);

            string resumed = Play("press Select 30\nscreen\n");
            Assert.Equal(StateID.NORMAL, State);
            Assert.Equal(1f, Time.timeScale);
            Assert.DoesNotContain("Label: Resume", resumed);

            var hero = TAGameManager.Instance.Hero;
            Play("wait 60\npress Pause\\ Game 40\n" + Down + Down + "press Select 30\n");
            Assert.Equal(StateID.NORMAL, State);
            Assert.Equal(1f, Time.timeScale);
            Assert.NotSame(hero, TAGameManager.Instance.Hero);
            Assert.Single(Object.FindObjectsOfType<Hero>());
            Assert.Equal(0, LevelManager.Instance.CurrentLevel);

            string menu = Play("wait 60\npress Pause\\ Game 40\n" + Up + "press Select 60\nscreen\n");
            Assert.Equal(MasterGameState.MenuStart, TAGameManager.Instance.CurrentMasterGameState);
            Assert.Contains("Label: Options", menu);
            Assert.Empty(Object.FindObjectsOfType<Hero>());
            Assert.Equal(1f, Time.timeScale);
            Assert.Empty(Errors);
        }

        [Fact]
        public void DeathShowsTheRunsStatisticsAndItsGridRecordsTheRunAndItsButtonLeadsBackToTheStartArea()
        {
            Play(EnterRun);
            LevelManager.Instance.CurrentLevel = 3;

            CharacterManager.Instance.AddDamage(1000f);
            string over = Play("wait 120\nscreen\n");

            Assert.Equal(StateID.DEAD, State);
            Assert.Contains("Name: [STATISTICS_NAME_STAGE]\nValue: 4", over.Replace("\r", ""));
            Assert.Contains("Name: [STATISTICS_NAME_ENEMYDEFEATED]\nValue: 0", over.Replace("\r", ""));
            Assert.Contains("Label: Retry\nLabel: Start Area\nLabel: Main Menu", over.Replace("\r", ""));
            var run = Assert.Single(Runs);
            Assert.False(run.Win);
            Assert.Equal(4, run.Floor);
            Assert.Equal("Hero", run.Character);
            var grid = Assert.Single(Object.FindObjectsOfType<InventoryGridUIGameOver>());
            Assert.NotEmpty(grid.Grid.AllCellsWhere(cell => !cell.IsLocked));

            string area = Play(Down + "press Select 60\nscreen\n");
            Assert.Equal(MasterGameState.StartArea, TAGameManager.Instance.CurrentMasterGameState);
            Assert.Equal(StateID.NORMAL, State);
            Assert.DoesNotContain("Label: Retry", area);
            Assert.Empty(Object.FindObjectsOfType<InventoryGridUIGameOver>());
            Assert.Empty(Errors);
        }

        [Fact]
        public void FinalVictoryShowsTheVictoryScreenRecordsTheRunSavesTheCurrencyAndItsButtonLeadsToTheMainMenu()
        {
            Play(EnterRun);
            LevelManager.Instance.CurrentLevel = TAGameManager.Instance.GameConfig.standardFloorCount - 1;

            TAGameManager.Instance.ProceedToVictory();
            string victory = Play("wait 100\nscreen\npress Pause\\ Game 10\n");

            Assert.Equal(StateID.VICTORY, State);
            Assert.Contains("Label: Start Area\nLabel: Main Menu", victory.Replace("\r", ""));
            var run = Assert.Single(Runs);
            Assert.True(run.Win);

            string menu = Play(Up + "press Select 60\nscreen\n");
            Assert.Equal(MasterGameState.MenuStart, TAGameManager.Instance.CurrentMasterGameState);
            Assert.Contains("Label: Options", menu);
            Assert.DoesNotContain("Label: Start Area", menu);
            Assert.Empty(Errors);
        }

        [Fact]
        public void WhatARunEarnedAndTheSettingsAreThereAgainAtTheNextStart()
        {
            Play(EnterRun);
            // The brightness a step up in the pause screen's settings; then back to the main menu.
            Play("press Pause\\ Game 40\n" + Down + "press Select 30\n" + Down + Down + Down + Down + Down
                + "hold Left\\ Horizontal 1 1\nwait 20\npress Back 40\n" + Up + "press Select 60\n");
            Assert.Equal(MasterGameState.MenuStart, TAGameManager.Instance.CurrentMasterGameState);
            int runs = DataManager.Instance.GetTotalNumberRun();

            StartAnew();
            string options = Play("wait 300\nuse joystick\n" + Down + "press Select 30\n" + Down + Down + Down + Down + Down + "screen\n");

            Assert.Equal(runs, DataManager.Instance.GetTotalNumberRun());
            Assert.Contains("Name: Brightness\nValue: 1%", options.Replace("\r", ""));
            Assert.Empty(Errors);
        }
    }
}
