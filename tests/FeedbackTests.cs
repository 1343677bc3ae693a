using MoreMountains.Feedbacks;
using NORDEVEX;
using NORDEVEX.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class FeedbackTests : EngineTest
    {
        [Fact]
        public void AutoShakerRestartsItsShakerAndStopsItOnceTheShakerIsDisabled()
        {
            MMShaker shaker = null;
            EngineLoop.Load(() =>
            {
                var go = new GameObject("Light");
                shaker = go.AddComponent<MMLightShaker>();
                // 30 steps of 1/60 s are 0.5 s, five shakes' worth, so still shaking shows the
                // auto shaker restarted it.
                shaker.ShakeDuration = 0.1f;
                var auto = go.AddComponent<AutoShaker>();
                Set(auto, "targetShaker", shaker);
            });

            Step(30, 1f / 60f);
            Assert.True(shaker.Shaking);

            // One step after the shaker is disabled, it must no longer be shaking.
            shaker.enabled = false;
            Step();
            Assert.False(shaker.Shaking);
        }

        [Fact]
        public void UpgradeLevelPointsTheSharedFeedbacksAtItsOwnBackground()
        {
            UIUpgradeLevel first = null, second = null;
            Image firstBackground = null, secondBackground = null;
            MMFeedbacks feedbacks = null;
            MMFeedbackScale scale = null;
            EngineLoop.Load(() =>
            {
                first = MakePip("First", out firstBackground);
                second = MakePip("Second", out secondBackground);
                var player = new GameObject("Feedbacks");
                feedbacks = player.AddComponent<MMFeedbacks>();
                scale = player.AddComponent<MMFeedbackScale>();
                // The two pips share one player: set-active first, then scale.
                feedbacks.Feedbacks.Add(player.AddComponent<MMFeedbackSetActive>());
                feedbacks.Feedbacks.Add(scale);
            });

            first.PlayFeedBacks(feedbacks);
            // Hiding the first background between plays checks that the second play does not show
            // it again.
            firstBackground.gameObject.SetActive(false);
            second.PlayFeedBacks(feedbacks);

            // The second play must have activated the second background and retargeted the scale
            // feedback to it.
            Assert.True(secondBackground.gameObject.activeSelf);
            Assert.False(firstBackground.gameObject.activeSelf);
            Assert.Same(secondBackground.transform, scale.AnimateScaleTarget);
        }

        private static UIUpgradeLevel MakePip(string name, out Image background)
        {
            var pip = new GameObject(name).AddComponent<UIUpgradeLevel>();
            var backgroundObject = new GameObject(name + "Background");
            backgroundObject.transform.SetParent(pip.transform, false);
            // Backgrounds start inactive, so being active afterwards is the feedback's doing.
            backgroundObject.SetActive(false);
            background = backgroundObject.AddComponent<Image>();
            Set(pip, "background", background);
            return pip;
        }
    }
}
