using System.Collections.Generic;
using System.Linq;
using GameStart;
using NORDEVEX;
using NORDEVEX.Collector;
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
            // The hero stands where it comes in while its dagger wins the first three floors; before
            // the last, the dagger is sold from its menu (the highlight moved onto it, the menu's
            // entry two up from Cancel), and the unarmed hero stands on the spike trap in the room's
            // corner, two units left and down, under the final boss's skills until it dies.
            Play(EnterRun);
            PlayWhile(() => LevelManager.Instance.CurrentLevel < 2 || State != StateID.INVENTORY, 200, () =>
            {
                if (State == StateID.INVENTORY && LevelManager.Instance.CurrentLevel < 2)
                {
                    Play(NextFloor);
                }
            });
            Play("wait 60\npress Select 60\nhold Left\\ Horizontal 1 1\nwait 10\nhold Left\\ Horizontal 1 1\nwait 10\n" + Up
                + "press Open\\ Menu\\ Context 10\n" + Up + Up + "press Select 10\n" + NextFloor);
            Play("wait 90\nhold Left\\ Horizontal -1 24\nhold Left\\ Vertical -1 24\n");
            PlayWhile(() => State != StateID.DEAD, 120);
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
            // The hero's board shown again: its open cells, and no item since the dagger was sold.
            var board = CharacterManager.Instance.InventoryGrid.GetComponent<NORDEVEX.UI.InventoryGrid>();
            var grid = Assert.Single(Object.FindObjectsOfType<InventoryGridUIGameOver>());
            Assert.Equal(board.Grid.AllCellsWhere(cell => !cell.IsLocked).Count(), grid.Grid.AllCellsWhere(cell => !cell.IsLocked).Count());
            Assert.Empty(grid.PlacedItems);

            string area = Play(Down + "press Select 60\nscreen\n");
            Assert.Equal(MasterGameState.StartArea, TAGameManager.Instance.CurrentMasterGameState);
            Assert.Equal(StateID.NORMAL, State);
            Assert.DoesNotContain("Label: Retry", area);
            Assert.Empty(Object.FindObjectsOfType<InventoryGridUIGameOver>());
            Assert.Empty(Errors);
        }

        [Fact]
        public void WhatARunEarnedAndTheSettingsAreThereAgainAtTheNextStart()
        {
            // On the first floor, the brightness a step up in the pause screen's settings; then the
            // run won and the victory screen's way back to the start area.
            Play(EnterRun + "press Pause\\ Game 40\n" + Down + "press Select 30\n" + Down + Down + Down + Down + Down
                + "hold Left\\ Horizontal 1 1\nwait 20\npress Back 40\npress Back 30\n");
            PlayWhile(() => State != StateID.VICTORY, 400, () =>
            {
                if (State == StateID.INVENTORY)
                {
                    Play(NextFloor);
                }
            });
            Play("wait 120\npress Select 60\n");
            Assert.Equal(MasterGameState.StartArea, TAGameManager.Instance.CurrentMasterGameState);
            int material = DataManager.Instance.GlobalGameData.material1;
            var quests = CollectorManager.Instance.ConditionProgress.Select(quest => (quest.condition.name, quest.progress, quest.isUnlocked)).ToList();
            Assert.True(material > 0);
            Assert.Contains(quests, quest => quest.progress > 0);

            StartAnew();
            string menu = Play("wait 300\nuse joystick\n" + Down + "press Select 30\n" + Down + Down + Down + Down + Down + "screen\n");
            // The start area, the first hero on the difficulty that the won run opened (up from
            // Confirm to the difficulty row, right, Select), the walk left to the monolith and its quest screen.
            string screen = Play("press Back 40\n" + Up + "press Select 60\npress Select 60\npress Select 60\n" + Up
                + "hold Left\\ Horizontal 1 3\nwait 20\npress Select 30\n" + Down + "press Select 60\n"
                + "hold Left\\ Horizontal -1 60\nwait 30\npress EnterGate 60\nscreen\n");

            Assert.Contains("Name: Brightness\nValue: 1%", menu.Replace("\r", ""));
            Assert.Equal(GameData.Hard, TAGameManager.Instance.CurrentDifficultyModifier.difficultyID);
            Assert.Equal(material, DataManager.Instance.GlobalGameData.material1);
            Assert.Contains($"Material 1: {material}", screen);
            Assert.Equal(quests, CollectorManager.Instance.ConditionProgress.Select(quest => (quest.condition.name, quest.progress, quest.isUnlocked)));
            var first = quests[0];
            Assert.Contains(first.isUnlocked ? "Value: <color=green>[UI_QUEST_COMPLETE]</color>" : $"Value: {first.progress}/", screen);
            Assert.Empty(Errors);
        }
    }
}
