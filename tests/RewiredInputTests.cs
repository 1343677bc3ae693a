/*
 * Checks the UI input component built on Rewired once it is loaded into the engine loop and
 * stepped. With no gamepad used, it must be the registered instance, have a UI player, report the
 * keyboard (even after the mouse), read no button press and give a zero navigation vector.
 */
using NORDEVEX.UI;
using Rewired;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class RewiredInputTests : EngineTest
    {
        [Fact]
        public void UiInputReportsTheKeyboardWhileNoPadWasUsed()
        {
            UIGetInputRewired input = null;
            EngineLoop.Load(() => input = new GameObject("Input").AddComponent<UIGetInputRewired>());
            // Advancing after the load lets the new component set itself up before the checks read
            // it.
            Step();

            Assert.Same(input, UIGetInputRewired.Instance);
            Assert.NotNull(input.PlayerUI);
            Assert.Equal(ControllerType.Keyboard, input.LastActiveControllerType());
            Assert.Equal("Keyboard", input.GetHardwareTypeGuid());
            Assert.False(input.GetButtonDown("Select"));

            // The mouse last used, with no pad attached, reads as the keyboard too.
            input.PlayerUI.controllers.UseController(ControllerType.Mouse);
            Assert.Equal("Keyboard", input.GetHardwareTypeGuid());
        }

        [Fact]
        public void NavigationVectorRestsAtZeroWithoutStickOrPad()
        {
            EngineLoop.Load(() => new GameObject("Input").AddComponent<UIGetInputRewired>());
            Step();

            // A zero vector means no navigation step while no stick or pad moves.
            Assert.Equal(Vector2Int.zero, Utilities.GetNavigationVector());
        }
    }
}
