using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NORDEVEX;
using NORDEVEX.Collector;
using NORDEVEX.FSM;
using Unity.Entities;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>A run's last floors played with typed lines: the floor boss, the final boss and the victory.</summary>
    public class BossRunTests : TypedStartTest
    {
        private static CharacterManager Hero => CharacterManager.Instance;
        private static EntityManager Entities => World.DefaultGameObjectInjectionWorld.EntityManager;

        /// <summary>The enemy projectiles in flight (a strike stands where it hits).</summary>
        private static int Flying()
        {
            var projectiles = Entities.CreateEntityQuery(typeof(EnemyProjectileComponent)).ToEntityArray(Unity.Collections.Allocator.Temp);
            int flying = projectiles.ToArray().Count(p => !Entities.GetComponentData<EnemyProjectileComponent>(p).velocity.Equals(default));
            projectiles.Dispose();
            return flying;
        }

        /// <summary>Plays on until a boss of type T has come; returns it.</summary>
        private T AwaitBoss<T>() where T : BossControllerBase
        {
            PlayWhile(() => Object.FindObjectOfType<T>() == null, 20);
            return Object.FindObjectOfType<T>();
        }

        [Fact]
        public void TheFloorsLeadToTheFloorBossAndTheFinalBossWhoseDefeatWinsTheRunRecordedWithItsCurrencyAndQuestSaved()
        {
            // The first two floors, the hero standing at the elevator while its dagger strikes.
            Play(EnterRun);
            for (int floor = 0; floor < 2; floor++)
            {
                PlayWhile(() => State != StateID.NORMAL, 10);
                PlayWhile(() => State != StateID.INVENTORY, 60);
                Assert.Equal(StateID.INVENTORY, State);
                Play(NextFloor);
            }

            // The third floor: the floor boss alone, its health bar shown; its volley flies, its
            // skills hurt the hero, and the dagger beats it, which clears the stage.
            var floorBoss = AwaitBoss<BossLevel10Controller>();
            Assert.Equal(2, LevelManager.Instance.CurrentLevel);
            Assert.Contains("Label: Boss", Play("wait 10\nscreen\n"));
            float health = Hero.Health;
            bool volley = false;
            PlayWhile(() => State == StateID.NORMAL, 80, () => volley |= Flying() > 0);
            Assert.True(floorBoss == null);
            Assert.True(volley);
            Assert.True(Hero.Health < health, $"the hero kept {health} health");
            PlayWhile(() => State != StateID.INVENTORY, 20);
            Play(NextFloor);

            // The last floor: the final boss flies down, its health bar shows; its swords hurt the
            // hero (its touch is harmless), and the dagger beats it.
            var finalBoss = AwaitBoss<FinalBossController>();
            Assert.Equal(3, LevelManager.Instance.CurrentLevel);
            PlayWhile(() => !finalBoss.IsReady, 10);
            Assert.Contains("Label: Boss", Play("screen\n"));
            health = Hero.Health;
            bool swords = false;
            PlayWhile(() => State == StateID.NORMAL, 80,
                () => swords |= Object.FindObjectsOfType<FinalBossCheckWeaponCollider>().Length > 0);
            Assert.True(swords);
            Assert.True(Hero.Health < health, $"the hero kept {health} health");

            // Its three meta currency are picked up and the victory screen shows; the run is
            // recorded as won on the fourth floor, the currency and the Conqueror quest's 10 saved.
            string victory = Play("wait 60\nscreen\n");
            Assert.Equal(StateID.VICTORY, State);
            Assert.Contains("Label: Start Area\nLabel: Main Menu", victory.Replace("\r", ""));
            var run = Assert.Single(Runs);
            Assert.True(run.Win);
            Assert.Equal(4, run.Floor);
            Assert.Equal(3, Hero.MetaCurrencyInRun);
            Assert.Equal(13, ES3.Load("gameData", new GlobalGameData()).material1);
            Assert.Contains(ES3.Load("unlockProgress", new List<SerializedCondition>()), quest => quest.conditionName == "ACH_Conqueror" && quest.unlocked);

            // Its Main Menu button leads there.
            Play("hold Left\\ Vertical 1 1\nwait 20\npress Select 60\n");
            Assert.Equal(MasterGameState.MenuStart, TAGameManager.Instance.CurrentMasterGameState);
            Assert.Empty(Errors);
        }
    }
}
