/*
 * Moves the hero with the left stick through Rewired and checks the distance travelled, the
 * facing, and whether the character counts as stationary once the stick drops into the dead zone.
 */
using NORDEVEX;
using Rewired;
using UnityEngine;
using Xunit;
using static Game.Tests.CharacterStatTests;

namespace Game.Tests
{
    public class MovementTests : EngineTest
    {
        /// <summary>Holds the left stick for the given frames.</summary>
        private static void Stick(float horizontal, float vertical, int frames)
        {
            // The axes are set again before every frame step, so the held value applies to each of
            // those frames.
            for (int i = 0; i < frames; i++)
            {
                ReInput.players.GetPlayer(0).SetAxis("Left Horizontal", horizontal);
                ReInput.players.GetPlayer(0).SetAxis("Left Vertical", vertical);
                Step();
            }
        }

        [Fact]
        public void TheStickMovesTheHeroAtItsMoveSpeedAndLetGoItStands()
        {
            var config = ScriptableObject.CreateInstance<GameConfig>();
            config.heroMovementSpeedBase = 6f;
            var character = LoadScene(Hero(stat => stat.moveSpeed = 50f), gameConfig: config);
            var hero = TAGameManager.Instance.HeroTransform;
            // The hero starts at the origin so the distance travelled can be read straight off
            // position.x.
            hero.position = Vector3.zero;

            Stick(1f, 0f, 30);

            Assert.Equal(9f * 0.5f, hero.position.x, 2); // 6 × (1 + 50 %) for half a second
            Assert.Equal(0f, hero.position.z, 3);
            // The hero should face roughly along +X, the direction it moved.
            Assert.True(Vector3.Dot(hero.forward, Vector3.right) > 0.9f);
            Assert.False(character.IsStationary);

            Stick(0.05f, 0f, 2); // inside the dead zone
            Assert.True(character.IsStationary);
            Assert.Equal(4.5f, hero.position.x, 2);
        }
    }
}
