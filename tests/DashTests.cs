using System.Collections.Generic;
using NORDEVEX;
using NORDEVEX.Collector;
using Rewired;
using Unity.Mathematics;
using UnityEngine;
using VContainer;
using Xunit;
using static Game.Tests.CharacterStatTests;

namespace Game.Tests
{
    public class DashTests : EngineTest
    {
        /// <summary>Presses an action's button for one frame.</summary>
        private static void Press(string action)
        {
            ReInput.players.GetPlayer(0).PressButton(action);
            Step();
        }

        /// <summary>
        /// The floor's exit, linked to the map as the floor's generation links it, and raised: the
        /// stage is ready, so the floor counts the hero's moves.
        /// </summary>
        private static void ReadyStage()
        {
            var prefab = EngineLoop.Prefab("Elevator");
            var elevator = prefab.AddComponent<ElevatorController>();
            var door = new GameObject("CellarDoor");
            door.transform.SetParent(prefab.transform);
            var pivot = new GameObject("Pivot");
            pivot.transform.SetParent(prefab.transform);
            Set(elevator, "cellarDoorObj", door);
            Set(elevator, "pivot", pivot);
            Set(elevator, "_material", new Material((Shader)null));
            Set(elevator, "_emissionAnimation", new AnimationCurve());
            var map = UnityEngine.Object.FindObjectOfType<MapGenerator>();
            Set(map, "_elevatorController", Object.Instantiate(prefab).GetComponent<ElevatorController>());
            map.SetMove();
            Step();
            Assert.True(map.IsReady);
        }

        /// <summary>A condition met by one event of the type, as the achievements' manifest lists it.</summary>
        private static Condition Once(string name, CollectorEventType eventType)
        {
            var condition = ScriptableObject.CreateInstance<Condition>();
            condition.name = name;
            condition.eventType = eventType;
            condition.parameters.targetValue = 1;
            Resources.Load<ConditionManifest>("Manifests/ConditionManifest_MAIN").list.Add(new UnlockableEntry { condition = condition });
            return condition;
        }

        [Fact]
        public void SkillDashesTheHeroWhereItFacesOnceACooldownAndTheFloorCountsIt()
        {
            var character = LoadScene(Hero(null));
            var noMove = Once("ACH_NoMove", CollectorEventType.RUN_NO_MOVE);
            var noDash = Once("ACH_NoDash", CollectorEventType.RUN_NO_DASH);
            CollectorManager.Instance.Reload();
            ReadyStage();
            var hero = TAGameManager.Instance.HeroTransform;
            hero.position = Vector3.zero;
            hero.rotation = Quaternion.Euler(0f, 90f, 0f); // facing +x, standing still
            var trail = hero.GetComponent<DashProvider>().TrailsEffects[0];

            Press("Skill");
            Assert.True(trail.active);
            Assert.False(character.IsStationary); // the dash moves the hero
            Step(15);
            Assert.Equal(4f, hero.position.x, 3);
            Assert.Equal(0f, hero.position.z, 3);
            Assert.False(trail.active);
            Assert.True(character.IsStationary);

            Press("Skill"); // 0.27 s into the 1 s cooldown
            Step(15);
            Assert.Equal(4f, hero.position.x, 3);

            Step(40);
            Press("Skill");
            Step(15);
            Assert.Equal(8f, hero.position.x, 3);

            // The floor ends: the hero has moved and dashed on it.
            character.HandleEndLevel();
            var locked = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>().LockedConditions;
            Assert.Contains(locked, c => c.Condition == noMove);
            Assert.Contains(locked, c => c.Condition == noDash);
        }

        [Fact]
        public void DashStopsAtTheEdgeOfTheRoom()
        {
            LoadScene(Hero(null));
            // The room's layout: x from -5 over 10, z from -5 over 7 (to 2).
            CoreLifetimeScope.SharedContainer.Resolve<ILevelLayoutProvider>().SetLevelLayoutRect(new float4(-5f, -5f, 10f, 7f));
            var hero = TAGameManager.Instance.HeroTransform;
            hero.position = Vector3.zero;
            hero.rotation = Quaternion.identity; // facing +z

            Press("Skill");
            Step(15);

            Assert.Equal(0f, hero.position.x, 3);
            Assert.Equal(2f, hero.position.z, 3);
        }
    }
}
