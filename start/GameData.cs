using System.Collections.Generic;
using NORDEVEX;
using NORDEVEX.Collector;
using NORDEVEX.UI;
using I2.Loc;
using TMPro;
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
    public partial class GameData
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
        public ColorSchemeCollection tierColors;
        public List<ScreenEffectManager.TransitionEffectConfiguration> transitionEffects = new List<ScreenEffectManager.TransitionEffectConfiguration>();
        public DifficultyModifierData difficulty;
        public CharacterData character;
        public BoolVariable sceneReady;
        public FloatVariable damageNumberScale;
        public IntVariable aimingMode;
        public IntVariable cameraShake;
        public IntVariable showDPS;
        public FloatVariable brightness;
        public StringVariable language;
        public VoidEvent languageChanged;
        public List<VirtualCameraProfile> cameraAngles;

        public static GameData Register()
        {
            var data = new GameData();
            data.gameConfig = Asset<GameConfig>("GameConfig");
            data.gameConfig.Set("armoryManifestMain", Named(New<ArmoryRoomItemManifest>(), "ArmoryManifest"));
            // The player picks the language in the settings.
            data.gameConfig.useLanguageControl = true;
            // A run that ends is sent to the run-record server's client, loaded from its prefab.
            data.gameConfig.isUsingBackendService = true;
            EngineLoop.RegisterAsset("BackendService", GameScenes.Prefab<BackendService>("BackendService").gameObject);
            RegisterLanguages();
            data.itemManifest = Asset<InventoryItemManifest>("Manifests/InventoryItemManifest");
            data.passiveManifest = Asset<PassiveDataManifest>("Manifests/PassiveDataManifest");
            var conditions = Asset<ConditionManifest>("Manifests/ConditionManifest_MAIN");
            data.RegisterTooltip();
            data.difficulty = Named(New<DifficultyModifierData>(), "Difficulty");
            var difficulties = Asset<DifficultyManifest>("Manifests/DifficultyManifest");
            difficulties.levels.Add(new DifficultyManifest.DifficultyLevel { difficulties = { data.difficulty } });
            data.RegisterProps();
            data.RegisterCharacter();
            data.RegisterCharacters();
            data.RegisterStations(conditions);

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
            data.tagManifest = New<TagManifest>();
            data.resolutionData = New<ResolutionData>().Set("definitions", new List<ResolutionDefinition> { ShopLayout() });
            data.tierColors = New<ColorSchemeCollection>();
            data.tierColors.cellSchemes.colors.Add(new TierScheme.TierColor { tier = ItemRarity.Common });
            data.sceneReady = New<BoolVariable>();
            data.damageNumberScale = New<FloatVariable>();
            data.aimingMode = New<IntVariable>();
            data.cameraShake = New<IntVariable>();
            data.showDPS = New<IntVariable>();
            data.brightness = New<FloatVariable>();
            data.language = New<StringVariable>();
            data.languageChanged = New<VoidEvent>();
            data.cameraAngles = new List<VirtualCameraProfile>
            {
                CameraAngle("Default", new Vector3(50f, 0f, 0f), new Vector3(0f, 12f, -10f)), CameraAngle("Top", new Vector3(70f, 0f, 0f), new Vector3(0f, 16f, -6f))
            };
            data.RegisterRun();
            data.RegisterBosses();
            return data;
        }

        /// <summary>
        /// The game's language source, which the localisation package loads itself: the languages
        /// that the settings offer, no terms.
        /// </summary>
        private static void RegisterLanguages()
        {
            var source = new LanguageSourceData();
            source.languages.AddRange(new[] { "English", "Japanese", "Korean", "Russian", "Simplified Chinese", "Traditional Chinese", "German", "Vietnamese" });
            LocalizationManager.AddSource(source);
        }

        /// <summary>
        /// A camera angle of the run's camera, named after its type.
        /// </summary>
        private static VirtualCameraProfile CameraAngle(string type, Vector3 rotation, Vector3 offset)
        {
            var profile = Named(New<VirtualCameraProfile>(), "Camera " + type);
            profile.profileName = profile.name;
            profile.profileType = type;
            profile.cameraRotation = rotation;
            profile.followOffset = offset;
            return profile;
        }

        /// <summary>
        /// The tooltips' line prefab (a text) for every line style, the weapon stats' number
        /// formats, and the stat panel's rows: health, armor and crit chance.
        /// </summary>
        private void RegisterTooltip()
        {
            var line = EngineLoop.Prefab("Tooltip Line");
            GameScenes.AddTo<RectTransform>(line);
            GameScenes.AddTo<TextMeshProUGUI>(line);
            GameScenes.AddTo<Localize>(line);
            var style = Asset<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            foreach (UILineStyle lineStyle in System.Enum.GetValues(typeof(UILineStyle)))
            {
                style.styleInfos.Add(new UITooltipStyleManifest.StyleInfo { lineStyle = lineStyle, linePrefab = line });
            }
            Asset<WeaponStatFormatManifest>("Manifests/WeaponStatFormatManifest").Set("formats", new List<WeaponStatFormat>
            {
                new WeaponStatFormat(WeaponStatType.Damage, "F0"), new WeaponStatFormat(WeaponStatType.DPS, "F1"),
                new WeaponStatFormat(WeaponStatType.CritChance, "F0"), new WeaponStatFormat(WeaponStatType.CritModifier, "F0"),
                new WeaponStatFormat(WeaponStatType.Range, "F0"), new WeaponStatFormat(WeaponStatType.LifeSteal, "F0"),
                new WeaponStatFormat(WeaponStatType.AttackSpeed, "0.##")
            });
            Asset<ColorSchemeCollection>("TierColorSchemes");
            Asset<WeaponSplineShapeManifest>("Manifests/WeaponSplineShapeManifest");
            Asset<StatManifest>("Manifests/StatManifest").list.Add(new StatManifest.StatGroup
            {
                listStat = new List<StructStatValue>
                {
                    new StructStatValue { key = "currentHealth" }, new StructStatValue { key = "armor", statID = PowerUpStatID.Armor },
                    new StructStatValue { key = "critChance" }
                }
            });
        }

        /// <summary>
        /// The inventory screen's layout: the shop's three offer groups side by side and its five
        /// offers a unit behind them, at full size.
        /// </summary>
        private static ResolutionDefinition ShopLayout()
        {
            var layout = new ResolutionDefinition { shopRatioScale = 0f };
            for (int i = 0; i < 5; i++)
            {
                if (i < 3)
                {
                    layout.shopItem3DPositions.listPositionContainItemShop3D.Add(new Vector3(i, 0f, 0f));
                }
                layout.shopItem3DPositions.listPositionItemShop3D.Add(new Vector3(i, 0f, 1f));
            }
            return layout;
        }

        /// <summary>
        /// The props spawned as entities: the chest, the poison cloud and two gold pickups (the
        /// currency mapping needs two ranges).
        /// </summary>
        private void RegisterProps()
        {
            entityPropManifest = Asset<EntityPropManifest>("Manifests/EntityPropManifest");
            foreach (var propID in new[] { EntityPropID.Chest, EntityPropID.PoisonCloud01, EntityPropID.Gold01, EntityPropID.Gold02 })
            {
                entityPropManifest.props.Add(new EntityPropManifest.PropEntry { propID = propID, prefab = Prefab(propID.ToString()) });
            }
            entityPropManifest.currenciesProps.Add(new EntityPropManifest.CurrencyProp { propID = EntityPropID.Gold01, min = 1 });
            entityPropManifest.currenciesProps.Add(new EntityPropManifest.CurrencyProp { propID = EntityPropID.Gold02, min = 10 });
        }

        /// <summary>
        /// One character, its hero prefab (an Addressable) and the stat tables its manager reads.
        /// </summary>
        private void RegisterCharacter()
        {
            character = Named(New<CharacterData>(), "Hero");
            character.characterName = "Hero";
            character.characterPrefab = new AssetReference("Hero");
            character.startingInventoryMask = New<ScriptableMask>();
            characterManifest = Asset<CharacterDataManifest>("Manifests/CharacterDataManifest");
            characterManifest.list.Add(character);
            var archetype = New<CharacterArchetypeData>();
            archetype.aspects.Add(character);
            characterManifest.archetypes.Add(archetype);
            EngineLoop.RegisterAsset("Hero", HeroPrefab());
            EngineLoop.RegisterAsset("Prefabs/RingController", GameScenes.Prefab<RingAnchorController>("RingController").gameObject);
            statScaling = GameScenes.Asset<CharacterStatScalingConfig>(config =>
            {
                config.shieldStartFloorData.convertData.Add(new MagicConvertToShieldValue { magicPowerRangeMin = 0f });
                config.shieldStartFloorData.convertData.Add(new MagicConvertToShieldValue { magicPowerRangeMin = 10f, shieldValue = 0.5f });
            });
        }

        /// <summary>
        /// The hero prefab: its body (a collider and a rigidbody), its movement, death and flash, the item mounting points on its back, the weapon
        /// anchors around it (one layer of four) and its dash trail, no model.
        /// </summary>
        private static GameObject HeroPrefab()
        {
            var hero = GameScenes.Prefab<Hero>("Hero");
            // On the hero's layer, which the final boss's weapons hurt.
            hero.gameObject.layer = LayerMask.NameToLayer("Hero");
            // Its body, which walks into the start area's trigger areas.
            var body = GameScenes.AddTo<BoxCollider>(hero.gameObject);
            body.center = new Vector3(0f, 1f, 0f);
            body.size = new Vector3(1f, 2f, 1f);
            GameScenes.AddTo<Rigidbody>(hero.gameObject).useGravity = false;
            GameScenes.AddTo<HeroMovement>(hero.gameObject);
            // Its body's death and revive, and its flash when hurt.
            GameScenes.AddTo<Character>(hero.gameObject);
            GameScenes.AddTo<HeroFlash>(hero.gameObject);
            GameScenes.AddTo<PointContainer>(hero.gameObject);
            GameScenes.AddTo<MountingManager>(hero.gameObject);
            // The weapons' anchors: four points around the hero at shoulder height, and as many for held weapons.
            var points = new[] { new Vector3(-1f, 1f, 0f), new Vector3(1f, 1f, 0f), new Vector3(0f, 1f, -1f), new Vector3(0f, 1f, 1f) };
            var anchorProfile = New<AnchorProfile>();
            anchorProfile.layers.Add(new AnchorProfile.AnchorLayer { curve = new VectorStream3 { stream = points } });
            var anchors = GameScenes.Add<Transform>("Anchors", hero);
            for (int i = 0; i < points.Length; i++)
            {
                GameScenes.Add<Transform>("point_" + i, anchors).localPosition = points[i];
            }
            GameScenes.AddTo<AnchoringManager>(hero.gameObject)
                .Set("anchorProfile", anchorProfile)
                .Set("containerTransform", anchors)
                .Set("persistentContainerTransform", GameScenes.Add<Transform>("Persistent Anchors", hero));
            var dashTrail = GameScenes.Add<TrailsFX.TrailEffect>("Dash Trail", hero);
            dashTrail.target = hero.transform;
            GameScenes.AddTo<DashProvider>(hero.gameObject).Set("trailsEffects", new List<TrailsFX.TrailEffect> { dashTrail });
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
