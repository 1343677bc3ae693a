/*
 * Checks that a BrightnessManager wired by name to a Volume, whose profile holds ColorAdjustments,
 * and to a shared FloatVariable sets the post exposure from the saved Brightness pref on its first
 * step. After that it follows each change of the variable and saves it back to the pref.
 */
using NORDEVEX;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace Game.Tests
{
    public class BrightnessManagerTests : EngineTest
    {
        [Fact]
        public void AppliesTheSavedBrightnessAtStartAndSavesEachChangeOfTheSharedValue()
        {
            PlayerPrefs.SetFloat("Brightness", 0.75f);
            var brightness = ScriptableObject.CreateInstance<FloatVariable>();
            var colorAdjustments = ScriptableObject.CreateInstance<ColorAdjustments>();
            var profile = ScriptableObject.CreateInstance<VolumeProfile>();
            profile.components.Add(colorAdjustments);
            EngineLoop.Load(() =>
            {
                var volume = new GameObject("Global Volume").AddComponent<Volume>();
                volume.profile = profile;
                var manager = new GameObject("Brightness").AddComponent<BrightnessManager>();
                Set(manager, "globalVolume", volume);
                Set(manager, "_brightness", brightness);
            });

            Step();
            Assert.Equal(0.75f, colorAdjustments.postExposure.value);

            // No step follows the change, so the exposure and the pref must update from the
            // variable's own change rather than from a later frame.
            brightness.Value = -0.5f;
            Assert.Equal(-0.5f, colorAdjustments.postExposure.value);
            Assert.Equal(-0.5f, PlayerPrefs.GetFloat("Brightness"));
        }
    }
}
