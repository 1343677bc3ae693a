/*
 * Plain data types, structs with public fields plus a few enums, that configure combat and enemy
 * actions, final-boss sword attacks, their indicators and sounds, dashes, drops, armory previews,
 * paged item layouts, credits and shields. None of them has methods; other code reads the values.
 * Types marked System.Serializable can be saved and edited through Unity serialization. Several
 * structs nest others; FinalBossSwordWeaponAttackData, for example, groups a setup type for each
 * of the four sword attacks.
 */
#region Using Directives

using NORDEVEX;
using UnityEngine;

#endregion
namespace NORDEVEX
{
    /// <summary>
    /// Timing for a repeated attack action, with a random jitter pair and a delay before the action
    /// ends.
    /// </summary>
    [System.Serializable]
    public struct ActionTimeData
    {
        public float delayBeforeAttack;
        public float durationAttack;
        public Vector2 jitter;
        /// <summary>
        /// Stored as a float even though it counts attacks, so any rounding is up to the code that
        /// reads it.
        /// </summary>
        public float numberOfAttack;
        public float timeResetDataOrigin;
        public float timeWaitBeforeEndAction;
    }
    /// <summary>
    /// Internal and not serializable, unlike most types here. A struct cannot be null, so isNotNull
    /// marks an empty value; default(ActualItemParameters) has it false.
    /// </summary>
    struct ActualItemParameters
    {
        public float secondaryDamage;
        public bool isNotNull;
    }
    /// <summary>
    /// Weapons have their own spawn offset and rotation offset, next to the pair used for other
    /// items.
    /// </summary>
    [System.Serializable]
    public struct ArmoryPreviewItemData
    {
        public float speedItemDynamic;
        public Vector3 offsetSpawnItem;
        public Vector3 offsetSpawnWeaponItem;
        public Vector3 offsetItemRotation;
        public Vector3 offsetWeaponItemRotation;
        public AnimationCurve animationItemDynamic;
        public float animationScale;
    }
    [System.Serializable]
    public struct AttackRangedPattern
    {
        public float playBackSpeed;
        public int numbersWave;
        public int numberProjectilePerWave;
        /// <summary>
        /// Range limits rotateAngle to 0–179 only in the inspector; code that sets the field
        /// directly can go past it.
        /// </summary>
        [Range(0f, 179f)]
        public float rotateAngle;
        public AttackRangedType attackRangedType;
        public ProjectileType projectileType;
        /// <summary>
        /// An int, unlike the float chance fields in the other structs here.
        /// </summary>
        public int chance;
        public bool usePatternAtPermanentLevel;
        public System.Collections.Generic.List<int> levels;
    }
    [System.Serializable]
    public enum AttackRangedType
    {
        RotateFollowHero,
        Circular
    }
    [System.Serializable]
    public enum AttackSet
    {
        SwordWeapon,
        /// <summary>
        /// SetFirst has the same value as SwordWeapon, 0, so the two compare equal and turning that
        /// value into a string may give either name.
        /// </summary>
        SetFirst = SwordWeapon
    }
    /// <summary>
    /// Pairs an attack set with a NodeCanvas behaviour tree and a list of final-boss weapon
    /// entries.
    /// </summary>
    [System.Serializable]
    public struct AttackSetData
    {
        public AttackSet attackSet;
        public NodeCanvas.BehaviourTrees.BehaviourTree behaviourTree;
        public System.Collections.Generic.List<FinalBossWeaponData> weaponData;
    }
    [System.Serializable]
    public struct BossFloating
    {
        public AnimationCurve floatingAnimationCurve;
        public float scaleTime;
        public float scaleValue;
    }
    [System.Serializable]
    public struct BreakableDropChance
    {
        public BreakableEntityType type;
        public float dropChance;
    }
    /// <summary>
    /// Five separate chances; nothing here makes them add up to any total.
    /// </summary>
    [System.Serializable]
    public struct ChanceAttackSkill
    {
        public float chanceDash;
        public float chanceAttackSkill1;
        public float chanceAttackSkill2;
        public float chanceAttackSkill3;
        public float chanceAttackSkill4;
    }
    /// <summary>
    /// Records the highest difficulty tier reached for one game level.
    /// </summary>
    [System.Serializable]
    public struct CompletedLevel
    {
        public GameLevel level;
        public DifficultyID maxTierReached;
    }
    [System.Serializable]
    public enum CountByWeaponType
    {
        All,
        ByCategory
    }
    [System.Serializable]
    public struct CurseStatusData
    {
        public float duration;
        public float slowValue;
        public float ratioDamageBase;
    }
    [System.Serializable]
    public struct DashData
    {
        public float delayBeforeDash;
        public float dashDistance;
        public float dashDuration;
        /// <summary>
        /// A DOTween easing type for the dash movement.
        /// </summary>
        public DG.Tweening.Ease dashEase;
        public float dashCooldown;
        /// <summary>
        /// Limited to 0–1 in the inspector, so it reads as a probability.
        /// </summary>
        [Range(0f, 1f)]
        public float chanceDashForwardHero;
        [Tooltip("Radius Get Target Position When Dash Forward Hero")]
        public float radiusGetTargetPos;
    }

    [System.Serializable]
    public enum DashSide
    {
        Front,
        Back,
        Left,
        Right
    }
    [System.Serializable]
    public struct DataEachPage
    {
        public System.Collections.Generic.List<DataItem> page;
    }
    /// <summary>
    /// pageNumber is stored in each item as well as being implied by the DataEachPage list that
    /// holds it. Nothing here keeps the two in step.
    /// </summary>
    [System.Serializable]
    public struct DataItem
    {
        public int pageNumber;
        public ArmoryShopItemData armoryShopItemData;
        public ItemID itemID;
        public InstancedItem instancedItem;
        public Vector2Int position;
        public Dir dir;
    }
    [System.Serializable]
    public struct DefaultEliteModifier
    {
        public float damageModifier;
        public float healthModifier;
        public float speedModifier;
        /// <summary>
        /// Only this modifier is limited by Range; the damage, health and speed modifiers have no
        /// bounds.
        /// </summary>
        [Range(0f, 1f)]
        public float attackChangeModifier;
    }
    /// <summary>
    /// nameMembers and listTranslation are separate lists, and nothing here ties their lengths
    /// together.
    /// </summary>
    [System.Serializable]
    public struct DetailsTypeCredits
    {
        public TypeCredits typeCredits;
        public System.Collections.Generic.List<string> nameMembers;
        public System.Collections.Generic.List<CreditsTranslationMember> listTranslation;
    }
    public enum DirectionAxis
    {
        Vertical,
        Horizontal
    }
    public enum EquipmentType
    {
        /// <summary>
        /// None comes first, so a default-initialized EquipmentType is None.
        /// </summary>
        None,
        Weapon,
        Armor,
        Shield,
        Belt,
        Ring,
        Amulet,
        Boots,
        Gloves,
        Helmet,
        Book
    }
    [System.Serializable]
    public struct FinalBossAttack4ChargeData
    {
        public float delayBeforeCharge;
        public float durationCharge;
        public TimingProfile attackChargeTiming;
        public Vector3 anchorPosition;
    }
    /// <summary>
    /// Used by both the sword attack 1 and attack 4 data, so one setup type governs both
    /// indicators.
    /// </summary>
    [System.Serializable]
    public struct FinalBossIndicatorSetting
    {
        public GameObject indicatorPrefab;
        public float offsetYIndicator;
        public float radiusIndicator;
        public float fadeInDuration;
        public float fadeOutDuration;
    }
    public enum FinalBossSkillState
    {
        /// <summary>
        /// None is the enum's default value.
        /// </summary>
        None,
        InSkill,
        Launch
    }
    [System.Serializable]
    public struct FinalBossSwordAttack1Data
    {
        [Header("Setup Attack")]
        public GameObject swordAttackPrefab;
        public GameObject vFXImpactOnGround;
        public float delayDestroyVFX;
        /// <summary>
        /// A float, though its name is a count.
        /// </summary>
        public float numberSword;
        public float durationThrust;
        public float radiusGetTargetPosition;
        public float attackSpeed;
        public DG.Tweening.Ease thrustEase;
        public float rotationWeaponAxisZ;
        public float delayTimeBeforeThrust;
        [Header("Setup Sword")]
        public string swordObjectName;
        public string vFXObjectName;
        public float swordTipLenght;
        public float radiusSword;
        /// <summary>
        /// The fields under this header use the parameter names of DOTween's shake methods:
        /// duration, strength, vibrato, randomness and fadeOut.
        /// </summary>
        [Header("Setup Shake")]
        public DG.Tweening.Ease weaponShakeEase;
        public float shakeDuration;
        public float strength;
        public int vibrato;
        public float randomness;
        public bool fadeOut;
        public FinalBossIndicatorSetting indicatorSetting;
        /// <summary>
        /// FinalBossSwordAttack1Setup, which FinalBossSwordWeaponAttackData embeds, also holds this
        /// field.
        /// </summary>
        public TimingProfile swordThrustTiming;
    }
    [System.Serializable]
    public struct FinalBossSwordAttack1Setup
    {
        public TimingProfile swordThrustTiming;
    }
    [System.Serializable]
    public struct FinalBossSwordAttack2Data
    {
        public int numberAttack;
        public float maxDistanceBlendWeapon;
        public SwordWaveSetup swordWaveSetup;
        /// <summary>
        /// The same setup type is embedded in FinalBossSwordWeaponAttackData as swordWaveConfigure.
        /// </summary>
        public FinalBossSwordAttack2Setup swordData;
    }
    [System.Serializable]
    public struct FinalBossSwordAttack2Setup
    {
        public TargetingConfiguration targetingConfiguration;
        public CurveConfiguration curveConfiguration;
        public float rotationWeaponAxisZ;
        public bool slashFollowHero;
        public VectorStream3 slashCurve;
        public VectorStream3 slashLookAtCurve;
        public TimingProfile slashTimingProfile;
    }
    [System.Serializable]
    public struct FinalBossSwordAttack3Data
    {
        /// <summary>
        /// maxRadiusGyrateWeapon, radiusAddPerDeltaTime and gyrateTimingProfile also appear in
        /// FinalBossSwordWeaponAttackData.
        /// </summary>
        public float radiusAnchorBeforeGyrateWeapon;
        public float maxRadiusGyrateWeapon;
        public float radiusAddPerDeltaTime;
        public float anchorYPosition;
        public FinalBossSwordAttack3TimingProfile gyrateTimingProfile;
        [Header("Sound Config")]
        public float startSfxDelay;
        public float durationSfx;
    }
    [System.Serializable]
    public struct FinalBossSwordAttack3TimingProfile
    {
        public bool hasAppearFadeTime;
        public float appearFadeSpeed;
        public float anticipateSpeed;
        public DG.Tweening.Ease anticipateEase;
        public DG.Tweening.Ease rotateEase;
        public float durationRotate;
        public float speedRotate;
        /// <summary>
        /// Uses the EffectType enum nested in TimingProfile.
        /// </summary>
        public TimingProfile.EffectType disappearType;
        public float disappearSpeed;
        public DG.Tweening.Ease disappearEase;
    }

    [System.Serializable]
    public struct FinalBossSwordAttack4AnchorData
    {
        public VectorStream3 anchorPosition;
        /// <summary>
        /// A Vector2 whose two parts are named for the X and Z axes.
        /// </summary>
        public Vector2 scaleXZ;
        public Vector3 offsetPosition;
    }

    [System.Serializable]
    public struct FinalBossSwordAttack4Data
    {
        public FinalBossSwordAttack4AnchorData anchorData;
        public float offsetTimeGetTargetBeforeCharge;
        public float chargeDistance;
        public DG.Tweening.Ease chargeEase;
        public float rotateSpeed;
        public FinalBossIndicatorSetting indicatorSetting;
        public TimingProfile timingProfile;
    }
    [System.Serializable]
    public struct FinalBossSwordAudioBundle
    {
        /// <summary>
        /// Three bundles for stages of the sword-fall attack, followed by one bundle each for the
        /// other sword moves.
        /// </summary>
        public AudioBundle swordFall_Up;
        public AudioBundle swordFall_StartFall;
        public AudioBundle swordFall_End;

        public AudioBundle swordSlashWave;
        public AudioBundle swordSpin;
        public AudioBundle swordCharge;
        public AudioBundle bossLaunch;
        /// <summary>
        /// The only field here that isn't an AudioBundle.
        /// </summary>
        public float timeStopAnimLaunch;
        public AudioBundle bossDie;
    }
    /// <summary>
    /// Groups direction, radius, height and angle values with a setup type for each of the four
    /// sword attacks, reusing the same types as the attack data structs.
    /// </summary>
    [System.Serializable]
    public struct FinalBossSwordWeaponAttackData
    {
        public Vector3 direction;
        public float radius;
        public float maxRadiusGyrateWeapon;
        public float radiusAddPerDeltaTime;
        public float yPosition;
        public float angle;
        public FinalBossSwordAttack1Setup swordThrustData;
        public FinalBossSwordAttack2Setup swordWaveConfigure;
        public FinalBossSwordAttack3TimingProfile gyrateTimingProfile;
        public FinalBossAttack4ChargeData attackChargeData;
    }
    [System.Serializable]
    public struct FinalBossWeaponData
    {
        public InventoryWeaponData weaponData;
        public int numberWeapon;
    }
    [System.Serializable]
    public struct GoldGivingOnHit
    {
        /// <summary>
        /// Plain ints; nothing here checks that min is at most max.
        /// </summary>
        public int min;
        public int max;
        public int goldGainAmount;
    }

    [System.Serializable]
    public struct GrantShieldAtStartFloorConfig
    {
        public GameObject shieldPrefab;
        public float offsetYSpawnShield;
        public System.Collections.Generic.List<MagicConvertToShieldValue> convertData;
    }
    /// <summary>
    /// Listed from lowest to highest, so the values 0 to 4 rise with quality and can be compared.
    /// </summary>
    public enum GraphicQuality
    {
        Lowest,
        Low,
        Normal,
        High,
        Ultra
    }

    [System.Serializable]
    public enum HealthCalculationMethod
    {
        /// <summary>
        /// None is the default value.
        /// </summary>
        None,
        CurrentHealthPercentage
    }

    [System.Serializable]
    public enum HealthCondition
    {
        /// <summary>
        /// Default comes first and is the enum's default value.
        /// </summary>
        Default,
        GreaterOrEqual,
        MaxHealth
    }

    public enum HeroActions
    {
        /// <summary>
        /// All values sit on one line; None is 0, so it is the default.
        /// </summary>
        None, SwapCharacter, Monolith, Statue, StatueSeal
    }
}
