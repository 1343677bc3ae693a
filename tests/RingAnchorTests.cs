/*
 * Checks how the anchors of a two-anchor ring move. An anchor handed out holds at a height of 0.5
 * while the free one rises above it. Once released, the handed-out anchor bobs again from where it
 * stopped, rising half as far as the free anchor does.
 */
using NORDEVEX;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class RingAnchorTests : EngineTest
    {
        [Fact]
        public void AHandedOutAnchorStaysStillAndBobsOncePerFrameAfterRelease()
        {
            RingAnchorController ring = null;
            EngineLoop.Load(() =>
            {
                ring = new GameObject("Ring").AddComponent<RingAnchorController>();
                foreach (var jitter in new[] { "jitterHeight", "jitterRadius", "jitterTime1", "jitterTime2" })
                {
                    // Zero jitter ranges keep each anchor's motion the same from run to run, so
                    // exact heights can be compared.
                    Set(ring, jitter, Vector2.zero);
                }
                // Linear curves from (0,0) to (1,1), slope 1 at both ends, so lift grows evenly
                // with time.
                Set(ring, "floatingCycleCurve", new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1)));
                Set(ring, "extrudingCycleCurve", new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1)));
            });
            ring.ConfigureRingCapacity(2, true);

            var used = ring.GetAnchor();
            // Child 1 is the anchor left free after GetAnchor took id 0.
            var free = ring.transform.GetChild(1);
            Step(30);

            Assert.Equal(0, used.id);
            // The last argument compares to 4 decimal places.
            Assert.Equal(0.5f, used.transform.localPosition.y, 4);
            Assert.True(free.localPosition.y > 0.5f);

            ring.ReleaseAnchor(used);
            Step(30);

            // Bobbing from where it stopped, at the free anchor's pace: half the free anchor's lift.
            Assert.Equal((free.localPosition.y - 0.5f) / 2f, used.transform.localPosition.y - 0.5f, 4);
        }
    }
}
