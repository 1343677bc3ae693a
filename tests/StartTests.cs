using System.Collections.Generic;
using GameStart;
using NORDEVEX;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class StartTests : EngineTest
    {
        [Fact]
        public void TheStartBootsTheGameToTheMainMenuWithNothingThrown()
        {
            var failures = new List<string>();
            Application.logMessageReceived += (condition, stackTrace, type) =>
            {
                if (type == LogType.Exception || type == LogType.Error)
                {
                    failures.Add(condition + "\n" + stackTrace);
                }
            };

            GameScenes.Register();
            SceneManager.LoadScene(GameScenes.FirstScene);
            Step(300);

            Assert.Empty(failures);
            Assert.Equal(MasterGameState.MenuStart, TAGameManager.Instance.CurrentMasterGameState);
            Assert.True(Object.FindObjectOfType<MainMenuManager>().IsShowMainMenu);
            // The loading screen of the first scene removes itself once the game scene is ready.
            Assert.Null(Object.FindObjectOfType<UILoadingScreen>());
            Assert.False(EngineLoop.QuitRequested);
        }
    }
}
