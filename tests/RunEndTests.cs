using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MoreMountains.Tools;
using NORDEVEX;
using NORDEVEX.Collector;
using NORDEVEX.FSM;
using Unity.Entities;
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
        /// From the main menu's Start: the second archetype (its one class, 15 health and 2 armor,
        /// with a dagger) confirmed, then 6 units left and 12 up into the tower gate, whose entrance
        /// is taken: the run's first floor.
        /// </summary>
        private const string EnterRun = "wait 300\nuse joystick\npress Select 60\nhold Left\\ Horizontal 1 3\nwait 20\npress Select 60\npress Select 60\n"
            + "hold Left\\ Horizontal -1 72\nhold Left\\ Vertical 1 144\nwait 30\npress EnterGate 200\n";

        /// <summary>
        /// A floor played to its end, the hero standing where it came in and its weapon fighting;
        /// then between floors, Select takes a level-up's cell (each point), the stick puts the
        /// highlight on the board, Switch Right goes to the next floor's button and Select goes on.
        /// </summary>
        private const string NextFloor = "wait 1400\npress Select 60\npress Select 60\nhold Left\\ Horizontal 1 1\nwait 10\npress Switch\\ Right 10\npress Select 120\n";

        /// <summary>The enemies' rolls start from one seed, so that a run plays the same each time.</summary>
        public RunEndTests()
        {
            Random.InitState(1);
        }

        /// <summary>
        /// What the final boss does as it dies (it comes with the boss floors, later): it drops the
        /// meta currency the config gives it by the hero, and the floor ends in its death.
        /// </summary>
        private static void FinalBossDies()
        {
            var drops = World.DefaultGameObjectInjectionWorld.GetExistingSystem<UCCleanSystem>();
            for (int i = 0; i < TAGameManager.Instance.GameConfig.numberMetaCurrencyFinalBossDrop.x; i++)
            {
                drops.SpawnCurrencyDropDirect(CharacterManager.Instance.HeroPosition + new Vector3(2f, 0f, 0f), i + 2);
            }
            MMGameEvent.Trigger("FinalBossDie");
        }

        [Fact]
        public void PauseShowsTheHerosStatsAndItsButtonsResumeOpenTheSettingsRestartTheRunAndLeaveForTheMainMenu()
        {
            string paused = Play(EnterRun + "press Pause\\ Game 40\nscreen\n");
            Assert.Equal(StateID.PAUSE, State);
            Assert.Equal(0f, Time.timeScale);
            Assert.Contains("Value: 15 / 15", paused);
            Assert.Contains("Value: 2", paused);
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
        public void DeathOnTheLastFloorShowsTheRunsStatisticsAndItsGridRecordsTheRunAndItsButtonLeadsBackToTheStartArea()
        {
            // The hero stands where it comes in, floor after floor, until the last one's enemies kill it.
            Play(EnterRun + NextFloor + NextFloor + NextFloor);
            for (int i = 0; i < 20 && State != StateID.DEAD; i++)
            {
                Play("wait 60\n");
            }
            string over = Play("wait 120\nscreen\n").Replace("\r", "");

            Assert.Equal(StateID.DEAD, State);
            Assert.Equal(0f, CharacterManager.Instance.Health);
            Assert.Contains("Name: [STATISTICS_NAME_STAGE]\nValue: 4", over);
            Assert.Contains($"Name: [STATISTICS_NAME_ENEMYDEFEATED]\nValue: {CharacterManager.Instance.DPSTracker.KillCount}", over);
            Assert.Contains($"Name: [STATISTICS_NAME_GOLDEARNED]\nValue: {CharacterManager.Instance.DPSTracker.GoldEarned}", over);
            Assert.True(CharacterManager.Instance.DPSTracker.KillCount > 0);
            Assert.Contains("Label: Retry\nLabel: Start Area\nLabel: Main Menu", over);
            var run = Assert.Single(Runs);
            Assert.False(run.Win);
            Assert.Equal(4, run.Floor);
            Assert.Equal("Hero Three", run.Character);
            // The hero's board shown again: its open cells and its dagger.
            var board = CharacterManager.Instance.InventoryGrid.GetComponent<NORDEVEX.UI.InventoryGrid>();
            var grid = Assert.Single(Object.FindObjectsOfType<InventoryGridUIGameOver>());
            Assert.Equal(board.Grid.AllCellsWhere(cell => !cell.IsLocked).Count(), grid.Grid.AllCellsWhere(cell => !cell.IsLocked).Count());
            Assert.Equal(new[] { "Dagger" }, grid.PlacedItems.Select(item => item.ItemData.name));

            string area = Play(Down + "press Select 60\nscreen\n");
            Assert.Equal(MasterGameState.StartArea, TAGameManager.Instance.CurrentMasterGameState);
            Assert.Equal(StateID.NORMAL, State);
            Assert.DoesNotContain("Label: Retry", area);
            Assert.Empty(Object.FindObjectsOfType<InventoryGridUIGameOver>());
            Assert.Empty(Errors);
        }

        [Fact]
        public void BeatingTheFinalBossShowsTheVictoryScreenRecordsTheRunAndSavesTheCurrencyAndItsButtonLeadsToTheMainMenu()
        {
            Play(EnterRun + NextFloor + NextFloor + NextFloor);
            Assert.Equal(3, LevelManager.Instance.CurrentLevel);

            FinalBossDies();
            string victory = Play("wait 120\nscreen\npress Pause\\ Game 10\n");

            Assert.Equal(StateID.VICTORY, State);
            Assert.Contains("Label: Start Area\nLabel: Main Menu", victory.Replace("\r", ""));
            var run = Assert.Single(Runs);
            Assert.True(run.Win);
            Assert.Equal(4, run.Floor);
            // The boss's meta currency, picked up as the floor ends, saved.
            Assert.Equal(TAGameManager.Instance.GameConfig.numberMetaCurrencyFinalBossDrop.x, ES3.Load<GlobalGameData>("gameData", null).material1);

            string menu = Play(Up + "press Select 60\nscreen\n");
            Assert.Equal(MasterGameState.MenuStart, TAGameManager.Instance.CurrentMasterGameState);
            Assert.DoesNotContain("Label: Start Area", menu);
            Assert.Empty(Errors);
        }

        [Fact]
        public void WhatARunEarnedAndTheSettingsAreThereAgainAtTheNextStart()
        {
            // On the last floor, the brightness a step up in the pause screen's settings, then the
            // boss beaten and the victory screen's way back to the start area.
            Play(EnterRun + NextFloor + NextFloor + NextFloor + "press Pause\\ Game 40\n" + Down + "press Select 30\n" + Down + Down + Down + Down + Down
                + "hold Left\\ Horizontal 1 1\nwait 20\npress Back 40\npress Back 30\n");
            FinalBossDies();
            Play("wait 120\npress Select 60\n");
            Assert.Equal(MasterGameState.StartArea, TAGameManager.Instance.CurrentMasterGameState);
            int material = DataManager.Instance.GlobalGameData.material1;
            var quests = CollectorManager.Instance.ConditionProgress.Select(quest => (quest.condition.name, quest.progress, quest.isUnlocked)).ToList();
            Assert.True(material > 0);
            Assert.Contains(quests, quest => quest.progress > 0);

            StartAnew();
            string menu = Play("wait 300\nuse joystick\n" + Down + "press Select 30\n" + Down + Down + Down + Down + Down + "screen\n");
            // The start area, the first hero, the walk left to the monolith and its quest screen.
            string screen = Play("press Back 40\n" + Up + "press Select 60\npress Select 60\npress Select 60\npress Select 60\n"
                + "hold Left\\ Horizontal -1 60\nwait 30\npress EnterGate 60\nscreen\n");

            Assert.Contains("Name: Brightness\nValue: 1%", menu.Replace("\r", ""));
            Assert.Equal(material, DataManager.Instance.GlobalGameData.material1);
            Assert.Contains($"Material 1: {material}", screen);
            Assert.Equal(quests, CollectorManager.Instance.ConditionProgress.Select(quest => (quest.condition.name, quest.progress, quest.isUnlocked)));
            var first = quests[0];
            Assert.Contains(first.isUnlocked ? "Value: <color=green>[UI_QUEST_COMPLETE]</color>" : $"Value: {first.progress}/", screen);
            Assert.Empty(Errors);
        }
    }
}
