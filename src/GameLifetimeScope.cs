/*
 * Builds the dependency-injection container for the game scene by registering MonoBehaviours that
 * already exist in the scene when Configure runs, so other code can resolve them by interface.
 * Components on the inspector-listed transforms are registered automatically when their class
 * carries AutoContainerRegisterAttribute. A fixed set of managers is located with FindObjectOfType
 * and exposed either under all their interfaces or only under the ones named. The entity prop
 * provider is picked from possibly several scene copies by a naming rule. Two types are built by
 * the container itself: a shared link manager that does nothing and the master game state machine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using UnityEngine;
using UnityEngine.Playables;
using VContainer;
using VContainer.Unity;

public class GameLifetimeScope : CoreLifetimeScope
{

    /// <summary>
    /// GetComponents in Configure looks only at each listed object itself, not at its children.
    /// </summary>
    [SerializeField] private List<Transform> autoRegisterComponents;
    
    protected override void Configure(IContainerBuilder builder)
    {
        Debug.Log("GameLifeTimeScope Configure..");
        // Set before any registration, so the static scope reference points at this instance from
        // the start of container building.
        CoreLifetimeScope._Instance = this;

        foreach (Transform _transform in autoRegisterComponents)
        {
            foreach (MonoBehaviour _mono in _transform.GetComponents<MonoBehaviour>())
            {
                // Only components whose class carries AutoContainerRegisterAttribute are
                // registered; other components on the same object are skipped.
                if (Attribute.GetCustomAttribute(_mono.GetType(), typeof(AutoContainerRegisterAttribute)) is
                    AutoContainerRegisterAttribute)
                {
                    // Registered under its interfaces only, so it cannot be resolved by its
                    // concrete class.
                    builder.RegisterInstance(_mono).AsImplementedInterfaces();
                }
            }
        }

        // Picks one EntityPropProvider. With exactly one in the scene, that one is used. With none
        // or several, the first whose GameObject name starts with GLOBAL_ is used, and List.Find
        // yields null when no name matches.
        EntityPropProvider instance = FindObjectOfType<EntityPropProvider>();
        EntityPropProvider[] instances = FindObjectsOfType<EntityPropProvider>();
        if (instances.Length == 1)
        {
            instance = instances[0];
        }
        else
        {
            instance = instances.ToList().Find(x => x.name.StartsWith("GLOBAL_"));
        }

        // FindObjectOfType without an argument skips inactive objects; the calls below that pass
        // true also search inactive ones.
        TAGameManager tAGameManager = FindObjectOfType<TAGameManager>();
        CharacterManager characterManager = FindObjectOfType<CharacterManager>();
        DPSTracker dpsTracker = FindObjectOfType<DPSTracker>();

        SoundManager soundManager = FindObjectOfType<SoundManager>();
        ImpactManager impactManager = FindObjectOfType<ImpactManager>();
        AutoSpawnManager autoSpawnManager = FindObjectOfType<AutoSpawnManager>();
        
        UIInventoryManagementScreen uIInventoryManagementScreen = FindObjectOfType<UIInventoryManagementScreen>();
        InventoryDragDropManager inventoryDragDropManager = FindObjectOfType<InventoryDragDropManager>();
        
        MapGenerator mapGenerator = FindObjectOfType<MapGenerator>();
        LightEffectManager lightEffectManager = FindObjectOfType<LightEffectManager>();
        BreakableDropRuleProcessor breakableDropRuleProcessor = FindObjectOfType<BreakableDropRuleProcessor>();
        PlayerDamageNumber playerDamageNumber = FindObjectOfType<PlayerDamageNumber>();
        BreakablePropManager breakablePropManager = FindObjectOfType<BreakablePropManager>();
        
        ChestSpawner chestSpawner = FindObjectOfType<ChestSpawner>();
        SpawnPropManager spawnPropManager = FindObjectOfType<SpawnPropManager>();

        InventoryMovement inventoryMovement = FindObjectOfType<InventoryMovement>();
        InventoryHighlighter inventoryHighlighter = FindObjectOfType<InventoryHighlighter>(true);

        CursorManager cursorManager = FindObjectOfType<CursorManager>();

        ShopItem3DPosition shopPosition = FindObjectOfType<ShopItem3DPosition>(true);

        InventoryTemporaryPosition inventoryTemporary = FindObjectOfType<InventoryTemporaryPosition>(true);
        InventoryTemporaryMovement inventoryTemporaryMovement = FindObjectOfType<InventoryTemporaryMovement>(true);

        PlacementGhosting placementGhosting = FindObjectOfType<PlacementGhosting>(true);

        UIItemInfo oItemInfo = FindObjectOfType<UIItemInfo>();
        UISettingsController settingsController = FindObjectOfType<UISettingsController>(true);
        
        UIArmoryRoomManagementScreen uIArmoryManagementScreen = FindObjectOfType<UIArmoryRoomManagementScreen>();
        TrapManager trapManager = FindObjectOfType<TrapManager>();
        DOTweenECSCleaner dotweenECSCleaner = FindObjectOfType<DOTweenECSCleaner>(true);
        
        ArmoryShopHighlighter armoryShopHighlighter = FindObjectOfType<ArmoryShopHighlighter>(true);
        BonusPowerUpRuntimeManager bonusPowerUpRuntimeManager = FindObjectOfType<BonusPowerUpRuntimeManager>();

        builder.RegisterInstance(tAGameManager).AsImplementedInterfaces();
        builder.RegisterInstance(characterManager).AsImplementedInterfaces();
        builder.RegisterInstance(dpsTracker).AsImplementedInterfaces();
        
        // Exposed only under these three interfaces; any other interface the screen implements is
        // not registered.
        builder.RegisterInstance(uIInventoryManagementScreen)
            .As<IInventoryTooltipManager, IInventoryManager, IInventoryActionManager>();
        builder.RegisterInstance(autoSpawnManager).AsImplementedInterfaces();
        builder.RegisterInstance(soundManager).AsImplementedInterfaces();
        builder.RegisterInstance(impactManager).AsImplementedInterfaces();
        // Also registered as its concrete class so callers can resolve InventoryDragDropManager
        // directly, not only through its interfaces.
        builder.RegisterInstance(inventoryDragDropManager).AsImplementedInterfaces().As<InventoryDragDropManager>();
        builder.RegisterInstance(mapGenerator).AsImplementedInterfaces();
        builder.RegisterInstance(lightEffectManager).AsImplementedInterfaces();
        builder.RegisterInstance(breakableDropRuleProcessor).AsImplementedInterfaces();
        // These explicit As<> registrations expose only the named interface (and the class itself
        // where callers resolve it by class). Any other interface on these components cannot be
        // resolved from this scope.
        builder.RegisterInstance(playerDamageNumber).As<IDamageNumberProvider>();
        builder.RegisterInstance(breakablePropManager).As<IBreakablePropManager>();
        builder.RegisterInstance(chestSpawner).As<IChestSpawner>().AsSelf();
        builder.RegisterInstance(spawnPropManager).As<ISpawnPropManager>();
        builder.RegisterInstance(inventoryMovement).As<IInventoryMovement>();
        builder.RegisterInstance(inventoryHighlighter).As<IInventoryHighlighter>();
        builder.RegisterInstance(cursorManager).As<ICursorManager>().AsSelf();
        builder.RegisterInstance(trapManager).As<ITrapManager>();
        builder.RegisterInstance(dotweenECSCleaner).As<IDOTweenECSCleaner>();
        builder.RegisterInstance(shopPosition).As<IShopItem3DProvider>();
        builder.RegisterInstance(inventoryTemporary).As<IInventoryTemporary>();
        builder.RegisterInstance(inventoryTemporaryMovement).As<IInventoryTemporaryMovement>();
        builder.RegisterInstance(placementGhosting).As<IPlacementGhosting>();
        builder.RegisterInstance(oItemInfo).As<ITooltip>();
        builder.RegisterInstance(settingsController).As<IUISettingsController>();
        builder.RegisterInstance(uIArmoryManagementScreen).AsImplementedInterfaces();
        builder.RegisterInstance(armoryShopHighlighter).As<IArmoryShopHighlighter>();
        builder.RegisterInstance(bonusPowerUpRuntimeManager).As<IBonusPowerUpRuntimeProvider>();
    

        // Built and owned by the container as a singleton; it satisfies ISharedLinkManager with
        // methods that do nothing.
        builder.Register<DummySharedLinkManager>(Lifetime.Singleton).AsImplementedInterfaces();

        builder.RegisterInstance(instance).AsImplementedInterfaces();
        
        LevelManager levelManager = FindObjectOfType<LevelManager>();
        builder.RegisterInstance(levelManager).AsImplementedInterfaces();

        // Registered by type, so the container constructs it and keeps one instance for this
        // scope.
        builder.Register<MasterGameStateMachine>(Lifetime.Singleton).AsSelf();
    }

    public class DummySharedLinkManager : ISharedLinkManager
    {
        public void ProcessHealthLinkHits(Unity.Collections.NativeList<HealthLinkHit> hits)
        {
        }

        /// <summary>
        /// Returns 0 for every call and ignores all arguments.
        /// </summary>
        public int CreateHealthLink(float totalHealth, Unity.Mathematics.float3 position, BuffDomainType buffDomainType, float buffDomainRadius)
        {
            return 0;
        }
    }
}
