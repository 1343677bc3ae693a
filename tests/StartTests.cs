using System.Collections.Generic;
using System.Linq;
using GameStart;
using NORDEVEX;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class StartTests : EngineTest
    {
        private readonly List<string> _failures = new List<string>();

        /// <summary>Boots the game through the start, keeping each error or exception logged.</summary>
        private void Boot()
        {
            Application.logMessageReceived += (condition, stackTrace, type) =>
            {
                if (type == LogType.Exception || type == LogType.Error)
                {
                    _failures.Add(condition + "\n" + stackTrace);
                }
            };
            GameScenes.Register();
            SceneManager.LoadScene(GameScenes.FirstScene);
            Step(300);
        }

        private static void Press(string action, int frames = 10)
        {
            ReInput.players.GetPlayer(0).PressButton(action);
            Step(frames);
        }

        private static Button MenuButton(UIMainScreenButtonType type) =>
            Object.FindObjectsOfType<UIMainScreenButton>().Single(b => b.ButtonType == type).GetComponent<Button>();

        private static string[] ShownSettingsRows() =>
            Object.FindObjectsOfType<UISettingScreenSelectable>().Select(row => row.name).OrderBy(name => name).ToArray();

        [Fact]
        public void TheStartBootsTheGameToTheMainMenuWithNothingThrown()
        {
            Boot();

            Assert.Empty(_failures);
            Assert.Equal(MasterGameState.MenuStart, TAGameManager.Instance.CurrentMasterGameState);
            Assert.True(Object.FindObjectOfType<MainMenuManager>().IsShowMainMenu);
            // The loading screen of the first scene removes itself once the game scene is ready.
            Assert.Null(Object.FindObjectOfType<UILoadingScreen>());
            Assert.False(EngineLoop.QuitRequested);
        }

        [Fact]
        public void TheMenuOpensEachSettingsTabAndTheCreditsClosesThemAndQuitsWithNothingLogged()
        {
            Boot();
            var menu = Object.FindObjectOfType<UIMainMenuScreen>();
            var settings = Object.FindObjectOfType<UISettings>(true);

            MenuButton(UIMainScreenButtonType.Options).onClick.Invoke();
            Step(10);
            Assert.True(settings.IsShown());
            Assert.Equal(new[] { "VSync" }, ShownSettingsRows());
            Press("Switch Right");
            Assert.Equal(new[] { "Music", "Sound" }, ShownSettingsRows());
            Press("Switch Right");
            Assert.Equal(new[] { "Camera Shake" }, ShownSettingsRows());
            settings.transform.Find("GRAPHICS Tab").GetComponent<Button>().onClick.Invoke();
            Assert.Equal(new[] { "VSync" }, ShownSettingsRows());
            Press("Back");
            Assert.False(settings.IsShown());
            Assert.False(menu.IsShowOptions);

            MenuButton(UIMainScreenButtonType.Options).onClick.Invoke();
            Step(10);
            settings.transform.Find("Back Button").GetComponent<Button>().onClick.Invoke();
            Step(30);
            Assert.False(settings.IsShown());

            menu.transform.Find("Credits Button").GetComponent<Button>().onClick.Invoke();
            Step(30);
            var credits = Object.FindObjectOfType<ScrollRect>();
            Assert.Equal("Credits Panel", credits?.name);
            // The start has no language source: the role's heading reads as a missing term.
            Assert.Equal(new[] { "[PROGRAMMING]", "NORDEVEX" }, credits.GetComponentsInChildren<TextMeshProUGUI>().Select(text => text.text));
            Press("Back", 30);
            Assert.False(credits.gameObject.activeSelf);

            MenuButton(UIMainScreenButtonType.Exit).onClick.Invoke();
            Assert.True(EngineLoop.QuitRequested);
            Assert.Empty(_failures);
        }

        [Fact]
        public void SelectOnTheMenuStartsTheGameInTheStartArea()
        {
            Boot();

            Press("Select", 60);

            Assert.Equal(MasterGameState.StartArea, TAGameManager.Instance.CurrentMasterGameState);
            Assert.False(Object.FindObjectOfType<MainMenuManager>().IsShowMainMenu);
            Assert.Null(Object.FindObjectOfType<UIMainMenuScreen>());
            Assert.Empty(_failures);
        }
    }
}
