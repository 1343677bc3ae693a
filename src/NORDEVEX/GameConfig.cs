using System;
using NORDEVEX.FSM;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Build and tuning settings of the game, loaded from Resources ("GameConfig").
    /// </summary>
    [CreateAssetMenu(menuName = "Database/GameConfig")]
    public class GameConfig : ScriptableObject
    {
        /// <summary>
        /// Delay before a weapon looks for a new target: max with one weapon, reduceStep less per
        /// extra weapon, never below min.
        /// </summary>
        [Serializable]
        public struct ProximitySpotFindingDelay
        {
            public float min;
            public float max;
            public float reduceStep;
        }

        [Header("Build")]
        public BuildTarget buildTarget = BuildTarget.Main;
        public bool isReleaseBuild;
        public bool isBetaBuild;
        public bool isSteamBuild;
        public bool isUsingBackendService;
        /// <summary>
        /// Where the game starts: the main menu (MenuStart), the start area (StartArea) or straight
        /// in a run (InGame).
        /// </summary>
        [SerializeField] private MasterGameState startMode = MasterGameState.MenuStart;
        [SerializeField] private ArmoryRoomItemManifest armoryManifestMain;
        [SerializeField] private ArmoryRoomItemManifest armoryManifestDemo;

        [Header("Language")]
        public bool useLanguageControl;
        public bool useLanguageKorean;

        [Header("Links")]
        public string discordURL;
        public string otherGameURL;

        [Header("Run")]
        public int standardFloorCount = 20;
        public DifficultyID maxDifficulty = DifficultyID.GrandMaster;
        public bool manualSwitchNextStage;
        public bool useStartingSelectOption = true;
        public bool useUIEntranceFloorToEnterGame = true;
        public bool useUIArmoryRoom;

        [Header("Hero")]
        public float heroMovementSpeedBase = 5f;
        public float heroMovementSpeedIncreaseMultiplier = 1f;
        public float heroDamageInvulnerablePeriod = 0.5f;
        public float attractDistanceBase = 0.1f;
        public float proximitySpotScale = 1f;
        public float proximitySpotDefaultLife = 1f;
        public ProximitySpotFindingDelay proximitySpotFindingDelay = new ProximitySpotFindingDelay { min = 0.5f, max = 1f, reduceStep = 0.1f };

        [Header("Inventory")]
        public int numberInventorySpace = 1;
        public bool useInventoryTemporaryPosition = true;
        public int numberTemporaryPosition = 1;
        public bool enableLockItemRoll = true;
        public bool enableItemCombining;
        public ItemFilter itemFilter;
        public float pricePassiveRefund;

        [Header("Item roll assist")]
        public float rollAssist_MedianModifier = 1f;
        public float rollAssist_PreferredTagChanceFactor;
        public float rollAssist_UniqueItemChanceModifier = 1f;

        [Header("Chests and drops")]
        /// <summary>Gold per chest, x inclusive to y exclusive.</summary>
        public Vector2Int numberGoldInChest = new Vector2Int(3, 6);
        /// <summary>Chest health: (level + 1) * x + y.</summary>
        public Vector2 chestHealthConfig;
        /// <summary>Item bomb damage to enemies: (level + 1) * x + y.</summary>
        public Vector2 itemBombDamageEnemyConfig;
        /// <summary>Item bomb damage to the hero: (level + 1) * x + y.</summary>
        public Vector2 itemBombDamageHeroConfig;
        public Vector2Int numberMetaCurrencyFinalBossDrop;

        public bool StartModeIsMainMenu => startMode == MasterGameState.MenuStart;
        public bool StartModeIsStartArea => startMode == MasterGameState.StartArea;
        public bool StartModeIsGameplay => startMode == MasterGameState.InGame;

        /// <summary>
        /// The armory manifest of the build target: the demo's for a demo build, else the main one.
        /// </summary>
        public ArmoryRoomItemManifest ArmoryManifest => buildTarget == BuildTarget.Demo ? armoryManifestDemo : armoryManifestMain;
    }
}
