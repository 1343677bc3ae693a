/*
 * Decides each frame which controller-hint buttons the UI controller shows and where it sits on
 * screen. Start resolves the inventory, drag, cursor and game-state services from the shared
 * container. Update then either hides the hints, when plain gameplay has nothing dragged or
 * hovered, or asks GetListUIButton for the buttons to show. GetListUIButton looks up the
 * serialized manifest by controller map type, then by inventory state, then by region. It filters
 * the result by how a drag started, whether a shop item is hovered and the lock settings. Update
 * also moves the controller beside merchant screens and back to the center otherwise.
 */
using Rewired;
using System;
using System.Collections.Generic;
using UnityEngine;
using VContainer;


namespace NORDEVEX.UI
{
    public class UIControllerManager : MonoBehaviour
    {
        [SerializeField] private UIController uIController;
        /// <summary>
        /// Nested lookup table: entries keyed by controller map type, each holding
        /// per-inventory-state entries, each holding per-region button lists.
        /// </summary>
        [SerializeField] private UIControllerManifest data;
        [Tooltip("Distance from center of screen to UI Controller")]
        [Range(0, 1000)][SerializeField] private float distance;

        private IInventoryManager _inventoryManager;
        private IInventoryMovement _inventoryMovement;
        private ICursorManager _cursorManager;
        private IGameStateProvider _gameStateProvider;
        
        private List<UIControllerTypeButton> listTypeButton = new List<UIControllerTypeButton>();
        /// <summary>
        /// Last list passed to Show. Both lists are replaced with empty ones on hide, so Hide runs
        /// once and the next non-empty list is shown again.
        /// </summary>
        private List<UIControllerTypeButton> oldListTypeButton = new List<UIControllerTypeButton>();

        private Vector2 positionMiddleScreen = new Vector2(.5f, 0f);
        /// <summary>
        /// With the pivot x at -0.5, the rect starts half its width to the right of its anchored
        /// point. Compared with the centered 0.5 pivot, it is pushed one full width to the right,
        /// plus distance.
        /// </summary>
        private Vector2 positionRightScreen = new Vector2(-.5f, 0);
        private RectTransform rect;

        void Start()
        {
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            _inventoryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryMovement>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            rect = uIController.GetComponent<RectTransform>();
        }

        void Update()
        {
            // With no inventory state there is no manifest entry to look up, so nothing is shown
            // or hidden.
            if(_inventoryManager.InventoryState == InventoryState.NULL)
            {
                return;
            }
            if (listTypeButton == null)
            {
                return;
            }

            // Plain gameplay, with nothing dragged, hovered or selected in the shop, needs no
            // hints.
            if(_cursorManager.GameControlState == ControlState.Gameplay && !(_inventoryMovement.IsDragging) && _inventoryMovement.CurrentRegion == Region.NULL && _inventoryMovement.CurrentUIShopItem3D == null)
            {
                // Checking the counts keeps Hide from being called every frame once both lists are
                // already empty.
                if(oldListTypeButton.Count > 0 || listTypeButton.Count > 0)
                {
                    uIController.Hide();
                    oldListTypeButton = new List<UIControllerTypeButton>();
                    listTypeButton = new List<UIControllerTypeButton>();
                }  
                return;
            }
            

            listTypeButton = GetListUIButton();

            // Compares references, not contents; GetListUIButton builds a new list on each call.
            if (listTypeButton != null && listTypeButton.Count > 0 && oldListTypeButton != listTypeButton)
            {
                oldListTypeButton = listTypeButton;
                uIController.Show(listTypeButton);
            }

            if (_inventoryManager.InventoryState == InventoryState.Merchant)
            {
                // Pivot and position are rewritten only when the pivot differs, so the y offset is
                // kept and the change happens once per state switch.
                if (rect.pivot != positionRightScreen)
                {
                    rect.pivot = positionRightScreen;
                    rect.anchoredPosition = new Vector2(distance, rect.anchoredPosition.y);
                }
            }      
            else
            {
                if (rect != null && rect.pivot != positionMiddleScreen)
                {
                    rect.pivot = positionMiddleScreen;
                    rect.anchoredPosition = new Vector2(0, rect.anchoredPosition.y);
                }
            }              
        }

        List<UIControllerTypeButton> GetListUIButton()
        {
            List<UIControllerTypeButton> newList = new List<UIControllerTypeButton>();
            // In gameplay the menu controller map is used whatever map is active; otherwise the
            // hints follow the map that the controller map manager reports.
            ControllerMapType type = _cursorManager.GameControlState == ControlState.Gameplay ? ControllerMapType.MapMenuController : ControllerMapManager.Instance.GetControllerMapType();
            //get listControllertype
            List<UIInventoryState> listInventoryState = data.list.Find(x => x.type == type).listInventoryState;
            if (listInventoryState == null)
                return newList;
            if (listInventoryState.Count > 0)
            {
                //get list UIState
                List<UIControllerState> listControllerState = listInventoryState.Find(x => x.type == _inventoryManager.InventoryState).listControllerState;
                if (listControllerState == null)
                    return newList;
                if (listControllerState.Count > 0)
                {
                    // While dragging, the manifest's Dragging region entry is used regardless of
                    // the hovered region.
                    if (_inventoryMovement.IsDragging)
                    {
                        //get list UI button
                        List<UIControllerTypeButton> listUIControllerType = listControllerState.Find(x => x.state == Region.Dragging).listTypeButton;
                        if (listUIControllerType == null)
                            return newList;
                        // A drag not started by the mouse gets every dragging button except X; a
                        // mouse-started drag gets only the X button.
                        if (!_inventoryMovement.IsMouseStartDrag)
                        {
                            listUIControllerType.ForEach(x=> {                              
                                if (x.type != TypeUIControllerButton.X)
                                    newList.Add(x);    
                            });
                        }
                        else
                        {
                            UIControllerTypeButton uIControllerTypeButton = listUIControllerType.Find(x => x.type == TypeUIControllerButton.X);
                            newList.Add(uIControllerTypeButton);
                        }
                    }
                    else
                    {
                        // Inventory slots, upgrade slots and any hovered shop item all share the
                        // PlayerInventory entry. A WeaponCapacity region is then redirected to the
                        // NULL entry below.
                        Region currentplace = (_inventoryMovement.CurrentRegion == Region.PlayerInventorySlot
                            || _inventoryMovement.CurrentRegion == Region.UpgradeSlot
                            || _inventoryMovement.CurrentUIShopItem3D != null)
                            ? Region.PlayerInventory
                            : _inventoryMovement.CurrentRegion;

                        if(_inventoryMovement.CurrentRegion == Region.WeaponCapacity)
                        {
                            currentplace = Region.NULL;
                        }

                        List<UIControllerTypeButton> listUIControllerType = listControllerState.Find(x => x.state == currentplace).listTypeButton;
                        if(listUIControllerType == null)
                            return newList;
                        if (listUIControllerType.Count > 0)
                        {
                            // Without a hovered shop item, lock and unlock prompts are dropped and
                            // every other button is kept.
                            if (_inventoryMovement.CurrentUIShopItem3D == null)
                            {
                                foreach (var uIControllerTypeButton in listUIControllerType)
                                {
                                    if (uIControllerTypeButton.type != TypeUIControllerButton.Lock && uIControllerTypeButton.type != TypeUIControllerButton.UnLock)
                                        newList.Add(uIControllerTypeButton);
                                }
                            }
                            else
                            {
                                bool isConfigLock = _gameStateProvider.GameConfig.enableLockItemRoll;
                                bool isItemLock = _inventoryMovement.CurrentUIShopItem3D.IsLock;
                                // True whenever the cursor is not in gameplay control.
                                bool isInventory = _cursorManager.GameControlState != ControlState.Gameplay;
                                foreach (var uIControllerTypeButton in listUIControllerType)
                                {
                                    // With item-roll locking enabled, UnLock is listed for an
                                    // unlocked item and Lock for a locked one. Other buttons are
                                    // listed only outside gameplay control. With locking disabled,
                                    // neither lock prompt appears.
                                    if (isConfigLock && uIControllerTypeButton.type == TypeUIControllerButton.UnLock && !isItemLock)
                                    {
                                        newList.Add(uIControllerTypeButton);
                                    }
                                    else if (isConfigLock && uIControllerTypeButton.type == TypeUIControllerButton.Lock && isItemLock)
                                    {
                                        newList.Add(uIControllerTypeButton);
                                    }
                                    else if (uIControllerTypeButton.type != TypeUIControllerButton.Lock && uIControllerTypeButton.type != TypeUIControllerButton.UnLock && isInventory)
                                    {
                                        newList.Add(uIControllerTypeButton);
                                    }
                                }
                            }
                        }
                    }               
                }
            }
            return newList;
        }
    }
}
