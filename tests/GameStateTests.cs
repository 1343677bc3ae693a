/*
 * Drives the game's state flow through a loaded game scene and checks its two state machines: the
 * master phase held by TAGameManager and the screen-level StateID machine. LoadGame builds the
 * scene and fills the manager fields. Each test then steers the game from those fields, by
 * starting from the menu, by winning a floor through the spawner, or by jumping to InGame through
 * EnterRun. Time moves only through Step, so each assertion comes after a set number of steps.
 */
using GameStart;
using NORDEVEX;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using Rewired;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class GameStateTests : EngineTest
    {
        private TAGameManager _game;
        private MainMenuManager _menu;
        private AutoSpawnManager _spawner;
        private LevelManager _level;
        private Transform _victoryBanner;
        private GameConfig _config;

        /// <summary>
        /// Reads Instance on each use, so it reaches the state machine of whichever scene was
        /// loaded last.
        /// </summary>
        private static GameStateMachine States => GameStateMachine.Instance;

        [Fact]
        public void GameOpensOnTheMainMenuWherePausingIsRefused()
        {
            LoadGame();
            Step();

            Assert.Equal(MasterGameState.MenuStart, _game.CurrentMasterGameState);
            Assert.Equal(StateID.MAINMENU, States.CurrentStateID);

            // Neither the pause action nor a direct request for PAUSE may leave the main menu, and
            // time must keep running at scale 1.
            Press("Pause Game");
            Assert.Equal(StateID.MAINMENU, States.CurrentStateID);
            Assert.False(_game.IsPausedGame);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(States.ChangeState(StateID.PAUSE));
            Assert.Equal(StateID.MAINMENU, States.CurrentStateID);
        }

        [Fact]
        public void StartingFromTheMainMenuEntersTheStartAreaInNormalPlay()
        {
            LoadGame();
            Step();

            _menu.StartGame();
            // 30 steps give the start sequence time to hand over from the menu to the start area
            // in NORMAL play.
            Step(30);

            Assert.Equal(MasterGameState.StartArea, _game.CurrentMasterGameState);
            Assert.Equal(StateID.NORMAL, States.CurrentStateID);
            Assert.False(_menu.IsShowMainMenu);
        }

        [Fact]
        public void TheGameplayStartModeRunsTheDefaultHeroWithNoCharacterChosen()
        {
            var data = GameData.Register();
            // The start mode is changed before the scene is built, so the game boots straight into
            // play instead of the menu. This test builds its own scene and uses none of LoadGame's
            // fields.
            Set(data.gameConfig, "startMode", MasterGameState.InGame);
            EngineLoop.Load(() => GameScene.Build(data));
            Step(120);

            Assert.Equal(MasterGameState.InGame, TAGameManager.Instance.CurrentMasterGameState);
            Assert.NotNull(TAGameManager.Instance.Hero);
            TAGameManager.Instance.GoToMainMenu();
            Step(60);
            Assert.Equal(MasterGameState.MenuStart, TAGameManager.Instance.CurrentMasterGameState);
        }

        [Fact]
        public void WinningAnEarlierFloorClearsTheStageThenOpensTheInventory()
        {
            LoadGame();
            Step();
            EnterRun(0);
            int finalVictories = 0;
            // LoadGame sets three floors to a run, so winning floor 0 is not the last floor and
            // must raise no final victory.
            _game.OnFinalVictory += () => finalVictories++;

            _spawner.WinFloor();
            Step();

            Assert.Equal(StateID.STAGECLEAR, States.CurrentStateID);
            Assert.True(_victoryBanner.gameObject.activeSelf);

            // The pick-ups are pulled in for 1.5 s, then the slash transition covers the screen.
            Step(2 * 60);
            Assert.Equal(StateID.INVENTORY, States.CurrentStateID);
            Assert.Equal(0, finalVictories);
        }

        /// <summary>Stands in for the opening of a run: StartRun first puts the game in its InGame phase (the floor
        /// itself needs the hero loaded and a generated map, which these tests leave out).</summary>
        private void EnterRun(int floor)
        {
            // Only the master phase moves here. The floor number is set on its own so that the
            // spawner's win counts as floor 0 of three.
            CoreLifetimeScope.SharedContainer.Resolve<MasterGameStateMachine>().ChangeState(MasterGameState.InGame);
            _level.CurrentLevel = floor;
        }

        /// <summary>Presses an action's button for one frame.</summary>
        private static void Press(string action)
        {
            ReInput.players.GetPlayer(0).PressButton(action);
            Step();
        }

        /// <summary>The start's game scene (its flow and the managers it reaches), with three floors to a run.</summary>
        private void LoadGame()
        {
            var data = GameData.Register();
            _config = data.gameConfig;
            // With three floors, floor 0 is an earlier floor, which is why the stage-clear path
            // leads to the inventory.
            _config.standardFloorCount = 3;
            EngineLoop.Load(() => GameScene.Build(data));
            _game = Object.FindObjectOfType<TAGameManager>();
            _menu = Object.FindObjectOfType<MainMenuManager>();
            _spawner = Object.FindObjectOfType<AutoSpawnManager>();
            _level = Object.FindObjectOfType<LevelManager>();
            // The victory view starts hidden, so the search includes inactive objects. The banner
            // is its child named tfVictory.
            _victoryBanner = Get<Transform>(Object.FindObjectOfType<UILevelVictory>(true), "tfVictory");
        }
    }
}
