using GameStart;
using NORDEVEX;
using NORDEVEX.FSM;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The start area's stations, played with typed lines: the hero chosen at the character
    /// select walks to each. The first archetype's hero appears at (-3, 0, 0), the second's at
    /// (3, 0, 0); the hero walks five units a second (a twelfth of a unit a frame).
    /// </summary>
    public class StartAreaTests : TypedStartTest
    {
        /// <summary>The boot to the main menu, played with the gamepad.</summary>
        private const string Boot = "wait 300\nuse joystick\n";

        /// <summary>The main menu's Start: the start area, with the first archetype's slot focused.</summary>
        private const string EnterStartArea = "press Select 60\n";

        /// <summary>The first archetype, its first class and the starting selection confirmed.</summary>
        private const string FirstHero = "press Select 60\npress Select 60\npress Select 60\n";

        /// <summary>The second archetype (one class: its Select opens the starting selection), confirmed.</summary>
        private const string SecondHero = "hold Left\\ Horizontal 1 3\nwait 20\npress Select 60\npress Select 60\n";

        [Fact]
        public void TheMonolithsQuestScreenListsBothQuestsWithTheirProgressTheMetOnePaidAndBackClosesIt()
        {
            Play(Boot);
            // Materials earned in earlier runs: Hoarder (hold 200) is met and pays 50.
            DataManager.Instance.AddMaterial(200);

            string prompt = Play(EnterStartArea + FirstHero + "hold Left\\ Horizontal -1 60\nwait 30\nscreen\n");
            string first = Play("press EnterGate 60\nscreen\n");
            string second = Play("hold Left\\ Horizontal 1 3\nwait 20\nscreen\n");
            string closed = Play("press Back 60\nscreen\n");

            Assert.Contains("Text: [UI_STARTING_AREA_MONOLITH]", prompt);
            Assert.Contains("Name: [HOARDER]", first);
            Assert.Contains("Value: <color=green>[UI_QUEST_COMPLETE]</color>", first);
            Assert.Contains("Reward: [CHARACTER_YURIJ_CLASS], 50 <sprite name=IconsRes_0>", first);
            Assert.Contains("Completion: 50%", first);
            Assert.Contains("Name: [TYCOON]", second);
            Assert.Matches(@"Value: \d+/1000", second);
            Assert.Contains("Material 1: 250", second);
            Assert.Equal(250, DataManager.Instance.GlobalGameData.material1);
            Assert.DoesNotContain("Name: [TYCOON]", closed);
            Assert.Contains("Text: [UI_STARTING_AREA_MONOLITH]", closed);
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheArmorysGateOpensItsRoomWhereAnItemIsBoughtWithMaterialsAndItsExitGateLeadsBack()
        {
            Play(Boot);
            DataManager.Instance.AddMaterial(40);

            // Up through the armory's gate and on to its room's table, whose prompt opens the armory's screen.
            string table = Play(EnterStartArea + SecondHero + "hold Left\\ Vertical 1 520\nwait 30\nscreen\n");
            bool roomOpen = Object.FindObjectOfType<ViewArmoryController>() != null;
            // The stick lights the grid's first cell, the cheaper item's; Select buys it.
            string bought = Play("press EnterGate 60\nhold Left\\ Horizontal 1 1\nwait 30\nscreen\npress Select 120\nscreen\n");
            // Back closes it; down to the exit gate, behind the door the hero came in by.
            string back = Play("press Back 60\nhold Left\\ Vertical -1 200\nwait 60\nscreen\n");

            Assert.True(roomOpen);
            Assert.Contains("Text: [UI_ARMORY_ROOM]", table);
            Assert.Contains("Tooltip Line(Clone): [LANTERN]", bought);
            Assert.Contains("Amount: 30", bought);
            Assert.True(DataManager.Instance.IsItemUnlocked(GameData.Lantern));
            Assert.Equal(10, DataManager.Instance.GlobalGameData.material1);
            Assert.Contains("Material 1: 10", back);
            // The armory's tooltip closed with its screen.
            Assert.DoesNotContain("[LANTERN]", back);
            Assert.Null(Object.FindObjectOfType<ViewArmoryController>());
            Assert.NotNull(Object.FindObjectOfType<TowerGateController>());
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheTowerGateShowsItsEntrancePanelAsTheHeroWalksInHidesItAsItWalksOutAndConfirmingStartsTheRun()
        {
            string inside = Play(Boot + EnterStartArea + FirstHero + "hold Left\\ Vertical 1 135\nwait 30\nscreen\n");
            string outside = Play("hold Left\\ Vertical -1 60\nwait 30\nscreen\n");
            Play("hold Left\\ Vertical 1 60\nwait 30\npress EnterGate 120\n");

            Assert.Contains("Label: Enter the tower", inside);
            Assert.DoesNotContain("Label: Enter the tower", outside);
            Assert.Equal(MasterGameState.InGame, TAGameManager.Instance.CurrentMasterGameState);
            Assert.Empty(Errors);
        }
    }
}
