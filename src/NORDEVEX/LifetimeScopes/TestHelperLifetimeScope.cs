/*
 * Builds a dependency container for test scenes on top of CoreLifetimeScope. Configure registers
 * the scene components under their implemented interfaces and adds singleton classes whose methods
 * do nothing, so code asking for tooltip, inventory-action or shared-link services can resolve
 * them without the real UI.
 */
using NORDEVEX.UI;
using VContainer;
using VContainer.Unity;

namespace NORDEVEX.LifetimeScopes
{
    class DummyTooltipManager : IInventoryTooltipManager
    {
        /// <summary>
        /// Never supplies a tooltip and never allows a context menu; CanStartDrag has no setter, so
        /// it stays false.
        /// </summary>
        public ITooltip ResolveTooltip(InventoryItemData itemData)
        {
            return null;
        }

        public void LockTooltip(GridPlacedItem placedItem, bool isLock)
        {
        }

        public bool CanActivateContextMenu(GridPlacedItem placedItem)
        {
            return false; 
        }
        public bool CanStartDrag { get; }
        public bool IsShowingContextMenu { get; set; }

        public bool IsLockTooltip => false;
        public bool IsShowingTooltip { get; set; }
    }

    class DummyInventoryActionManager: IInventoryActionManager
    {
        public void BeginCombineAction(GridPlacedItem placedItem)
        {
        }

        public void HandlePlacedItemClick(GridPlacedItem placedItem)
        {
        }
    }

    class DummmyCtxMenuManager
    {
    }

    public class TestHelperLifetimeScope : CoreLifetimeScope
    {
        [UnityEngine.SerializeField]
        EntityPropProvider entityPropProvider;
        [UnityEngine.SerializeField]
        CursorSetter cursorSetter;
        [UnityEngine.SerializeField]
        InventoryDragDropManager dragDropManager;

        protected override void Configure(IContainerBuilder builder)
        {
            // Stores this scope in _Instance before any registration is made.
            _Instance = this;
            // entityPropProvider is always registered, while the cursor setter and drag-drop
            // manager below are skipped when they are not assigned in the Inspector.
            builder.RegisterInstance<EntityPropProvider>(entityPropProvider).AsImplementedInterfaces();
            if(cursorSetter)
            builder.RegisterInstance<CursorSetter>(cursorSetter).AsImplementedInterfaces();            
            if(dragDropManager)
            builder.RegisterInstance<InventoryDragDropManager>(dragDropManager).AsImplementedInterfaces();
            builder.Register<global::GameLifetimeScope.DummySharedLinkManager>(Lifetime.Singleton).AsImplementedInterfaces();
            builder.Register<DummyTooltipManager>(Lifetime.Singleton).AsImplementedInterfaces();
            builder.Register<DummmyCtxMenuManager>(Lifetime.Singleton).AsImplementedInterfaces();
            builder.Register<DummyInventoryActionManager>(Lifetime.Singleton).AsImplementedInterfaces();
        }
    }
}
