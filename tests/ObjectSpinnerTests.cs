/*
 * Steps a spinner set to 90 degrees per second for 30 frames of 1/60 s, which is half a second,
 * and expects 45 degrees around world Y with no tilt on X.
 */
using NORDEVEX;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ObjectSpinnerTests : EngineTest
    {
        [Fact]
        public void TurnsAroundWorldYBySpinSpeedDegreesPerSecond()
        {
            ObjectSpinner spinner = null;
            EngineLoop.Load(() =>
            {
                spinner = new GameObject("Spinner").AddComponent<ObjectSpinner>();
                Set(spinner, "spinSpeed", 90f);
            });

            Step(30, 1f / 60f);

            Assert.Equal(45f, spinner.transform.rotation.eulerAngles.y, 2);
            Assert.Equal(0f, spinner.transform.rotation.eulerAngles.x, 2);
        }
    }
}
