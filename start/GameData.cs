using System.Collections.Generic;
using NORDEVEX;
using NORDEVEX.Collector;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;

namespace GameStart
{
    /// <summary>
    /// The game's data assets in their plainest working form: the fewest entries the game needs,
    /// blank art (empty prefabs). Register makes them and registers those the code loads by path
    /// or key.
    /// </summary>
    public class GameData
    {
        public GameConfig gameConfig;
        public InventoryItemManifest itemManifest;
        public PassiveDataManifest passiveManifest;
        public EntityPropManifest entityPropManifest;
        public CharacterDataManifest characterManifest;
        public EnemyManifest enemyManifest;
        public LevelDataManifest levelManifest;
        public TagManifest tagManifest;
        public ExperienceTable experienceTable;
        public CharacterStatScalingConfig statScaling;
        public TrapDataManifest trapManifest;
        public BreakableDropRule dropRule;
        public ThematicProfile thematicProfile;
        public ResolutionData resolutionData;
        public List<ScreenEffectManager.TransitionEffectConfiguration> transitionEffects = new List<ScreenEffectManager.TransitionEffectConfiguration>();
        public DifficultyModifierData difficulty;
        public CharacterData character;
        public BoolVariable sceneReady;
        public FloatVariable damageNumberScale;
        public IntVariable aimingMode;
        public IntVariable cameraShake;
        public VoidEvent languageChanged;

        public static GameData Register()
        {
            var data = new GameData();
            data.gameConfig = Asset<GameConfig>("GameConfig");
            data.gameConfig.Set("armoryManifestMain", Named(New<ArmoryRoomItemManifest>(), "ArmoryManifest"));
            data.itemManifest = Asset<InventoryItemManifest>("Manifests/InventoryItemManifest");
            data.passiveManifest = Asset<PassiveDataManifest>("Manifests/PassiveDataManifest");
            data.characterManifest = Asset<CharacterDataManifest>("Manifests/CharacterDataManifest");
            data.enemyManifest = Asset<EnemyManifest>("Manifests/EnemyDataManifest");
            var enemy = Named(New<EnemyData>(), "Succubus Melee");
            enemy.enemyID = EnemyID.Succubus_Melee;
            enemy.maxHealth = 10f;
            enemy.damage = 1f;
            enemy.speed = 2f;
            data.enemyManifest.list.Add(enemy);
            // The enemy prefabs are Addressables, keyed by the enemy id's name.
            EngineLoop.RegisterAsset(enemy.enemyID.ToString(), Prefab(enemy.name));
            Asset<ConditionManifest>("Manifests/ConditionManifest_MAIN");

            data.entityPropManifest = Asset<EntityPropManifest>("Manifests/EntityPropManifest");
            foreach (var propID in new[] { EntityPropID.Chest, EntityPropID.PoisonCloud01, EntityPropID.Gold01, EntityPropID.Gold02 })
            {
                data.entityPropManifest.props.Add(new EntityPropManifest.PropEntry { propID = propID, prefab = Prefab(propID.ToString()) });
            }
            data.entityPropManifest.currenciesProps.Add(new EntityPropManifest.CurrencyProp { propID = EntityPropID.Gold01, min = 1 });
            data.entityPropManifest.currenciesProps.Add(new EntityPropManifest.CurrencyProp { propID = EntityPropID.Gold02, min = 10 });

            data.trapManifest = New<TrapDataManifest>();
            data.trapManifest.trapList.Add(new TrapDataManifest.TrapData { trapID = TrapID.Spikes, enemyAttackPrefab = Prefab("Spikes") });
            data.dropRule = New<BreakableDropRule>();
            data.dropRule.defaultProfile = New<BreakableDropProfile>();
            data.dropRule.defaultProfile.chances.Add(new BreakableDropChance { type = BreakableEntityType.ItemPickUp, dropChance = 1f });
            data.thematicProfile = New<ThematicProfile>();
            data.thematicProfile.colorData.Add(new ThematicColorData());

            foreach (var effect in new[] { TransitionEffect.FadeOut, TransitionEffect.Fade, TransitionEffect.Slash, TransitionEffect.CircleRipple, TransitionEffect.BlackImage })
            {
                data.transitionEffects.Add(new ScreenEffectManager.TransitionEffectConfiguration { effectID = effect, duration = 0.25f });
            }
            data.levelManifest = New<LevelDataManifest>();
            var level = Named(New<LevelData>(), "Level 0");
            level.mapData.mapData = New<MapData>();
            level.mapData.mapData.mainMapData = New<MapPiecesData>();
            level.mapData.mapData.mainMapData.setChanceData.Add(new DataSetChance { setID = 0, chance = 1 });
            level.mapData.mapData.mainMapData.mapPiecesData.Add(GameScenes.Deserialized(new PieceData
            {
                pieceID = PieceID.Floor,
                prefabsDataSet = new List<PiecePrefabDataSet>
                {
                    GameScenes.Deserialized(new PiecePrefabDataSet
                    {
                        piecesPrefabData = new List<PiecePrefabData> { GameScenes.Deserialized(new PiecePrefabData { prefab = Prefab("Floor Tile"), chance = 1 }) }
                    })
                }
            }));
            level.mapData.roomSize = new Vector2Int(16, 16);
            level.mapData.tileSize = 4;
            level.levelDuration = 30f;
            level.waves.Add(new WaveConfig
            {
                enemyConfigs = { GameScenes.Deserialized(new EnemyConfig { enemyID = enemy.enemyID, maxNumbers = 3, spawnDuration = 5f }) }
            });
            level.mapData.numbersHeight = 1;
            level.mapData.numbersDeep = 1;
            data.levelManifest.Set("levelDatas", new List<LevelData> { level });
            data.tagManifest = New<TagManifest>();
            data.statScaling = GameScenes.Asset<CharacterStatScalingConfig>(config =>
            {
                config.shieldStartFloorData.convertData.Add(new MagicConvertToShieldValue { magicPowerRangeMin = 0f });
                config.shieldStartFloorData.convertData.Add(new MagicConvertToShieldValue { magicPowerRangeMin = 10f, shieldValue = 0.5f });
            });
            data.experienceTable = New<ExperienceTable>();
            data.experienceTable.expToLevelUpTable.Add(new ExperienceTable.LevelUpInfo { requiredExp = 10, inventoryPoints = 1 });
            data.resolutionData = New<ResolutionData>();
            var resolution = new ResolutionDefinition();
            data.resolutionData.Set("definitions", new List<ResolutionDefinition> { resolution });
            data.difficulty = Named(New<DifficultyModifierData>(), "Difficulty");
            data.character = Named(New<CharacterData>(), "Hero");
            data.character.characterName = "Hero";
            data.character.characterPrefab = new AssetReference("Hero");
            EngineLoop.RegisterAsset("Hero", HeroPrefab());
            EngineLoop.RegisterAsset("Prefabs/RingController", GameScenes.Prefab<RingAnchorController>("RingController").gameObject);
            data.character.startingInventoryMask = New<ScriptableMask>();
            data.characterManifest.list.Add(data.character);
            data.sceneReady = New<BoolVariable>();
            data.damageNumberScale = New<FloatVariable>();
            data.aimingMode = New<IntVariable>();
            data.cameraShake = New<IntVariable>();
            data.languageChanged = New<VoidEvent>();
            return data;
        }

        /// <summary>
        /// The hero prefab: its movement, the item mounting points on its back and the weapon
        /// anchors around it (one layer of anchors), no model.
        /// </summary>
        private static GameObject HeroPrefab()
        {
            var hero = GameScenes.Prefab<Hero>("Hero");
            GameScenes.AddTo<HeroMovement>(hero.gameObject);
            GameScenes.AddTo<PointContainer>(hero.gameObject);
            GameScenes.AddTo<MountingManager>(hero.gameObject);
            var anchorProfile = New<AnchorProfile>();
            anchorProfile.layers.Add(new AnchorProfile.AnchorLayer());
            GameScenes.AddTo<AnchoringManager>(hero.gameObject)
                .Set("anchorProfile", anchorProfile)
                .Set("containerTransform", GameScenes.Add<Transform>("Anchors", hero))
                .Set("persistentContainerTransform", GameScenes.Add<Transform>("Persistent Anchors", hero));
            return hero.gameObject;
        }

        /// <summary>
        /// A blank prefab: an object with no art, outside the scene.
        /// </summary>
        public static GameObject Prefab(string name) => EngineLoop.Prefab(name);

        /// <summary>
        /// A blank material.
        /// </summary>
        public static Material Material() => new Material(Shader.Find("Standard"));

        /// <summary>
        /// An object with a blank mesh and material: in the scene under parent, or a prefab.
        /// </summary>
        public static GameObject Mesh(string name, Component parent, bool prefab = false)
        {
            var go = prefab ? EngineLoop.Prefab(name) : new GameObject(name);
            if (parent != null)
            {
                go.transform.SetParent(parent.transform, false);
            }
            GameScenes.AddTo<MeshFilter>(go).sharedMesh = new Mesh();
            GameScenes.AddTo<MeshRenderer>(go).sharedMaterial = Material();
            return go;
        }

        /// <summary>
        /// A post-processing profile holding one effect of each given type.
        /// </summary>
        public static VolumeProfile Profile(params System.Type[] effects)
        {
            var profile = New<VolumeProfile>();
            foreach (var type in effects)
            {
                profile.components.Add((VolumeComponent)ScriptableObject.CreateInstance(type));
            }
            return profile;
        }

        /// <summary>
        /// A new data asset, with its serialized fields as an asset file gives them.
        /// </summary>
        public static T New<T>() where T : ScriptableObject => GameScenes.Asset<T>();

        private static T Named<T>(T asset, string name) where T : Object
        {
            asset.name = name;
            return asset;
        }

        /// <summary>
        /// A new asset of type T, registered for Resources.Load under path.
        /// </summary>
        private static T Asset<T>(string path) where T : ScriptableObject
        {
            var asset = Named(New<T>(), path.Substring(path.LastIndexOf('/') + 1));
            EngineLoop.RegisterAsset(path, asset);
            return asset;
        }
    }
}
