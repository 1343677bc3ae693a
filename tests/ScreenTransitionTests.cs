/*
 * Tests two DOTween-driven UI animations stepped through engine frames. The first is a transition
 * controller that tweens its image's "_Progress" shader float and then calls back. The second is
 * the level-victory banner, which replays its scale tween on Show. Each test builds its objects
 * inside EngineLoop.Load, sets serialized fields by name with Set, then steps frames and reads the
 * tweened values.
 */
using DG.Tweening;
using NORDEVEX.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ScreenTransitionTests : EngineTest
    {
        private static readonly int Progress = Shader.PropertyToID("_Progress");

        [Fact]
        public void TransitionInWipesTheGraphicsOwnMaterialToOneThenCallsBack()
        {
            // A single material is shared, so the test can check that the controller writes to its
            // own copy and leaves this asset at 0.
            var shared = new Material((Shader)null);
            Image wipe = null;
            UITransitionController controller = null;
            EngineLoop.Load(() =>
            {
                var go = new GameObject("Transition");
                wipe = go.AddComponent<Image>();
                wipe.material = shared;
                controller = go.AddComponent<UITransitionController>();
                Set(controller, "targetGraphic", wipe);
                Set(controller, "transitionDuration", 0.5f);
                Set(controller, "transitionEase", Ease.Linear);
            });
            // The image stays hidden after load until a transition starts.
            Assert.False(wipe.enabled);

            bool called = false;
            controller.TransitionIn(() => called = true);
            // 15 frames of 0.02 s make 0.3 s of the 0.5 s linear tween, so progress is 0.3 / 0.5 =
            // 0.6.
            Step(15, 0.02f);

            Assert.True(wipe.enabled);
            Assert.NotSame(shared, wipe.material);
            Assert.Equal(0.6f, wipe.material.GetFloat(Progress), 3);
            Assert.False(called);

            // A further 0.3 s brings the total to 0.6 s, past 0.5 s, so the tween has ended at 1
            // and the callback has run.
            Step(15, 0.02f);

            Assert.Equal(1f, wipe.material.GetFloat(Progress));
            Assert.True(called);
            Assert.Equal(0f, shared.GetFloat(Progress));
        }

        [Fact]
        public void VictoryShowReplaysTheAppearTweenFromItsStartPose()
        {
            UILevelVictory victory = null;
            Transform banner = null;
            EngineLoop.Load(() =>
            {
                banner = new GameObject("Victory").transform;
                banner.localScale = Vector3.zero;
                var appear = banner.gameObject.AddComponent<DOTweenAnimation>();
                appear.animationType = DOTweenAnimation.AnimationType.Scale;
                appear.endValueV3 = Vector3.one;
                appear.duration = 0.5f;
                // With autoKill off, DOTween keeps the tween after it completes, so Show can
                // replay it.
                appear.autoKill = false;
                victory = new GameObject("Level Victory").AddComponent<UILevelVictory>();
                Set(victory, "tfVictory", banner);
                Set(victory, "tweenAppearAnimation", appear);
            });
            // After 60 frames the banner is hidden but already at its end scale, so Show has to
            // rewind it.
            Step(60);
            Assert.False(banner.gameObject.activeSelf);
            Assert.Equal(Vector3.one, banner.localScale);

            victory.Show();

            Assert.True(banner.gameObject.activeSelf);
            // Show resets the scale to the start pose at once, before any frame runs.
            Assert.Equal(Vector3.zero, banner.localScale);
            Step(10);
            Assert.InRange(banner.localScale.x, 0.1f, 0.9f);
            Step(30);
            Assert.Equal(Vector3.one, banner.localScale);
        }
    }
}
