/*
 * Checks that a screen position handed to the cursor becomes its anchored place on a 1920 x 1080
 * root canvas and switches the cursor on, starting from a cursor object that was set inactive when
 * the scene loaded.
 */
using NORDEVEX.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CameraCursorTests : EngineTest
    {
        [Fact]
        public void ScreenPositionBecomesTheCursorsPlaceOnTheRootCanvasAndShowsIt()
        {
            UICursor cursor = null;
            EngineLoop.Load(() =>
            {
                var camera = new GameObject("Main Camera").AddComponent<Camera>();
                camera.tag = "MainCamera";
                var canvas = new GameObject("Canvas");
                canvas.AddComponent<RectTransform>().sizeDelta = new Vector2(1920f, 1080f);
                canvas.AddComponent<Canvas>();
                var cursorObject = new GameObject("Gamepad Cursor");
                cursorObject.AddComponent<RectTransform>();
                cursorObject.transform.SetParent(canvas.transform, false);
                cursor = cursorObject.AddComponent<UICursor>();
                cursorObject.SetActive(false);
            });

            // Three quarters across and a quarter up the 1920 x 1080 screen.
            cursor.OnScreenPositionChanged(new Vector2(1440f, 270f));

            Assert.True(cursor.gameObject.activeSelf);
            // The expected place is the screen point less half the canvas size: 1440 - 960 = 480
            // across and 270 - 540 = -270 up, which measures it from the canvas centre.
            Assert.Equal(new Vector2(480f, -270f), ((RectTransform)cursor.transform).anchoredPosition);
        }
    }
}
