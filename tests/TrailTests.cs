/*
 * Checks two trail behaviours on AraTrail objects built in an empty scene and advanced frame by
 * frame. The first test covers ColorFromSpeed colouring each point by the speed it moved at, and
 * the second covers TireTrack stopping the trail when nothing is under the wheel.
 */
using Ara;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TrailTests : EngineTest
    {
        [Fact]
        public void ColorFromSpeedPaintsEachTrailPointByItsSpeedOnTheGradient()
        {
            ColorFromSpeed colorizer = null;
            EngineLoop.Load(() =>
            {
                colorizer = new GameObject("Trail").AddComponent<ColorFromSpeed>();
                var gradient = new Gradient();
                gradient.colorKeys = new[] { new GradientColorKey(Color.black, 0f), new GradientColorKey(Color.white, 1f) };
                colorizer.colorFromSpeed = gradient;
                colorizer.minSpeed = 0f;
                colorizer.maxSpeed = 5f;
            });
            var trail = colorizer.GetComponent<AraTrail>();

            // The first frame leaves the object at rest, and speed 0 maps to the gradient's black
            // end.
            Step(1, 1f / 60f);
            // 2.5 units a second: halfway between min and max speed.
            colorizer.transform.position = new Vector3(2.5f / 60f, 0f, 0f);
            Step(1, 1f / 60f);

            // One point per frame; the second gets the gradient's midpoint grey.
            Assert.Equal(2, trail.points.Count);
            Assert.Equal(0f, trail.points[0].color.r, 3);
            Assert.Equal(0.5f, trail.points[1].color.r, 3);
            Assert.Equal(0.5f, trail.points[1].color.b, 3);
        }

        [Fact]
        public void TireTrackStopsEmittingOnceAndDropsTheNewestPointWhenOffTheGround()
        {
            AraTrail trail = null;
            EngineLoop.Load(() => trail = new GameObject("Wheel").AddComponent<AraTrail>());
            Step(3);
            Assert.Equal(3, trail.points.Count);

            // Nothing is below the wheel, so it counts as airborne.
            trail.gameObject.AddComponent<TireTrack>();
            Step(1);

            // The frame that adds TireTrack stops emitting and keeps the count at three, with the
            // newest point dropped; two more frames add none.
            Assert.False(trail.emit);
            Assert.Equal(3, trail.points.Count);

            Step(2);

            Assert.False(trail.emit);
            Assert.Equal(3, trail.points.Count);
        }
    }
}
