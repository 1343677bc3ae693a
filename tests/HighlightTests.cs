/*
 * Checks that CustomHighlight, given a mouse frame, a controller frame and a highlight transition
 * through its private fields, turns the transition and the mouse frame on and the controller frame
 * off when highlighted, and turns all three off when the highlight ends.
 */
using DuloGames.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class HighlightTests : EngineTest
    {
        [Fact]
        public void CustomHighlightShowsTheMouseFrameAndHidesTheControllerFrame()
        {
            CustomHighlight highlight = null;
            GameObject mouseFrame = null;
            GameObject controllerFrame = null;
            UIHighlightTransition transition = null;
            EngineLoop.Load(() =>
            {
                highlight = new GameObject("Slot").AddComponent<CustomHighlight>();
                mouseFrame = new GameObject("Mouse Frame");
                mouseFrame.transform.SetParent(highlight.transform);
                // Each frame and the transition start in the opposite state to the one first
                // asserted, so the assertions after UpdateHighlight(true) show each one was
                // switched.
                mouseFrame.SetActive(false);
                controllerFrame = new GameObject("Controller Frame");
                controllerFrame.transform.SetParent(highlight.transform);
                transition = highlight.gameObject.AddComponent<UIHighlightTransition>();
                transition.enabled = false;
                Set(highlight, "highlightUsingMouse", mouseFrame);
                Set(highlight, "highlightUsingController", controllerFrame);
                Set(highlight, "highlightTransition", transition);
            });

            highlight.UpdateHighlight(true);

            Assert.True(transition.enabled);
            Assert.True(mouseFrame.activeSelf);
            Assert.False(controllerFrame.activeSelf);

            // The controller highlight is set before the highlight is cleared, so the final checks
            // show that clearing also leaves the controller frame hidden.
            highlight.UpdateHighlightController(true);
            highlight.UpdateHighlight(false);

            Assert.False(transition.enabled);
            Assert.False(mouseFrame.activeSelf);
            Assert.False(controllerFrame.activeSelf);
        }
    }
}
