/*
 * Checks that the on/off settings row shows the label for the toggle's state when loaded, and
 * swaps the labels as soon as the toggle changes.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class SettingsToggleTests : EngineTest
    {
        [Fact]
        public void OnOffToggleShowsTheLabelOfItsState()
        {
            UISettingsToggleOnOff setting = null;
            GameObject textOn = null;
            GameObject textOff = null;
            EngineLoop.Load(() =>
            {
                var go = new GameObject("Vibration");
                // The toggle is on before the row is added, so the first labels shown come from
                // that state.
                go.AddComponent<Toggle>().isOn = true;
                setting = go.AddComponent<UISettingsToggleOnOff>();
                textOn = new GameObject("On");
                textOff = new GameObject("Off");
                Set(setting, "textOn", textOn);
                Set(setting, "textOff", textOff);
            });

            Assert.True(textOn.activeSelf);
            Assert.False(textOff.activeSelf);

            // No frame is stepped here, so the labels must switch during the toggle's own change.
            setting.GetComponent<Toggle>().isOn = false;

            Assert.False(textOn.activeSelf);
            Assert.True(textOff.activeSelf);
        }
    }
}
