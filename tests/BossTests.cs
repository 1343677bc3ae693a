/*
 * Drives bosses in the engine harness by building a game scene whose one added floor brings a
 * single boss. The scene's frames are advanced with Step, and the tests read ECS components and
 * scene objects at chosen step counts. EnterBossFloor first registers the data, the assets and
 * that floor. It then starts a run, enters the floor and waits for a BossControllerBase to appear.
 * FinalBoss and FloorBoss build the controller prefabs that EnterBossFloor loads by key, and each
 * final-boss test also shapes a skill config and a behaviour tree of condition and action nodes.
 * Hit, Swords, Drops and Mounted are read between steps to check damage, positions and which sword
 * objects are active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameStart;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using NORDEVEX;
using NORDEVEX.Collector;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;
using static Game.Tests.CharacterStatTests;
using Sequence = NodeCanvas.Composites.Sequence;

namespace Game.Tests
{
    public class BossTests : EngineTest
    {
        /// <summary>
        /// The enemy id whose manifest entry EnterBossFloor replaces and whose one wave spawns it.
        /// Its ToString name is also the key under which the generic "Boss" prefab is registered.
        /// </summary>
        private const EnemyID Boss = EnemyID.Succubus_Range;
        /// <summary>
        /// An expression-bodied property, so it is looked up again on every access and always
        /// returns the current default world's manager.
        /// </summary>
        private static EntityManager Entities => World.DefaultGameObjectInjectionWorld.EntityManager;

        /// <summary>
        /// The start's game scene with a boss of 100 health in its enemy list, its controller
        /// prefab loaded by key, and a floor whose one wave brings it; a run is started and
        /// entered at that floor (the floor before it cleared), and the boss is waited for.
        /// </summary>
        private static void EnterBossFloor(int floor, GameObject controller, Action<GameData> tune = null)
        {
            var data = GameData.Register();
            // A run of twenty floors, the last the final boss's.
            data.gameConfig.standardFloorCount = 20;
            var boss = ScriptableObject.CreateInstance<EnemyData>();
            boss.enemyID = Boss;
            boss.isBoss = true;
            boss.maxHealth = 100f;
            boss.damage = 3f;
            boss.damageProjectile = 4f;
            boss.speed = 2f;
            // The key must equal the name passed to RegisterAsset below. Otherwise the controller
            // prefab would not be found when the boss is loaded.
            boss.controllerObjectRef = new AssetReference(controller.name);
            // The boss takes the place of the start's enemy of its id.
            data.enemyManifest.list.RemoveAll(enemy => enemy.enemyID == Boss);
            data.enemyManifest.list.Add(boss);
            // The enemy's own prefab is keyed by the id's string, while its controller is keyed by
            // the prefab's name. Both keys must be registered before GameScene.Build runs.
            EngineLoop.RegisterAsset(Boss.ToString(), EngineLoop.Prefab("Boss"));
            EngineLoop.RegisterAsset(controller.name, controller);
            // The new floor borrows the first floor's chest data instead of leaving chestData
            // unset.
            var first = data.levelManifest.GetLevelData(0);
            var level = ScriptableObject.CreateInstance<LevelData>();
            // The floor index: the tests pass 19 for the last of the twenty floors and 9 for the
            // floor-10 boss.
            level.level = floor;
            level.chestData = first.chestData;
            // One wave with maxNumbers 1, so at most one boss appears, and FindObjectOfType in the
            // tests always finds that one.
            level.waves.Add(new WaveConfig { enemyConfigs = { new EnemyConfig { enemyID = Boss, maxNumbers = 1, spawnDuration = 1f } } });
            // The manifest's levelDatas list is fetched by name and extended in place, so the
            // manifest itself sees the added floor.
            var floors = Get<List<LevelData>>(data.levelManifest, "levelDatas");
            floors.Add(level);
            // Every floor a walled 16 by 16 room from the origin, with no elevator; the hero has no weapon.
            var room = ShopTests.Floors().GetLevelData(0).mapData;
            room.roomSize = new Vector2Int(16, 16);
            floors.ForEach(each => each.mapData = room);
            data.character.startingWeaponsSelection.Clear();
            // Runs last, so a test's tuning can override anything set above; the charge test uses
            // it to zero every enemy's speed.
            tune?.Invoke(data);

            EngineLoop.Load(() => GameScene.Build(data));
            // One step lets the built scene start before the character is selected and reloaded.
            Step();
            DataManager.Instance.SelectedCharacter = data.character;
            TAGameManager.Instance.ReloadCharacter(true);
            TAGameManager.Instance.StartRun();
            Step();
            // The level is set one below the target and then advanced. For example, a floor of 19
            // sets 18, and ProceedToNextLevel enters 19.
            LevelManager.Instance.CurrentLevel = floor - 1;
            TAGameManager.Instance.ProceedToNextLevel();
            // The wave's one boss comes after its spawn time and indicator.
            for (int i = 0; i < 200 && UnityEngine.Object.FindObjectOfType<BossControllerBase>() == null; i++)
            {
                Step();
            }
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<BossControllerBase>());
        }

        /// <summary>A hit of the hero's side on whatever stands at the position.</summary>
        private static void Hit(Vector3 position, float damage)
        {
            // A bare entity with only a position and an attack component stands in for a hit from
            // the hero's side.
            var hit = Entities.CreateEntity();
            Entities.AddComponentData(hit, new Translation { Value = position });
            Entities.AddComponentData(hit, new AttackComponent { damage = damage });
            // One step lets the systems apply the hit. The entity is then destroyed, so it deals
            // its damage in that step only, not again on later steps.
            Step();
            Entities.DestroyEntity(hit);
            Step(); // the health bar shows it
        }

        /// <summary>
        /// The final boss's controller prefab: the boss model (its body, head target, the swords'
        /// mounting points and anchors) flying down in half a second, one boss data whose attack
        /// set is the behaviour tree of the given nodes with two swords, its skill config per
        /// difficulty.
        /// </summary>
        private static GameObject FinalBoss(FinalBoss_SwordWeapon_SkillConfig config, params BTNode[] tree)
        {
            // The blade is what each boss sword spawns. Its child must be named "Edge", because
            // Swords() finds the hit checkers by that name and returns their parent, the blade
            // instance.
            var blade = EngineLoop.Prefab("Blade");
            blade.AddComponent<BoxCollider>();
            blade.AddComponent<Rigidbody>();
            var edge = new GameObject("Edge");
            edge.transform.SetParent(blade.transform);
            edge.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
            edge.AddComponent<BoxCollider>();
            var swordPlayer = EngineLoop.Prefab("BossSwordPlayer");
            // Private fields are set by name; the sword weapon clones this blade as its prototype.
            Set(swordPlayer.AddComponent<FinalBossSwordWeapon>(), "protoPrefab", blade);
            // The key matches the AssetReference on the next lines, through which the sword data
            // loads its player prefab.
            EngineLoop.RegisterAsset("BossSwordPlayer", swordPlayer);
            var sword = Item<InventoryWeaponData>();
            sword.playerPrefabRef = new AssetReference("BossSwordPlayer");
            sword.mountedPrefab = DamageTests.Mounted("MountedBossSword");

            // The root is a Sequence of the given nodes in order. Most tests pass IsBossReady,
            // then SetFinalBossData, then one attack, so the attack starts only once both
            // conditions hold. With no nodes the sequence is empty.
            var behaviour = ScriptableObject.CreateInstance<BehaviourTree>();
            var root = new Sequence();
            root.children.AddRange(tree);
            behaviour.primeNode = root;
            var data = ScriptableObject.CreateInstance<FinalBossData>();
            // numberWeapon 2 gives the two sword instances that the sword tests count and place.
            data.attackSetData = new AttackSetData
            {
                attackSet = AttackSet.SetFirst,
                behaviourTree = behaviour,
                weaponData = new List<FinalBossWeaponData> { new FinalBossWeaponData { weaponData = sword, numberWeapon = 2 } }
            };
            // A single entry with a default difficulty id; the difficulty test replaces this list
            // with its own.
            data.skillConfig = new List<SkillConfigByDifficult> { new SkillConfigByDifficult { configData = config } };
            var silent = ScriptableObject.CreateInstance<AudioBundle>();
            // One silent bundle fills every sound slot.
            data.audioBundle = new FinalBossSwordAudioBundle { swordSlashWave = silent, swordSpin = silent, swordCharge = silent, bossLaunch = silent, bossDie = silent };

            var model = EngineLoop.Prefab("FinalBossModel");
            model.AddComponent<Animator>();
            var body = new GameObject("Body").AddComponent<SkinnedMeshRenderer>();
            body.sharedMaterial = new Material((Shader)null);
            body.transform.SetParent(model.transform);
            new GameObject("HeadLookUp").transform.SetParent(model.transform);
            // Each of the four container fields gets its own child transform holding one point_0,
            // and is set on the anchors object by field name.
            var anchors = Anchors<FinalBossMountingManager, FinalBossAnchoringManager>(model);
            foreach (var field in new[] { "containerTransform", "persistentContainerTransform", "anchorsTopContainerTransform", "anchorsForwardContainerTransform" })
            {
                var container = new GameObject(field).transform;
                container.SetParent(model.transform);
                new GameObject("point_0").transform.SetParent(container);
                Set(anchors, field, container);
            }

            var controller = EngineLoop.Prefab("FinalBossController");
            controller.AddComponent<Blackboard>();
            controller.AddComponent<BehaviourTreeOwner>();
            var boss = controller.AddComponent<FinalBossController>();
            Set(boss, "finalBossData", new List<FinalBossData> { data });
            Set(boss, "finalBossPrefab", model);
            Set(boss, "indicatorBossPrefab", EngineLoop.Prefab("BossIndicator"));
            // With half a second to fly down, the tests step 30 frames or more before they expect
            // the boss to stand on the ground.
            Set(boss, "bossFlyDownDuration", 0.5f);
            Set(boss, "bossFloating", new BossFloating { floatingAnimationCurve = new AnimationCurve(), scaleTime = 1f });
            return controller;
        }

        [Fact]
        public void FinalBossFliesDownUnhurtAndHarmlessThenFightsAtItsOwnSpeedAndDamage()
        {
            // No tree nodes, so only the fly-down and the stat hand-over are seen, with no skill
            // running.
            EnterBossFloor(19, FinalBoss(SkillConfig()));
            var boss = UnityEngine.Object.FindObjectOfType<FinalBossController>();
            Step(); // its start: it is placed in the room's middle, above it
            var entity = boss.BossEntity;
            Assert.True(boss.BossTransform.position.y > 14f); // from 15 units up
            Assert.Equal(new Vector3(8f, 0f, 8f), boss.BossPosition);
            // While it flies down, its seek speed and contact damage are 0, its bar is hidden and
            // a hit of 10 leaves its health at 100.
            Assert.Equal(0f, Entities.GetComponentData<SeekTarget>(entity).speed);
            Assert.Equal(0f, Entities.GetComponentData<UnitStatComponent>(entity).damage);
            Assert.False(boss.SliderProgressBar.gameObject.activeSelf);
            Hit(boss.BossPosition, 10f);
            Assert.Equal(100f, Entities.GetComponentData<UnitStatComponent>(entity).health);

            // After the fly-down the EnemyData values take over: speed 2, damage 3. The same hit
            // of 10 now takes the health from 100 to 90.
            Step(30);
            Assert.Equal(0f, boss.BossTransform.position.y);
            Assert.Equal(2f, Entities.GetComponentData<SeekTarget>(entity).speed);
            Assert.Equal(3f, Entities.GetComponentData<UnitStatComponent>(entity).damage);
            Assert.True(boss.SliderProgressBar.gameObject.activeSelf);
            Hit(boss.BossPosition, 10f);
            Assert.Equal(90f, Entities.GetComponentData<UnitStatComponent>(entity).health);
        }

        [Fact]
        public void FinalBossRunsTheBehaviourTreeOfTheBossDataItPicks()
        {
            var controller = FinalBoss(SkillConfig());
            var entries = Get<List<FinalBossData>>(controller.GetComponent<FinalBossController>(), "finalBossData");
            // The second entry is a copy of the first with an empty behaviour tree of its own. The
            // owner's behaviour can then show by identity which entry was picked.
            var second = UnityEngine.Object.Instantiate(entries[0]);
            second.attackSetData.behaviourTree = ScriptableObject.CreateInstance<BehaviourTree>();
            entries.Add(second);
            // Seeding before the scene is built makes the pick repeatable; under seed 5 it is
            // index 1.
            UnityEngine.Random.InitState(5);
            EnterBossFloor(19, controller);

            var boss = UnityEngine.Object.FindObjectOfType<FinalBossController>();
            Assert.Equal(1, boss.IndexBossData);
            // Same checks reference identity, so the owner runs the picked entry's tree object
            // itself.
            Assert.Same(second.attackSetData.behaviourTree, boss.GetComponent<BehaviourTreeOwner>().behaviour);
        }

        [Theory]
        [InlineData(DifficultyID.GrandMaster, 0.5f)]
        [InlineData((DifficultyID)3, 0.25f)] // no config of its own: the last one
        public void FinalBossTakesTheSkillConfigOfItsRunsDifficulty(DifficultyID difficulty, float chanceDash)
        {
            var normal = SkillConfig();
            normal.chanceAttackSkill.chanceDash = 0.1f;
            var grandMaster = SkillConfig();
            grandMaster.chanceAttackSkill.chanceDash = 0.5f;
            grandMaster.dashData.dashCooldown = 4f;
            var fallback = SkillConfig();
            fallback.chanceAttackSkill.chanceDash = 0.25f;
            fallback.dashData.dashCooldown = 6f;
            // Each parameter carries only a name, so SetFinalBossData writes into the controller
            // blackboard's variables of those names.
            var setData = new SetFinalBossData { chanceDash = Shared("chanceDash"), dashCooldown = Shared("dashCooldown") };
            var controller = FinalBoss(normal, new ConditionNode(new IsBossReady()), new ConditionNode(setData));
            var bossData = Get<List<FinalBossData>>(controller.GetComponent<FinalBossController>(), "finalBossData")[0];
            // Two entries share Normal, and the last one acts as the fallback. The GrandMaster row
            // expects 0.5 and a cooldown of 4. The row for id 3 expects 0.25 and 6, so an unlisted
            // difficulty takes the last entry, not the first Normal one with 0.1.
            bossData.skillConfig = new List<SkillConfigByDifficult>
            {
                new SkillConfigByDifficult { difficultyID = DifficultyID.Normal, configData = normal },
                new SkillConfigByDifficult { difficultyID = DifficultyID.GrandMaster, configData = grandMaster },
                new SkillConfigByDifficult { difficultyID = DifficultyID.Normal, configData = fallback }
            };
            EnterBossFloor(19, controller, data => data.difficulty.difficultyID = difficulty);
            // Enough steps for the fly-down and for the tree to pass IsBossReady and run
            // SetFinalBossData.
            Step(40);

            var blackboard = UnityEngine.Object.FindObjectOfType<FinalBossController>().GetComponent<Blackboard>();
            Assert.Equal(chanceDash, blackboard.GetVariableValue<float>("chanceDash"));
            // The expected cooldown follows the row: 4 for GrandMaster's 0.5 dash chance,
            // otherwise 6.
            Assert.Equal(chanceDash == 0.5f ? 4f : 6f, blackboard.GetVariableValue<float>("dashCooldown"));
        }

        [Fact]
        public void GyrateSkillSpreadsTheSwordsAroundTheBossSpinsThemAndMountsThemBack()
        {
            var config = SkillConfig();
            // A 0.2 second delay, the speed reset after 1 second and a 3 second wait set when each
            // check below falls.
            config.timeAttackSkill.timeAttackSkill3 = new ActionTimeData { delayBeforeAttack = 0.2f, timeResetDataOrigin = 1f, timeWaitBeforeEndAction = 3f };
            config.attack3Data.radiusAnchorBeforeGyrateWeapon = 3f;
            config.attack3Data.maxRadiusGyrateWeapon = 3f;
            config.attack3Data.anchorYPosition = 1f;
            config.attack3Data.gyrateTimingProfile = new FinalBossSwordAttack3TimingProfile { anticipateSpeed = 0.1f, durationRotate = 1f, disappearSpeed = 0.1f };
            EnterBossFloor(19, FinalBoss(config, new ConditionNode(new IsBossReady()), new ConditionNode(new SetFinalBossData()), new ActionNode(new FinalBoss_SwordWeapon_Attack3())));
            var boss = UnityEngine.Object.FindObjectOfType<FinalBossController>();
            Step(31); // it flies down, then the skill begins
            // While the skill runs, the boss's seek speed is held at 0.
            Assert.Equal(0f, Entities.GetComponentData<SeekTarget>(boss.BossEntity).speed);

            Step(20);
            var swords = Swords();
            Assert.Equal(2, swords.Length);
            Assert.All(swords, sword => Assert.True(sword.gameObject.activeInHierarchy));
            Assert.All(Mounted(), model => Assert.False(model.gameObject.activeInHierarchy));
            // Half a turn apart around the boss, the odd one level at the anchor's height and radius.
            var bearings = swords.Select(s => Mathf.Round(Quaternion.LookRotation((s.position - boss.BossPosition).ToPinnedY()).eulerAngles.y)).OrderBy(a => a);
            Assert.Equal(new[] { 0f, 180f }, bearings);
            // The anchorYPosition of 1 and the radius of 3 are checked to 1e-4.
            Assert.Contains(swords, s => Mathf.Abs(s.position.y - 1f) < 1e-4f && Mathf.Abs(Vector3.Distance(s.position.ToPinnedY(), boss.BossPosition.ToPinnedY()) - 3f) < 1e-4f);

            Step(60); // the speed is given back after a second
            Assert.Equal(2f, Entities.GetComponentData<SeekTarget>(boss.BossEntity).speed);
            Step(20);
            Assert.All(Swords(), sword => Assert.False(sword.gameObject.activeInHierarchy));
            // At the end the sword instances are hidden and the mounted models shown again, the
            // reverse of the spread.
            Assert.All(Mounted(), model => Assert.True(model.gameObject.activeInHierarchy));
        }

        [Theory]
        [InlineData(30f)] // the hero within reach: the slash falls on it
        [InlineData(4f)] // farther: on the point that far towards it
        public void SwordWaveSkillSlashesASwordAtTheHeroWithinItsReach(float reach)
        {
            var config = SkillConfig();
            config.timeAttackSkill.timeAttackSkill2 = new ActionTimeData { delayBeforeAttack = 0.2f, durationAttack = 1f, timeResetDataOrigin = 1f, timeWaitBeforeEndAction = 3f };
            config.attack2Data.numberAttack = 1;
            // maxDistanceBlendWeapon caps how far from the boss the slash lands. The rows use 30,
            // beyond the hero, and 4, short of the hero.
            config.attack2Data.maxDistanceBlendWeapon = reach;
            config.attack2Data.swordData = new FinalBossSwordAttack2Setup
            {
                slashCurve = new VectorStream3(),
                slashLookAtCurve = new VectorStream3(),
                slashTimingProfile = new TimingProfile { anticipateSpeed = 0.2f, attackSpeed = 0.2f, disappearSpeed = 0.1f }
            };
            EnterBossFloor(19, FinalBoss(config, new ConditionNode(new IsBossReady()), new ConditionNode(new SetFinalBossData()), new ActionNode(new FinalBoss_SwordWeapon_Attack2())));
            var boss = UnityEngine.Object.FindObjectOfType<FinalBossController>();
            // numberAttack 1 means one slash, so exactly one sword instance is active and exactly
            // one mounted model hidden.
            Step(50); // it flies down, then the skill's delay

            var hero = CharacterManager.Instance.HeroPosition;
            var toHero = hero - boss.BossPosition;
            // For a reach of 4, the point lies 4 units from the boss's (8, 0, 8) along the
            // direction to the hero, raised by 1.
            var aimed = (toHero.magnitude <= reach ? hero : boss.BossPosition + toHero.normalized * reach) + new Vector3(0f, 1f, 0f); // at the sword's attack height
            var swords = Swords();
            var slashing = Assert.Single(swords, s => s.gameObject.activeInHierarchy);
            // Compared as strings, so only the printed precision of Vector3 must agree and not the
            // exact floats.
            Assert.Equal(aimed.ToString(), slashing.position.ToString());
            Assert.Single(Mounted(), m => !m.gameObject.activeInHierarchy);

            Step(30); // the slash ends: the sword goes back on its mount
            Assert.All(swords, s => Assert.False(s.gameObject.activeInHierarchy));
            Assert.All(Mounted(), m => Assert.True(m.gameObject.activeInHierarchy));
        }

        [Fact]
        public void SwordRainSkillRaisesTheBossSwordsDropsSwordsAroundTheHeroThenPutsThemAway()
        {
            var config = SkillConfig();
            config.timeAttackSkill.timeAttackSkill1 = new ActionTimeData { delayBeforeAttack = 0.1f, durationAttack = 0.4f, timeResetDataOrigin = 2f, timeWaitBeforeEndAction = 2.5f };
            var indicator = EngineLoop.Prefab("SwordRainIndicator");
            indicator.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
            var drop = EngineLoop.Prefab("SwordDrop");
            var dropBlade = new GameObject("Sword");
            dropBlade.transform.SetParent(drop.transform);
            dropBlade.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
            // numberSword 3 gives the three drops. radiusGetTargetPosition 2 bounds each drop's x
            // and z offset from the hero, and radiusSword 0.5 is the least spacing checked between
            // drops. swordObjectName must equal the child named "Sword", which Drops() finds.
            config.attack1Data = new FinalBossSwordAttack1Data
            {
                swordAttackPrefab = drop,
                swordObjectName = "Sword",
                numberSword = 3,
                durationThrust = 0.3f,
                radiusGetTargetPosition = 2f,
                radiusSword = 0.5f,
                delayTimeBeforeThrust = 0.1f,
                indicatorSetting = new FinalBossIndicatorSetting { indicatorPrefab = indicator, fadeInDuration = 0.1f, fadeOutDuration = 0.1f, radiusIndicator = 1f },
                swordThrustTiming = new TimingProfile { appearSpeed = 0.2f, disappearSpeed = 0.1f }
            };
            // A 60 second wait after the attack holds the sequence for longer than the test's
            // remaining steps.
            var rest = new NodeCanvas.Tasks.Actions.Wait { waitTime = new BBParameter<float>(60f) };
            var controller = FinalBoss(config, new ConditionNode(new IsBossReady()), new ConditionNode(new SetFinalBossData()), new ActionNode(new FinalBoss_SwordWeapon_Attack1()), new ActionNode(rest));
            var model = Get<GameObject>(controller.GetComponent<FinalBossController>(), "finalBossPrefab");
            // An anchor named anchor_attack1 is placed 6 units above the model's origin before the
            // scene is built.
            var rainAnchor = new GameObject("anchor_attack1").transform;
            rainAnchor.SetParent(model.transform);
            rainAnchor.localPosition = new Vector3(0f, 6f, 0f);
            EnterBossFloor(19, controller);

            Step(60); // it flies down; after the skill's delay its two swords are raised in turn
            Assert.All(Swords(), sword => Assert.True(sword.gameObject.activeInHierarchy));
            Assert.All(Mounted(), model => Assert.False(model.gameObject.activeInHierarchy));

            Step(60); // three swords drop one by one, each onto its own spot near the hero, under the raised ones
            var hero = CharacterManager.Instance.HeroPosition;
            var drops = Drops().Select(d => d.position).ToList();
            Assert.Equal(3, drops.Count);
            // On the ground, up to the radius from the hero along each axis (x and z are drawn apart).
            Assert.All(drops, d => Assert.True(d.y == 0f && Mathf.Abs(d.x - hero.x) <= 2f && Mathf.Abs(d.z - hero.z) <= 2f, $"{d} from the hero at {hero}"));
            // Every pair of drops lies more than radiusSword, 0.5, apart.
            Assert.All(drops, d => Assert.True(drops.All(other => other == d || Vector3.Distance(other, d) > 0.5f)));
            Assert.All(Swords(), sword => Assert.True(sword.gameObject.activeInHierarchy)); // the raised ones stay up

            Step(80); // the skill ends: the dropped swords dissolve, the raised ones are put away
            // The dropped swords are gone by then, not merely hidden.
            Assert.Empty(Drops());
            Assert.All(Swords(), sword => Assert.False(sword.gameObject.activeInHierarchy));
        }

        [Fact]
        public void ChargeSkillTurnsTheBossToTheHeroAndChargesHarmlessByTouchWithItsSwordsInFront()
        {
            var config = SkillConfig();
            config.timeAttackSkill.timeAttackSkill4 = new ActionTimeData { delayBeforeAttack = 0.3f, durationAttack = 0.5f, timeWaitBeforeEndAction = 1f };
            var indicator = EngineLoop.Prefab("ChargeIndicator");
            indicator.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
            // The anchor stream holds three points: left-ahead, ahead and right-ahead of the boss.
            config.attack4Data = new FinalBossSwordAttack4Data
            {
                chargeDistance = 4f,
                rotateSpeed = 60f, // a full turn a frame
                offsetTimeGetTargetBeforeCharge = 0.1f,
                indicatorSetting = new FinalBossIndicatorSetting { indicatorPrefab = indicator, fadeInDuration = 0.1f, fadeOutDuration = 0.1f },
                timingProfile = new TimingProfile { anticipateSpeed = 0.1f, disappearSpeed = 0.1f },
                anchorData = new FinalBossSwordAttack4AnchorData { anchorPosition = new VectorStream3 { stream = new[] { new Vector3(-1f, 0f, 1f), new Vector3(0f, 0f, 1f), new Vector3(1f, 0f, 1f) } }, scaleXZ = Vector2.one }
            };
            // Without a speed of its own, only the skill turns and moves it.
            EnterBossFloor(19, FinalBoss(config, new ConditionNode(new IsBossReady()), new ConditionNode(new SetFinalBossData()), new ActionNode(new FinalBoss_SwordWeapon_Attack4())),
                data => data.enemyManifest.list.ForEach(enemy => enemy.speed = 0f));
            var boss = UnityEngine.Object.FindObjectOfType<FinalBossController>();
            Step(); // it comes facing the hero, who then steps aside
            // The hero is moved to (0, 0, 16), so the boss must turn to charge towards it instead
            // of where it faced.
            CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>().SetPositionCharacter(new Vector3(0f, 0f, 16f));
            Step(50); // it flies down; the skill turns it to the hero and it charges after its delay
            // During the charge its contact damage is 0.
            Assert.True(Entities.GetComponentData<UnitMoveComponent>(boss.BossEntity).charging);
            Assert.Equal(0f, Entities.GetComponentData<UnitStatComponent>(boss.BossEntity).damage);

            Step(30);
            // 4 units from the room's middle towards the hero, the swords a step ahead on each side.
            Assert.Equal(new Vector3(5.17f, 0f, 10.83f).ToString(), boss.BossPosition.ToString());
            // The two swords sit at the stream's outer points turned to that facing. (-1, 0, 1)
            // becomes an offset of (-1.41, 0, 0), and (1, 0, 1) becomes (0, 0, 1.41).
            Assert.Equal(new[] { new Vector3(3.76f, 0f, 10.83f).ToString(), new Vector3(5.17f, 0f, 12.24f).ToString() },
                Swords().Select(sword => sword.position.ToString()).OrderBy(p => p));
            Assert.False(Entities.GetComponentData<UnitMoveComponent>(boss.BossEntity).charging);
            // Once the charge ends, contact damage returns to the data's 3.
            Assert.Equal(3f, Entities.GetComponentData<UnitStatComponent>(boss.BossEntity).damage);
        }

        [Theory]
        [InlineData(true, StatusEffectID.Paralysis, StatusEffectID.Poison, StatusEffectID.Wet)]
        [InlineData(true, StatusEffectID.Hemorrhagic, StatusEffectID.Paralysis, StatusEffectID.Burn, StatusEffectID.Poison)]
        [InlineData(false, StatusEffectID.Paralysis, StatusEffectID.Poison, StatusEffectID.Burn)]
        [InlineData(false, StatusEffectID.Wet, StatusEffectID.StackUp, StatusEffectID.Poison)]
        public void FloorTenBossCountsTheComboOfParalysisPoisonAndAnotherOfItsEffects(bool combo, params StatusEffectID[] effects)
        {
            // A condition unlocked after one FinalBossStatusEffectCombo event. It is added to the
            // loaded ConditionManifest inside the tune callback, before the scene is built.
            var condition = UnlockTests.Total("Combo", CollectorEventType.FinalBossStatusEffectCombo, 1);
            EnterBossFloor(9, FloorBoss(), data => Conditions().list.Add(new UnlockableEntry { condition = condition }));
            var boss = UnityEngine.Object.FindObjectOfType<BossLevel10Controller>();
            // The effects are written straight into the boss entity's buffer instead of being
            // dealt by hits, each lasting 60.
            var buffer = Entities.GetBuffer<StatusEffectComponent>(boss.BossEntity);
            foreach (var effect in effects)
            {
                buffer.Add(new StatusEffectComponent { statusID = effect, isEnemy = true, duration = 60f });
            }

            Step(2);

            // By the rows, Paralysis and Poison with Wet or Hemorrhagic count as a combo. With
            // Burn alone as the third they do not, and without Paralysis none count.
            Assert.Equal(combo, !Unlocks.LockedConditions.Exists(c => c.Condition == condition));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void BossLeavesWithItsHealthBarWhenTheFloorIsWonOtherwiseAndItsDeathIsNotCounted(bool finalBoss)
        {
            // Floor 9 brings the floor-10 boss and floor 19 the final boss.
            EnterBossFloor(finalBoss ? 19 : 9, finalBoss ? FinalBoss(SkillConfig()) : FloorBoss());
            var boss = UnityEngine.Object.FindObjectOfType<BossControllerBase>();
            // The bar's parent is captured before the win, so its destruction can be checked after
            // the boss is gone.
            var bar = boss.SliderProgressBar.transform.parent;
            // Forty steps let the final boss land before the floor is won.
            Step(40);

            UnityEngine.Object.FindObjectOfType<AutoSpawnManager>().WinFloor();
            Step(2);

            // Unity's == null is true for destroyed objects, so this checks that the boss and its
            // bar were destroyed with the won floor.
            Assert.True(boss == null && bar == null);
            // A boss removed by winning the floor does not count as the final boss dying.
            Assert.False(TAGameManager.Instance.IsFinalBossDie);
        }

        /// <summary>
        /// Resolved from the shared container on each access, so it reads the current scope's
        /// provider.
        /// </summary>
        private static IUnlockStatusProvider Unlocks => CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();

        /// <summary>
        /// Loaded from Resources by path. Changes made to it in the tune callback are seen by the
        /// scene built afterwards.
        /// </summary>
        private static ConditionManifest Conditions() => Resources.Load<ConditionManifest>("Manifests/ConditionManifest_MAIN");

        private static BBParameter<float> Shared(string name) => new BBParameter<float> { name = name };

        /// <summary>The attack instances of the boss's swords (whose edge carries the hit checker).</summary>
        private static Transform[] Swords() => HitCheckers("Edge");

        /// <summary>The swords the sword rain drops.</summary>
        private static Transform[] Drops() => HitCheckers("Sword");

        /// <summary>
        /// Inactive objects are included, so hidden swords are found too. The parents of the
        /// matching checkers are returned, so the result is the sword instances and not their
        /// hit-checker children.
        /// </summary>
        private static Transform[] HitCheckers(string part) => UnityEngine.Object.FindObjectsOfType<FinalBossCheckWeaponCollider>(true).Where(c => c.name == part).Select(c => c.transform.parent).ToArray();

        /// <summary>The models of the swords on the boss's mounting points.</summary>
        private static Transform[] Mounted() => UnityEngine.Object.FindObjectsOfType<MountedItem>(true).Select(m => m.ItemTransform).ToArray();

        /// <summary>A skill config with every time and distance 0, for the test to fill.</summary>
        private static FinalBoss_SwordWeapon_SkillConfig SkillConfig() => ScriptableObject.CreateInstance<FinalBoss_SwordWeapon_SkillConfig>();

        /// <summary>The floor-10 boss's controller prefab, with no behaviour tree.</summary>
        private static GameObject FloorBoss()
        {
            var controller = EngineLoop.Prefab("BossLevel10Controller");
            // The controller gets a new, empty BossLevel10Data set into its private field by name.
            Set(controller.AddComponent<BossLevel10Controller>(), "bossData_SO", ScriptableObject.CreateInstance<BossLevel10Data>());
            return controller;
        }
    }
}
