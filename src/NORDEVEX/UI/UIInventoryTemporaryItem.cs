/*
 * Drives one item in the temporary inventory area as a 3D grid-style model with a right-click
 * context menu for selling it, moving it back to the main inventory, or cancelling. Awake resolves
 * services from the shared container and subscribes the buy button's mouse events, which OnDestroy
 * later unsubscribes. Several base hooks are overridden as empty so base lighting, rotation and
 * scaling do nothing here, and the idle bob animation is replaced. Each menu action closes and
 * unlocks the tooltip, then toggles the temporary inventory's LockHighlight around its
 * disable/enable highlight events. With non-mouse input, the highlight is moved to another
 * temporary item before this one is removed.
 */
using System.Collections.Generic;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIInventoryTemporaryItem : UIShopItem3D
    {
        /// <summary>
        /// Filled by AddVFXDissolveTemporaryItem and exposed through ParticleSystems; entries are
        /// only appended in this class, never cleared.
        /// </summary>
        private List<ParticleSystem> _particleSystems = new List<ParticleSystem>();
        
        /// <summary>
        /// Optional; when unassigned, AddVFXDissolveTemporaryItem spawns nothing and
        /// ParticleSystems stays empty.
        /// </summary>
        [Header("Item Temporary Dissolve")]
        [SerializeField] private GameObject vfxDissolvePrefab;
        
        private IInventoryManager _inventoryManager;
        private IInventoryTooltipManager _inventoryTooltipManager;
        private ICharacterActor _characterActor;
        private ISoundPlayer _soundPlayer;
        private IShopItem3DProvider _shopItem3DProvider;
        private IInventoryTemporary _inventoryTemporary;
        private IInventoryTemporaryMovement _inventoryTemporaryMovement;
        private IInventoryMovement _inventoryMovement;
        private ICursorManager _cursorManager;
        private ICursorSetterManager _cursorSetterManager;

        /// <summary>
        /// Read only by InstantiateItemPrefab as the origin cell handed to GridPlacedItem.Setup, so
        /// a value assigned after that call does not move the placed item.
        /// </summary>
        private Vector2Int _gridOrigin = Vector2Int.zero;

        /// <summary>
        /// This item's slot index, written into the temporary inventory's CurrentTemporaryPosition
        /// whenever the tooltip is hovered.
        /// </summary>
        private int _inventoryIndex = 0;
        public List<ParticleSystem> ParticleSystems => _particleSystems;
        public GameObject VFXDissolveObject => _vfxDissolveObject;
        public int InventoryIndex { get => _inventoryIndex; set => _inventoryIndex = value; }
        public Vector2Int GridOrigin { get => _gridOrigin; set => _gridOrigin = value; }

        /// <summary>
        /// Becomes true in Start; until then EnableHighlightCell and DisableHighlight do nothing.
        /// </summary>
        public bool _ready = false;
        private GameObject _vfxDissolveObject;

        /// <summary>
        /// Resolves every service eagerly, yet later methods still use ??= so they work if one is
        /// null. Hover both starts the provider light and calls SetLight, and exit ends the light.
        /// </summary>
        protected override void Awake()
        {
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            _inventoryTooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>();
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _shopItem3DProvider = CoreLifetimeScope.SharedContainer.Resolve<IShopItem3DProvider>();
            _inventoryTemporary = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporary>();
            _inventoryTemporaryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporaryMovement>();
            _inventoryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryMovement>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _cursorSetterManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorSetterManager>();
            
            if (HaveBuyButton)
            {
                buyButton.eventOnMouseClick += HandleOnClick;
                buyButton.eventOnMouseHover += HandleOnHover;
                buyButton.eventOnMouseExit += HandleOnExit;
                buyButton.eventOnMouseHover += _shopItem3DProvider.StartLight;
                buyButton.eventOnMouseHover += SetLight;
                buyButton.eventOnMouseExit += _shopItem3DProvider.EndLight;
            }
        }

        protected void Start()
        {
            _ready = true;
        }
        
        /// <summary>
        /// Left empty because lighting is wired to the buy button in Awake instead of through the
        /// base hooks.
        /// </summary>
        protected override void AddEventLight()
        {
        }

        protected override void AddTooltipEventLight()
        {
        }

        protected override void RemoveEventLight()
        {
        }

        protected override void RemoveTooltipEventLight()
        {
        }
        
        /// <summary>
        /// Ignores the itemPrefab and scale arguments and instantiates the temporary inventory's
        /// grid placement prefab instead. Returns the first child of that instance, or null when it
        /// has no GridPlacedItem.
        /// </summary>
        protected override GameObject InstantiateItemPrefab(GameObject itemPrefab, Transform parentTransform, Vector3 parentScale, Vector3 deepChildScale)
        {
            GameObject instancedItem = Instantiate(_inventoryTemporary.GridPlaceItemPrefab, parentTransform);
            instancedItem.gameObject.name = "Item_" + _instancedItem.ItemData.name;
            GameObject inventoryGridObject = _inventoryManager.CharacterInventoryGrid;

            // Copies the character inventory grid's scale onto the parent's parent so the item
            // renders at the same size as in that grid.
            parentTransform.parent.localScale = inventoryGridObject.transform.localScale;

            transform.localPosition = new Vector3(transform.localPosition.x, 0.05f, transform.localPosition.z);
            
            var itemPrefabGridPlacedItem = instancedItem.GetComponent<GridPlacedItem>();
            if (itemPrefabGridPlacedItem)
            {
                var width = _instancedItem.ItemData.width;
                var height = _instancedItem.ItemData.height;
                
                // An item wider than tall faces RIGHT; otherwise, squares included, it faces UP.
                // Width 3, height 1 gives RIGHT and p = (3, 1, 0). Width 1, height 2 gives UP and
                // p = (2, 0, 0).
                Dir dir = height < width ? Dir.RIGHT : Dir.UP;
                InventoryGrid grid = inventoryGridObject.GetComponent<InventoryGrid>();
                Vector3 p = new Vector3(dir == Dir.UP ? height : width, dir == Dir.RIGHT ? height : 0, 0);
                itemPrefabGridPlacedItem.Setup(_instancedItem.ItemData, _instancedItem, grid, GridOrigin, p, dir);

                // Depends on the prefab's hierarchy: the mesh sits at child 0 of child 0 of the
                // returned child, and GetChild throws if any level is missing.
                var instancedItemChild = instancedItem.transform.GetChild(0).gameObject;
                var childObject = instancedItemChild.transform.GetChild(0).GetChild(0);

                // Remove GridItemController
                Destroy(instancedItemChild.GetComponent<GridItemController>());
                
                // Clone the material to avoid affecting other items
                if (_weaponItemMaterialInstance == null)
                {
                    // Cloned only when no instance exists yet, so later calls keep the first
                    // clone.
                    _weaponItemMaterialInstance = Instantiate(childObject.GetComponent<MeshRenderer>().sharedMaterial);
                    childObject.GetComponent<MeshRenderer>().material = _weaponItemMaterialInstance;
                }
                
                return instancedItemChild;
            }

            return null;
        }
        
        /// <summary>
        /// The spawned VFX takes childObject's layer on every transform so it renders with the
        /// item. Each particle system emits from childMeshRenderer and is stopped and set not to
        /// loop, so it plays once only when started elsewhere; ParticleSystems collects each one.
        /// </summary>
        protected override void AddVFXDissolveTemporaryItem(GameObject childObject)
        {
            if (vfxDissolvePrefab == null)
            {
                return;
            }

            _vfxDissolveObject = Instantiate(vfxDissolvePrefab, childObject.transform);

            foreach (Transform transform in _vfxDissolveObject.GetComponentsInChildren<Transform>())
            {
                transform.gameObject.layer = childObject.layer;
            }

            foreach (var particleSystem in _vfxDissolveObject.GetComponentsInChildren<ParticleSystem>())
            {
                var particleSystemShapeModule = particleSystem.shape;
                particleSystemShapeModule.meshRenderer = childMeshRenderer;
                
                particleSystem.Stop();
                var particleSystemMainModule = particleSystem.main;
                particleSystemMainModule.loop = false;

                // Tiny items get a start size multiplier of 10. With a lossy x scale of 0.05 the
                // multiplier becomes 10, while an item at 0.2 keeps its prefab value.
                if (childObject.transform.lossyScale.x <= 0.1f)
                {
                    var particleCurve = particleSystemMainModule.startSize;
                    particleSystemMainModule.startSizeMultiplier = 10f;
                }

                _particleSystems.Add(particleSystem);
            }
        }
        
        /// <summary>
        /// Replaces the whole local position with (0, curve value × animationScale, 0), so any x or
        /// z offset on _item3DObj is reset every frame. The timer wraps to 0 once it passes the
        /// last key's time. With a last key at 2 and speedItemDynamic 1, it restarts about every 2
        /// seconds, and any overshoot is dropped.
        /// </summary>
        protected override void SetItemDynamic()
        {
            if (_item3DObj == null)
            {
                return;
            }

            timer += speedItemDynamic * Time.deltaTime;
            var localPos = _item3DObj.transform.localPosition;
            
            // Custom movement for item dynamic. Have independent value.
            localPos = new Vector3(0.0f, animationItemDynamic.Evaluate(timer) * animationScale, 0.0f);
            
            _item3DObj.transform.localPosition = localPos;
            float maxAnimTime = animationItemDynamic[animationItemDynamic.length - 1].time;

            if (timer > maxAnimTime)
            {
                timer = 0.0f;
            }
        }

        /// <summary>
        /// Left empty so the base rotation never applies to this item.
        /// </summary>
        protected override void SetRotation()
        {
        }

        /// <summary>
        /// Left empty so the base scaling never applies to this item.
        /// </summary>
        protected override void SetScale()
        {
        }

        /// <summary>
        /// Tooltip clicks also go to HandleOnClick, so a right-click on either the tooltip object
        /// or the buy button opens the menu. Hovering the buy button also shows the tooltip.
        /// </summary>
        protected override void AddEvent()
        {
            if (!_toolTip3D)
            {
                return;
            }
            
            _toolTip3D.eventOnMouseHover += HandleTooltipHover;
            _toolTip3D.eventOnMouseHover += OnTooltipHovered;
            _toolTip3D.eventOnMouseExit += EndEmission;
            _toolTip3D.eventOnMouseClick += HandleOnClick;
            AddTooltipEventLight();

            if (!HaveBuyButton)
            {
                return;
            }
            
            buyButton.eventOnMouseHover += _toolTip3D.EventInternalShowTooltip;
            buyButton.eventOnMouseExit += _toolTip3D.InternalHideTooltip;
        }

        /// <summary>
        /// Mirrors the subscriptions from Awake and AddEvent, with the same early returns when
        /// there is no tooltip object or buy button.
        /// </summary>
        protected override void OnDestroy()
        {
            if (HaveBuyButton)
            {
                buyButton.eventOnMouseClick -= HandleOnClick;
                buyButton.eventOnMouseHover -= HandleOnHover;
                buyButton.eventOnMouseExit -= HandleOnExit;
                buyButton.eventOnMouseHover -= _shopItem3DProvider.StartLight;
                buyButton.eventOnMouseHover -= SetLight;
                buyButton.eventOnMouseExit -= _shopItem3DProvider.EndLight;
            }

            RemoveEventLight();
            
            if (!_toolTip3D)
            {
                return;
            }
           
            _toolTip3D.eventOnMouseHover -= OnTooltipHovered;
            _toolTip3D.eventOnMouseHover -= HandleTooltipHover;
            _toolTip3D.eventOnMouseExit -= EndEmission;
            _toolTip3D.eventOnMouseClick -= HandleOnClick;
            RemoveTooltipEventLight();
            
            if (!HaveBuyButton)
            {
                return;
            }
            
            buyButton.eventOnMouseHover -= _toolTip3D.EventInternalShowTooltip;
            buyButton.eventOnMouseExit -= _toolTip3D.InternalHideTooltip;
        }

        /// <summary>
        /// Resolves the tooltip from the item data on every call. When none resolves, it returns
        /// before IsShowingTooltip is written, so that flag keeps its previous value.
        /// </summary>
        public override void ShowTooltip(bool isShow)
        {
            var tooltip = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>().ResolveTooltip(_instancedItem.ItemData);
            if (tooltip == null)
            {
                return;
            }
            
            if (isShow)
            {
                tooltip.ShowTooltip<UIInventoryTemporaryItem>(BuildTooltip, this);
            }
            else
            {
                tooltip.Hide(false);
            }
            
            _inventoryTemporary ??= CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporary>();
            _inventoryTemporary.IsShowingTooltip = isShow;
        }

        /// <summary>
        /// Only the right button reacts; it opens the locked menu and marks this object as the
        /// selected temporary item.
        /// </summary>
        private void HandleOnClick(int mouseIndex)
        {
            if (mouseIndex == (int)EmPressMouse.RIGHT)
            {
                LockContextMenu();
                _inventoryTemporaryMovement.ItemSelected = gameObject;
            }
        }

        /// <summary>
        /// When a slot is found, the item is placed with the returned position and direction. Then
        /// the tooltip is torn down and the highlight unlocked. The highlight must move before
        /// RemoveItem, because CheckMoveHighlightToOtherTemporaryPosition looks up this item in the
        /// position data. When no slot is found, non-mouse input re-pins the highlight to the
        /// temporary region, and error feedback plays in both input modes.
        /// </summary>
        public void CheckMoveItemBackToInventory()
        {
            _inventoryTemporaryMovement ??= CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporaryMovement>();
            _inventoryMovement ??= CoreLifetimeScope.SharedContainer.Resolve<IInventoryMovement>();
            _inventoryManager ??= CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            
            var insertPosition = _inventoryManager.FindInsertPosition(InstancedItem.ItemData);
            if (insertPosition != null)
            {
                EmitOnInternalHideTooltip();
                _inventoryManager.PlaceItem(InstancedItem, insertPosition.position, insertPosition.dir, true);
                DisableTooltip(needEndLight: true);
                _inventoryTemporary.LockHighlight = false;
                _inventoryTemporary.EmitDisableHighlight();
                
                if (!_inventoryMovement.IsMouse)
                {
                    CheckMoveHighlightToOtherTemporaryPosition();
                }
                
                _inventoryTemporary.RemoveItem(gameObject, 0f, false);
            }
            else
            {
                if (_cursorManager.GameControlState != ControlState.MOUSE)
                {
                    _inventoryTemporary.EnableGridCell();
                    _inventoryTemporary.LockHighlight = false;
                    _inventoryTemporary.EmitDisableHighlight();
                    _inventoryTemporary.EmitEnableHighlight();
                    _inventoryTemporary.LockHighlight = true;
                    _inventoryMovement.CurrentRegion = Region.TEMPORARY_INVENTORY;
                }

                PlayErrorFeedback();
            }
        }

        /// <summary>
        /// Does nothing when no tooltip resolves or while the inventory is in GROUND_CHEST state.
        /// Otherwise it hides and re-shows the tooltip for this item, enables its context menu, and
        /// locks it. Unlocking, disabling, enabling and relocking the highlight refreshes it and
        /// pins it while the menu is open.
        /// </summary>
        public void LockContextMenu()
        {
            _inventoryTooltipManager ??= CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>();
            
            var tooltip = _inventoryTooltipManager.ResolveTooltip(_inventoryItemData);
            if (tooltip == null)
            {
                return;
            }

            _inventoryManager ??= CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            
            if (_inventoryManager.InventoryState == InventoryState.GROUND_CHEST)
            {
                return;
            }

            ShowTooltip(false);
            ShowTooltip(true);
            tooltip.EnabledContextMenu();
            LockTooltip(true);
            _cursorSetterManager.SetCursorDefault();
            _inventoryTemporary.LockHighlight = false;
            _inventoryTemporary.EmitDisableHighlight();
            _inventoryTemporary.EmitEnableHighlight();
            _inventoryTemporary.LockHighlight = true;
        }

        /// <summary>
        /// Advances to the next slot holding a temporary item, wrapping at the end. Slots [A,
        /// empty, B, C] with the current slot 0 filter to [A, B, C], so it moves to B at slot 2.
        /// With the current slot 3 (C), it wraps to A at slot 0. It moves nowhere if fewer than two
        /// such slots exist or the current item isn't found. Without any other temporary weapon, it
        /// moves up and closes the tooltip instead.
        /// </summary>
        private void CheckMoveHighlightToOtherTemporaryPosition()
        {
            _inventoryTemporary ??= CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporary>();
            
            if (_inventoryTemporary.HaveOtherTemporaryWeapon())
            {
                _inventoryTemporaryMovement.ItemSelected = null;
                var positionData = _inventoryTemporary.TemporaryPositionData;
                var currentPosition = _inventoryTemporary.CurrentTemporaryPosition;
                var nextEnabledPosition = positionData.FindAll(x => x.item != null && x.item.GetComponent<UIInventoryTemporaryItem>() != null);
                if (nextEnabledPosition.Count > 1)
                {
                    int nextItemIndex = nextEnabledPosition.FindIndex(x => x.item == positionData[currentPosition].item);
                    if (nextItemIndex != -1)
                    {
                        int take = nextItemIndex;
                        if (nextItemIndex + 1 > nextEnabledPosition.Count - 1)
                        {
                            take = positionData.FindIndex(x => x.transform == nextEnabledPosition[0].transform);
                        }
                        else
                        {
                            take = positionData.FindIndex(x => x.transform == nextEnabledPosition[nextItemIndex + 1].transform);
                        }
                        _inventoryTemporaryMovement.MoveToIndex(take, positionData);
                    }
                }
            }
            else
            {
                _inventoryTemporaryMovement.ItemSelected = null;
                _inventoryTemporaryMovement.MoveUp();
                DisableTooltip(needEndLight: true);
            }
        }

        /// <summary>
        /// Appends three buttons after the base content, in the order Sell, Move back, Cancel, each
        /// labelled with its enum name.
        /// </summary>
        protected override void BuildTooltip(TooltipBuilder builder)
        {
            base.BuildTooltip(builder);
            builder.AddButton(UIButtonStyle.Sell.ToString(), UIButtonStyle.Sell, SellWP);
            builder.AddButton(UIButtonStyle.MoveBackToInventory.ToString(), UIButtonStyle.MoveBackToInventory, CheckMoveItemBackToInventory);
            builder.AddButton(UIButtonStyle.Cancel.ToString(), UIButtonStyle.Cancel, Cancel);
        }

        /// <summary>
        /// Credits the sell price as gold and plays the sound, then follows the same teardown order
        /// as moving back, though without ending the light. The selection is cleared after removal.
        /// </summary>
        private void SellWP()
        {
            _characterActor ??= CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            _inventoryManager ??= CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            
            int sellPrice = _inventoryManager.GetSellPrice(InstancedItem);
            _characterActor.AddGold(sellPrice, true);
            
            _soundPlayer ??= CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _soundPlayer.PlayUISound(GameSoundID.BUY_000B);

            EmitOnInternalHideTooltip();
            DisableTooltip();
            _inventoryTemporary.LockHighlight = false;
            _inventoryTemporary.EmitDisableHighlight();
            
            if (!_inventoryMovement.IsMouse)
            {
                CheckMoveHighlightToOtherTemporaryPosition();
            }
                
            _inventoryTemporary.RemoveItem(gameObject, 0f, false);
            _inventoryTemporaryMovement.ItemSelected = null;
        }

        /// <summary>
        /// Closes the menu but keeps this item selected. Non-mouse input re-pins the highlight on
        /// the temporary region, while mouse input only clears it. The grid cell is re-enabled
        /// either way.
        /// </summary>
        private void Cancel()
        {
            DisableTooltip();
            _inventoryTemporaryMovement.ItemSelected = gameObject;
            
            if (_cursorManager.GameControlState != ControlState.MOUSE)
            {
                _inventoryTemporary.LockHighlight = false;
                _inventoryTemporary.EmitDisableHighlight();
                _inventoryTemporary.EmitEnableHighlight();
                _inventoryTemporary.LockHighlight = true;
                _inventoryMovement.CurrentRegion = Region.TEMPORARY_INVENTORY;
            }
            else
            {
                _inventoryTemporary.LockHighlight = false;
                _inventoryTemporary.EmitDisableHighlight();
            }
            
            _inventoryTemporary.EnableGridCell();
        }

        /// <summary>
        /// Unlocks the tooltip first, so that happens even when no tooltip resolves for the item;
        /// the context menu flag is cleared only when one does.
        /// </summary>
        private void DisableTooltip(bool needEndLight = false)
        {
            _inventoryTooltipManager ??=  CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>();
            
            _inventoryTooltipManager.LockTooltip(null, false);

            var tooltip = _inventoryTooltipManager.ResolveTooltip(_inventoryItemData);
            if (tooltip == null)
            {
                return;
            }
            
            tooltip.DisableContextMenu();
            
            CloseToolTip();
            
            _inventoryTemporaryMovement.OpenContextMenu = false;
            
            if (needEndLight)
            {
                _shopItem3DProvider ??= CoreLifetimeScope.SharedContainer.Resolve<IShopItem3DProvider>();
                _shopItem3DProvider.EndLight();
            }
        }

        /// <summary>
        /// Unlocks before hiding; ShowTooltip(false) then also clears IsShowingTooltip.
        /// </summary>
        private void CloseToolTip()
        {
            LockTooltip(false);
            ShowTooltip(false);
        }

        /// <summary>
        /// Passes null as the target, so it locks or unlocks without naming this item.
        /// </summary>
        private void LockTooltip(bool isLock)
        {
            _inventoryTooltipManager ??= CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>();
            _inventoryTooltipManager.LockTooltip(null, isLock);
        }
        
        /// <summary>
        /// Records this slot as current, which CheckMoveHighlightToOtherTemporaryPosition later
        /// uses as its starting point.
        /// </summary>
        private void OnTooltipHovered()
        {
            StartEmission();
            _inventoryTemporary.CurrentTemporaryPosition = _inventoryIndex;
        }
        
        /// <summary>
        /// Skipped before Start has run, and a missing tooltip object is tolerated.
        /// </summary>
        public void EnableHighlightCell()
        {
            if (!_ready)
            {
                return;
            }
            
            _toolTip3D?.EnableHighlightCell();
        }
        
        /// <summary>
        /// Has the same Start guard and null tolerance as EnableHighlightCell.
        /// </summary>
        public void DisableHighlight()
        {
            if (!_ready)
            {
                return;
            }

            _toolTip3D?.DisableHighlight();
        }
    }
}
