using System.Collections.Generic;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using NodeCanvas.Tasks.Actions;
using NORDEVEX;
using NORDEVEX.Collector;
using NORDEVEX.VisualScripting;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Sequence = NodeCanvas.Composites.Sequence;

namespace GameStart
{
    /// <summary>
    /// The run's bosses: the floor before the last brings the floor boss (BossLevel10Controller),
    /// the last floor the final boss (FinalBossController); each floor has the boss alone and no
    /// time limit, so it ends when the boss is beaten. Both are weak enough for the starting
    /// weapon (12 health), and each hit of theirs takes half a point. The final boss drops three
    /// meta currency, and beating it wins the Conqueror quest.
    /// </summary>
    public partial class GameData
    {
        private void RegisterBosses()
        {
            int last = gameConfig.standardFloorCount - 1;
            var floorBoss = Boss(EnemyID.Boss_Level10, "Boss Level 10", 0.5f, FloorBossController());
            floorBoss.animationData = FloorBossAnimation();
            BossFloor(last - 1, EnemyID.Boss_Level10);
            // Its touch is harmless: it hurts with its skills.
            Boss(EnemyID.Final_Boss, "Final Boss", 0f, FinalBossController());
            BossFloor(last, EnemyID.Final_Boss);
            gameConfig.numberMetaCurrencyFinalBossDrop = new Vector2Int(3, 3);
            RegisterConqueror();
        }

        /// <summary>The quest a run's victory wins: Conqueror, the final boss beaten, rewarded with 10 materials.</summary>
        private static void RegisterConqueror()
        {
            var conqueror = Named(New<Condition>(), "ACH_Conqueror");
            conqueror.eventType = CollectorEventType.FinalBossDrop;
            conqueror.parameters.targetValue = 1;
            conqueror.achievementName = "Conqueror";
            conqueror.description = "Beat the final boss";
            Resources.Load<ConditionManifest>("Manifests/ConditionManifest_MAIN").list.Add(new UnlockableEntry { condition = conqueror, rewardMaterial1 = 10 });
        }

        /// <summary>
        /// A boss of 12 health, hurting the hero by touch (within a unit and a half) and with its
        /// strikes by the damage given, with its projectiles and swords by half a point; walking
        /// 3 units a second, giving 10 experience and 20 gold; its controller prefab an Addressable keyed by its name.
        /// </summary>
        private EnemyData Boss(EnemyID id, string name, float touch, GameObject controller)
        {
            var boss = Enemy(id, name, 12f, touch, 3f, 10, 20);
            boss.isBoss = true;
            boss.damageProjectile = 0.5f;
            boss.hitDistance = 1.5f;
            EngineLoop.RegisterAsset(controller.name, controller);
            boss.controllerObjectRef = new AssetReference(controller.name);
            enemyManifest.list.Add(boss);
            return boss;
        }

        /// <summary>The floor's one wave: the boss, a second in; the floor has no time limit.</summary>
        private void BossFloor(int floor, EnemyID boss)
        {
            var level = levelManifest.GetLevelData(floor);
            level.levelDuration = 0f;
            level.waves.Clear();
            level.waves.Add(Wave(1f, SpawnLocationMode.MapEdge, (boss, 1, 1f)));
        }

        #region The floor boss

        /// <summary>
        /// The floor boss's frames at 30 a second: idle; a swing to each side (its strike at the
        /// eighth frame); the charge's start, its second-long rush and its end; the second-long volley.
        /// </summary>
        private static FrameAnimationData FloorBossAnimation()
        {
            var animation = New<FrameAnimationData>();
            animation.initialState = AnimStateID.IDLE;
            foreach (var (state, frames, loop, next) in new[]
            {
                (AnimStateID.IDLE, 30, true, AnimStateID.IDLE),
                (AnimStateID.Boss_ATTACK2_LEFT, 15, false, AnimStateID.IDLE),
                (AnimStateID.Boss_ATTACK2_RIGHT, 15, false, AnimStateID.IDLE),
                (AnimStateID.CHARGE_START, 10, false, AnimStateID.CHARGE_LOOP),
                (AnimStateID.CHARGE_LOOP, 30, false, AnimStateID.ATTACK1),
                (AnimStateID.ATTACK1, 10, false, AnimStateID.IDLE),
                (AnimStateID.Boss_ATTACK1, 30, false, AnimStateID.IDLE)
            })
            {
                animation.animationStates.Add(new FrameAnimationData.AnimationStateData { stateID = state, frameEnd = frames, loop = loop, nextState = next });
            }
            return animation;
        }

        /// <summary>
        /// The floor boss's controller: its data (a volley of four, within 3 units a swing, a charge
        /// of three quarters of a second, a second's rest after each) and its behaviour tree: once
        /// ready and its data on the blackboard, it turns firing its volley at the hero, then,
        /// the hero within reach (else it fires again), swings at the side the hero is on and, still
        /// ready, charges at it.
        /// </summary>
        private static GameObject FloorBossController()
        {
            var data = New<BossLevel10Data>();
            data.attackMeleeRangeMin = 0f;
            data.attackMeleeRangeMax = 3f;
            data.timeAfterAttackMelee = 1f;
            data.timeAfterAttackCharge = 1f;
            data.timeAfterAttackRanged = 1f;
            data.durationCharge = 0.75f;
            data.speedWhileCharge = 4f;
            data.angleRangeCanAttack = 45f;
            data.hitDistanceWhileCharge = 1.5f;
            data.attackRangedPatterns.Add(new AttackRangedPattern
            {
                playBackSpeed = 1f, numbersWave = 1, numberProjectilePerWave = 4, rotateAngle = 90f, chance = 1,
                attackRangedType = AttackRangedType.RotateFollowHero, projectileType = ProjectileType.DefaultProjectile, levels = new List<int>()
            });

            var setData = new SetBossLevel10Data
            {
                attackMeleeRangedMin = Shared<float>("attackMeleeRangedMin"), attackMeleeRangedMax = Shared<float>("attackMeleeRangedMax"),
                timeWaitAfterAttackMelee = Shared<float>("timeWaitAfterAttackMelee"), timeWaitAfterAttackCharge = Shared<float>("timeWaitAfterAttackCharge"),
                timeWaitAfterAttackRanged = Shared<float>("timeWaitAfterAttackRanged")
            };
            var melee = new AttackMelee
            {
                activationType = new BBParameter<UnitAbilityActivationType>(UnitAbilityActivationType.AnimationFrame),
                activationCondition = new BBParameter<UnitAbilityActivationCondition>(UnitAbilityActivationCondition.HeroWithinRadius),
                abilityType = new BBParameter<UnitAbilityType>(UnitAbilityType.Spawn),
                withinRadius = new BBParameter<float>(3f),
                spawnAttackLeftID = new BBParameter<AbilitySpawnID>(AbilitySpawnID.AttackLeft),
                spawnAttackRightID = new BBParameter<AbilitySpawnID>(AbilitySpawnID.AttackRight),
                targetFrameAttackLeft = new BBParameter<float>(8f),
                targetFrameAttackRight = new BBParameter<float>(8f)
            };
            var charge = new AttackCharge
            {
                abilityType = new BBParameter<UnitAbilityType>(UnitAbilityType.Action),
                actionID = new BBParameter<AbilityActionID>(AbilityActionID.Charge),
                targetAnimStateID = new BBParameter<AnimStateID>(AnimStateID.CHARGE_START),
                additionalTargetAnimStateID = new BBParameter<AnimStateID>(AnimStateID.CHARGE_LOOP)
            };
            var ranged = new AttackRanged
            {
                chargePattern = new BBParameter<UnitChargePattern>(UnitChargePattern.Rotate),
                chargeBehaviour = new BBParameter<UnitChargeBehaviour>(UnitChargeBehaviour.FaceHero),
                activationType = new BBParameter<UnitAbilityActivationType>(UnitAbilityActivationType.AnimationFrame),
                abilityType = new BBParameter<UnitAbilityType>(UnitAbilityType.Spawn),
                spawnIDProjectileDefault = new BBParameter<AbilitySpawnID>(AbilitySpawnID.Projectile),
                spawnIDProjectileHoming = new BBParameter<AbilitySpawnID>(AbilitySpawnID.ProjectileHoming),
                targetAnimStateID = new BBParameter<AnimStateID>(AnimStateID.Boss_ATTACK1),
                attackAnimStateID = new BBParameter<AnimStateID>(AnimStateID.Boss_ATTACK1)
            };
            var controller = BossController<BossLevel10Controller>("Boss Level 10 Controller", new ConditionNode(new IsBossReady()), new ConditionNode(setData),
                new ActionNode(ranged), new ActionNode(new Wait { waitTime = Shared<float>("timeWaitAfterAttackRanged") }),
                new ConditionNode(new CheckHeroInRange { rangeMin = Shared<float>("attackMeleeRangedMin"), rangeMax = Shared<float>("attackMeleeRangedMax") }),
                new ActionNode(melee), new ActionNode(new Wait { waitTime = Shared<float>("timeWaitAfterAttackMelee") }),
                new ConditionNode(new IsBossReady()), new ActionNode(charge), new ActionNode(new Wait { waitTime = Shared<float>("timeWaitAfterAttackCharge") }));
            controller.Set("bossData_SO", data);
            return controller.gameObject;
        }

        #endregion

        #region The final boss

        /// <summary>
        /// The final boss's controller: the boss model flying down in a second and floating, its
        /// landing marker, and its one data: two swords and a bow on its back, the four sword
        /// skills (in the order of its behaviour tree, each while it is still ready: the sword
        /// wave, the sword rain, the gyrate, the charge), its sounds (blank).
        /// </summary>
        private GameObject FinalBossController()
        {
            var config = New<FinalBoss_SwordWeapon_SkillConfig>();
            config.timeAttackSkill = new TimeAttackSkill
            {
                timeAttackSkill1 = new ActionTimeData { delayBeforeAttack = 0.3f, durationAttack = 1f, timeResetDataOrigin = 2f, timeWaitBeforeEndAction = 3f },
                timeAttackSkill2 = new ActionTimeData { delayBeforeAttack = 0.3f, durationAttack = 1f, timeResetDataOrigin = 1f, timeWaitBeforeEndAction = 2f },
                timeAttackSkill3 = new ActionTimeData { delayBeforeAttack = 0.2f, timeResetDataOrigin = 1f, timeWaitBeforeEndAction = 2.5f },
                timeAttackSkill4 = new ActionTimeData { delayBeforeAttack = 0.3f, durationAttack = 0.5f, timeWaitBeforeEndAction = 1.5f }
            };
            config.attack1Data = new FinalBossSwordAttack1Data
            {
                swordAttackPrefab = SwordDrop(), swordObjectName = "Sword", numberSword = 1, durationThrust = 0.3f,
                radiusGetTargetPosition = 2f, radiusSword = 0.5f, delayTimeBeforeThrust = 0.3f,
                indicatorSetting = Indicator("Sword Rain Indicator", 1f),
                swordThrustTiming = new TimingProfile { appearSpeed = 0.2f, disappearSpeed = 0.1f }
            };
            config.attack2Data = new FinalBossSwordAttack2Data
            {
                numberAttack = 1, maxDistanceBlendWeapon = 8f, swordWaveSetup = new SwordWaveSetup { duration = 1f, speed = 8f },
                swordData = new FinalBossSwordAttack2Setup
                {
                    slashCurve = new VectorStream3(), slashLookAtCurve = new VectorStream3(),
                    // The slash follows its curve, on which the sword wave's trigger lies.
                    slashTimingProfile = new TimingProfile
                    {
                        anticipateSpeed = 0.2f, attackMode = TimingProfile.TimingMode.Curve, attackCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)), attackSpeed = 0.2f, disappearSpeed = 0.1f
                    }
                }
            };
            config.attack3Data = new FinalBossSwordAttack3Data
            {
                radiusAnchorBeforeGyrateWeapon = 2f, maxRadiusGyrateWeapon = 3f, radiusAddPerDeltaTime = 1f, anchorYPosition = 1f,
                gyrateTimingProfile = new FinalBossSwordAttack3TimingProfile { anticipateSpeed = 0.1f, durationRotate = 1f, disappearSpeed = 0.1f }
            };
            config.attack4Data = new FinalBossSwordAttack4Data
            {
                chargeDistance = 4f, rotateSpeed = 10f, offsetTimeGetTargetBeforeCharge = 0.1f,
                indicatorSetting = Indicator("Charge Indicator", 0f),
                timingProfile = new TimingProfile { anticipateSpeed = 0.1f, disappearSpeed = 0.1f },
                anchorData = new FinalBossSwordAttack4AnchorData
                {
                    anchorPosition = new VectorStream3 { stream = new[] { new Vector3(-1f, 0f, 1f), new Vector3(0f, 0f, 1f), new Vector3(1f, 0f, 1f) } },
                    scaleXZ = Vector2.one
                }
            };

            var data = New<FinalBossData>();
            data.attackSetData = new AttackSetData
            {
                attackSet = AttackSet.SetFirst,
                behaviourTree = Tree(new ConditionNode(new IsBossReady()), new ConditionNode(new SetFinalBossData()),
                    new ActionNode(new FinalBoss_SwordWeapon_Attack2()), new ConditionNode(new IsBossReady()), new ActionNode(new FinalBoss_SwordWeapon_Attack1()),
                    new ConditionNode(new IsBossReady()), new ActionNode(new FinalBoss_SwordWeapon_Attack3()),
                    new ConditionNode(new IsBossReady()), new ActionNode(new FinalBoss_SwordWeapon_Attack4())),
                weaponData = new List<FinalBossWeaponData>
                {
                    new FinalBossWeaponData { weaponData = BossSword(), numberWeapon = 2 },
                    new FinalBossWeaponData { weaponData = BossBow(), numberWeapon = 1 }
                }
            };
            data.skillConfig.Add(new SkillConfigByDifficult { configData = config });
            data.audioBundle = new FinalBossSwordAudioBundle
            {
                swordFall_Up = Sound("Sword Up"), swordFall_StartFall = Sound("Sword Fall"), swordFall_End = Sound("Sword Landing"),
                swordSlashWave = Sound("Sword Wave"), swordSpin = Sound("Sword Spin"), swordCharge = Sound("Sword Charge"),
                bossLaunch = Sound("Boss Launch"), timeStopAnimLaunch = 1f, bossDie = Sound("Boss Die")
            };

            var controller = BossController<FinalBossController>("Final Boss Controller");
            controller.Set("finalBossData", new List<FinalBossData> { data })
                .Set("finalBossPrefab", FinalBossModel())
                .Set("indicatorBossPrefab", Mesh("Final Boss Marker", null, true))
                .Set("bossFlyDownDuration", 1f)
                .Set("delayTimeDestroyWhenBossDie", 1f)
                .Set("bossFloating", new BossFloating
                {
                    floatingAnimationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)), scaleTime = 0.5f, scaleValue = 0.3f
                });
            return controller.gameObject;
        }

        /// <summary>
        /// The final boss's model: its animator, body and the head's look-at target, the sword
        /// rain's anchor six units up, the mounting of its weapons on its back and their anchors
        /// (two around it, two above it and two before it).
        /// </summary>
        private static GameObject FinalBossModel()
        {
            var model = GameScenes.Prefab<Animator>("Final Boss");
            GameScenes.Add<SkinnedMeshRenderer>("Body", model).sharedMaterial = Material();
            GameScenes.Add<Transform>("HeadLookUp", model);
            GameScenes.Add<Transform>("anchor_attack1", model).localPosition = new Vector3(0f, 6f, 0f);
            GameScenes.AddTo<PointContainer>(model.gameObject);
            GameScenes.AddTo<FinalBossMountingManager>(model.gameObject);
            var around = new[] { new Vector3(-1.5f, 1.5f, 0f), new Vector3(1.5f, 1.5f, 0f) };
            var profile = New<AnchorProfile>();
            profile.layers.Add(new AnchorProfile.AnchorLayer { curve = new VectorStream3 { stream = around } });
            GameScenes.AddTo<FinalBossAnchoringManager>(model.gameObject)
                .Set("anchorProfile", profile)
                .Set("containerTransform", Points("Anchors", model, around))
                .Set("persistentContainerTransform", GameScenes.Add<Transform>("Persistent Anchors", model))
                .Set("anchorsTopContainerTransform", Points("Anchors Top", model, new Vector3(-1f, 4f, 0f), new Vector3(1f, 4f, 0f)))
                .Set("anchorsForwardContainerTransform", Points("Anchors Forward", model, new Vector3(-1f, 1f, 2f), new Vector3(1f, 1f, 2f)));
            return model.gameObject;
        }

        /// <summary>A container of anchor points (point_0, point_1, …) at the given places.</summary>
        private static Transform Points(string name, Component parent, params Vector3[] points)
        {
            var container = GameScenes.Add<Transform>(name, parent);
            for (int i = 0; i < points.Length; i++)
            {
                GameScenes.Add<Transform>("point_" + i, container).localPosition = points[i];
            }
            return container;
        }

        /// <summary>
        /// The boss's sword: its player (its blade a body, falling when the boss dies, whose edge
        /// hurts the hero; half-way through a slash it sends a sword wave that does too) and the
        /// model mounted on the boss.
        /// </summary>
        private static InventoryWeaponData BossSword()
        {
            var blade = Prefab("Boss Blade");
            GameScenes.AddTo<BoxCollider>(blade).isTrigger = true;
            GameScenes.AddTo<Rigidbody>(blade).useGravity = false;
            Body(Mesh("Edge", blade.transform), new Vector3(0.3f, 0.3f, 2f));
            var wave = Mesh("Boss Sword Wave", null, true);
            Body(wave, new Vector3(2f, 1f, 0.5f));
            var player = GameScenes.Prefab<FinalBossSwordWeapon>("Boss Sword Player");
            player.Set("protoPrefab", blade).Set("triggers", new List<AttackTrigger> { new AttackTrigger { triggerNormalizedValue = 0.5f } });
            GameScenes.AddTo<FinalBossSwordWaveProjectileTriggerWeaponBehavior>(player.gameObject).Set("projectilePrefab", wave);
            return BossWeapon("Boss Sword", player);
        }

        /// <summary>The boss's bow: its player and the model mounted on the boss.</summary>
        private static InventoryWeaponData BossBow()
        {
            var player = GameScenes.Prefab<FinalBossRangedWeapon>("Boss Bow Player");
            player.Set("protoPrefab", Mesh("Boss Bow Model", null, true)).Set("projectilePrefab", Prefab("Boss Arrow"));
            return BossWeapon("Boss Bow", player);
        }

        private static InventoryWeaponData BossWeapon(string name, ItemPlayerBase player)
        {
            EngineLoop.RegisterAsset(player.name, player.gameObject);
            var weapon = Named(New<InventoryWeaponData>(), name);
            weapon.itemName = name;
            weapon.playerPrefabRef = new AssetReference(player.name);
            var mounted = GameScenes.Prefab<MountedItem>("Mounted " + name);
            mounted.Set("itemTransform", Mesh("Model", mounted).transform);
            weapon.mountedPrefab = mounted.gameObject;
            return weapon;
        }

        /// <summary>A sword the sword rain drops: its blade, a body that hurts the hero it falls on.</summary>
        private static GameObject SwordDrop()
        {
            var drop = Prefab("Sword Drop");
            Body(Mesh("Sword", drop.transform), new Vector3(0.5f, 0.5f, 2f));
            return drop;
        }

        /// <summary>A trigger of the given size, in the middle of its object.</summary>
        private static void Body(GameObject go, Vector3 size)
        {
            var body = GameScenes.AddTo<BoxCollider>(go);
            body.isTrigger = true;
            body.size = size;
        }

        /// <summary>An attack's marker on the ground, of the given radius, fading in and out in a tenth of a second.</summary>
        private static FinalBossIndicatorSetting Indicator(string name, float radius)
            => new FinalBossIndicatorSetting { indicatorPrefab = Mesh(name, null, true), radiusIndicator = radius, fadeInDuration = 0.1f, fadeOutDuration = 0.1f };

        private static AudioBundle Sound(string name) => GameScenes.Asset<AudioBundle>(bundle => bundle.audioClips.Add(new AudioClip { name = name }));

        #endregion

        /// <summary>
        /// A boss controller prefab of type T with its blackboard and the behaviour tree that
        /// runs the given nodes in turn (none: the tree its data gives it).
        /// </summary>
        private static T BossController<T>(string name, params BTNode[] nodes) where T : BossControllerBase
        {
            var controller = GameScenes.Prefab<T>(name);
            GameScenes.AddTo<Blackboard>(controller.gameObject);
            var owner = GameScenes.AddTo<BehaviourTreeOwner>(controller.gameObject);
            if (nodes.Length > 0)
            {
                owner.behaviour = Tree(nodes);
            }
            return controller;
        }

        private static BehaviourTree Tree(params BTNode[] nodes)
        {
            var root = new Sequence();
            root.children.AddRange(nodes);
            var tree = New<BehaviourTree>();
            tree.primeNode = root;
            return tree;
        }

        /// <summary>A task's value kept in the blackboard variable of that name, shared by the tree's tasks.</summary>
        private static BBParameter<T> Shared<T>(string name) => new BBParameter<T> { name = name };
    }
}
