/*
 * Checks that loading a scene through UILoadingScreen puts the overlay up, shows progress text,
 * builds the scene, and removes the overlay only once the shared BoolVariable turns true.
 */
using NORDEVEX.UI;
using TMPro;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LoadingScreenTests : EngineTest
    {
        [Fact]
        public void StaysOverTheLoadedSceneUntilTheSceneReportsReady()
        {
            var sceneReady = ScriptableObject.CreateInstance<BoolVariable>();
            GameObject gameScene = null;
            EngineLoop.RegisterScene("Game", () => gameScene = new GameObject("GameRoot"));
            var prefab = EngineLoop.Prefab("LoadingScreen");
            var screen = prefab.AddComponent<UILoadingScreen>();
            var progress = prefab.AddComponent<TextMeshProUGUI>();
            Set(screen, "textProgress", progress);
            Set(screen, "sceneReadyVariable", sceneReady);

            // The prefab passed in is already wired to its progress text and the ready flag.
            UILoadingScreen.LoadScene("Game", prefab);
            Step();

            var overlay = Object.FindObjectOfType<UILoadingScreen>();
            Assert.Equal("Loading.. 90%", overlay.GetComponent<TextMeshProUGUI>().text);
            Assert.NotNull(gameScene);

            Step(3);
            // Unity's overloaded == reports a destroyed object as null, so these checks use != and
            // == rather than Assert.NotNull.
            Assert.True(overlay != null);

            sceneReady.Value = true;
            Step();

            Assert.True(overlay == null);
        }
    }
}
