/*
 * Drives navigation input across the 3D shop items while the inventory is in shop state and the
 * current region is the shop. Update first picks an item from the provider's spawn groups. It then
 * moves the highlight between five slots held in a reordered copy of the spawn positions, and
 * hands focus to the roll button or the inventory grid when navigation runs off an edge. A
 * coroutine sets isMoving to throttle repeated moves, and the Select and LockItemShop buttons are
 * forwarded to the highlighted item's UIShopItem3D component. Awake must resolve the item provider
 * before Start builds the slot list from it.
 */
using NORDEVEX.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class ShopMovement : MonoBehaviour
    {
        /// <summary>
        /// Spawn slot transforms in navigation order, built once by CloneList. Indexes 0 to 4 are
        /// what _currentItemID, CheckNullItem and the GetNextItemID methods work with, and a slot
        /// counts as empty when it has no child.
        /// </summary>
        List<Transform> cloneItems3DPositionSpawn = new List<Transform>();
        /// <summary>
        /// itemSelected is the item object currently highlighted, the first child of a slot;
        /// nextItemSelected is the target computed by MoveHighlightShop.
        /// </summary>
        GameObject itemSelected, nextItemSelected;

        //data
        private IInventoryManager _inventoryManager;
        private IInventoryMovement _inventoryMovement;

        private UIShopPresenter shopPresenter;
        private IShopItem3DProvider _shopItem3DProvider;
        /// <summary>
        /// True while a DelayMove coroutine is waiting; navigation input is ignored during that
        /// time.
        /// </summary>
        private bool isMoving;

        /// <summary>
        /// Index into cloneItems3DPositionSpawn of the highlighted slot; -1 after a move means
        /// navigation left the shop.
        /// </summary>
        private int _currentItemID;
        /// <summary>
        /// Records which of the paired slots (1 and 4 versus 0 and 3) vertical navigation last came
        /// from, so passing through slot 2 leads back to the same side.
        /// </summary>
        private bool isLeft;

        private void Awake()
        {
            // Resolved in Awake rather than Start, because Start's CloneList reads the provider's
            // spawn positions.
            _shopItem3DProvider = CoreLifetimeScope.SharedContainer.Resolve<IShopItem3DProvider>();
        }

        private void Start()
        {
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            _inventoryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryMovement>();
            shopPresenter = GetComponent<UIShopPresenter>();
            // CloneList needs at least five spawn positions from the provider, since it swaps
            // entries up to index 4.
            CloneList();
        }

        void Update()
        {
            // Nothing in the shop runs unless the inventory is in shop state.
            if (_inventoryManager.InventoryState != InventoryState.Shop)
            {
                return;
            }
            // When focus is in another region, the highlight is removed and itemSelected is
            // cleared, so coming back to the shop triggers a fresh initial pick below.
            if (_inventoryMovement.CurrentRegion != Region.Shop)
            {
                if (itemSelected != null)
                {
                    UnHighlightObject(itemSelected);
                    itemSelected = null;
                }
                return;
            }

            // With no items to navigate, focus passes on at once. It goes to the middle of the
            // inventory grid when the last switch direction was Right (GridSize / 2, so 6x4 gives
            // (3,2)), and to the roll button otherwise.
            if (shopPresenter.Items3D.Count == 0)
            {
                if (_inventoryMovement.Direction == SwitchDirection.Right)
                {
                    _inventoryMovement.SetCurrentRegionInventory(_inventoryMovement.GridSize / 2);
                    return;
                }
                SetCurrentRegionRoll();
                return;
            }

            // Initial pick: groups are scanned from last to first, and each group chooses child 0
            // or 1 from the inventory cursor row. The first group whose chosen slot holds an item
            // wins.
            if (!itemSelected)
            {
                if (_shopItem3DProvider.Items3DPositionSpawn.Count > 0)
                {
                    for (int i = _shopItem3DProvider.GroupListItemSpawnPosition.Count - 1; i >= 0; i--)
                    {
                        Transform itemParentTransform = _shopItem3DProvider.GroupListItemSpawnPosition[i].transform;

                        // Example: GridSize.x 6 and a group of two slots give midChild 3, so
                        // PositionYCurrent 4 picks child 1. If that child is empty, the formula
                        // mirrors the index (2 - 1 - 1 = 0), so with two children it flips to the
                        // other slot.
                        int midChild = _inventoryMovement.GridSize.x / itemParentTransform.childCount;
                        int childID = _inventoryMovement.PositionYCurrent <= midChild ? 0 : 1;

                        if (itemParentTransform.GetChild(childID).childCount == 0)
                        {
                            childID = Mathf.Abs(itemParentTransform.childCount - childID - 1);
                        }

                        SelectItem(itemParentTransform.GetChild(childID));
                        if (itemSelected)
                        {
                            HighlightObject(itemSelected);
                            // Starting the delay here keeps the same navigation press from also
                            // moving the new highlight on the next frame.
                            StartCoroutine(DelayMove(_inventoryMovement.TimeDelayMovement));
                            return;
                        }
                    }
                }
            }

            // Held navigation repeats at most once per TimeDelayMovement, because isMoving stays
            // true until DelayMove finishes.
            if (Utilities.GetNavigationVector() != Vector2Int.zero)
            {
                if (isMoving)
                {
                    return;
                }
                Vector2Int direct = Utilities.GetNavigationVector();
                MoveHighlightShop(direct);

                StartCoroutine(DelayMove(_inventoryMovement.TimeDelayMovement));
            }

            // Buy is attempted on the highlighted item. When the presenter reports the item cannot
            // be bought, the frame ends before the lock button is read.
            if (NORDEVEX.UI.UIGetInputRewired.Instance.GetButtonDown("Select"))
            {
                itemSelected.GetComponent<NORDEVEX.UI.UIShopItem3D>().ButtonBuyEnter();
                if (!shopPresenter.IsCanBuy)
                {
                    return;
                }
            }

            if (NORDEVEX.UI.UIGetInputRewired.Instance.GetButtonDown("LockItemShop"))
            {
                // The argument 1 is passed as given to the item's click handler for the lock
                // action.
                itemSelected.GetComponent<NORDEVEX.UI.UIShopItem3D>().HandleOnClick(1);
            }
        }

        /// <summary>
        /// Runs the same initial-pick scan as Update, but logs the group name, midChild, chosen
        /// index and child name for each group it examines.
        /// </summary>
        void DebugShop()
        {
            for (int index = _shopItem3DProvider.GroupListItemSpawnPosition.Count - 1; index >= 0; index--)
            {
                Transform itemParentTransform = _shopItem3DProvider.GroupListItemSpawnPosition[index].transform;

                int midChild = _inventoryMovement.GridSize.x / itemParentTransform.childCount;
                int childID = _inventoryMovement.PositionYCurrent <= midChild ? 0 : 1;

                if (itemParentTransform.GetChild(childID).childCount == 0)
                {
                    childID = Mathf.Abs(itemParentTransform.childCount - childID - 1);
                }

                Debug.LogWarning(itemParentTransform.name + " - " + midChild + " - " + childID + " " + itemParentTransform.GetChild(childID).name);

                SelectItem(itemParentTransform.GetChild(childID));
                if (itemSelected)
                {
                    HighlightObject(itemSelected);
                    StartCoroutine(DelayMove(_inventoryMovement.TimeDelayMovement));
                    return;
                }
            }
        }

        /// <summary>
        /// WaitForSeconds uses scaled time, so the throttle does not expire while Time.timeScale is
        /// zero.
        /// </summary>
        IEnumerator DelayMove(float timeDelay)
        {
            isMoving = true;
            yield return new WaitForSeconds(timeDelay);
            isMoving = false;
        }

        /// <summary>
        /// Applies the vertical step first and then the horizontal step from the updated index, so
        /// a diagonal input can do both. A -1 from the vertical step hands focus to the roll
        /// button. A -1 from the horizontal step hands it to the inventory at (0,
        /// PositionYCurrent).
        /// </summary>
        void MoveHighlightShop(Vector2Int direct)
        {
            int direction_X = direct.x;
            int direction_Y = direct.y;
            if (direction_Y != 0)
            {
                GetNextItemIDVertical(ref _currentItemID, direction_Y);
                if (_currentItemID == -1)
                {
                    SetCurrentRegionRoll();
                    return;
                }
                nextItemSelected = cloneItems3DPositionSpawn[_currentItemID].GetChild(0).gameObject;
            }

            if (direction_X != 0)
            {
                GetNextItemIDHorizontal(ref _currentItemID, direction_X);
                if (_currentItemID == -1)
                {
                    _inventoryMovement.SetCurrentRegionInventory(new Vector2Int(0, _inventoryMovement.PositionYCurrent));
                    return;
                }
                nextItemSelected = cloneItems3DPositionSpawn[_currentItemID].GetChild(0).gameObject;
            }

            // The tooltip and hover state switch only when the target object differs from the
            // current one.
            if (nextItemSelected != itemSelected)
            {
                UnHighlightObject(itemSelected);
                itemSelected = nextItemSelected;
                HighlightObject(itemSelected);
            }
        }


        /// <summary>
        /// Lights the roll button and moves focus to the roll region; the next Update then sees the
        /// region is not Shop and clears the shop highlight.
        /// </summary>
        void SetCurrentRegionRoll()
        {
            _inventoryManager.HighlightBtnRoll(true);
            _inventoryMovement.CurrentRegion = Region.Roll;
        }

        /// <summary>
        /// Slots with no child are skipped and leave itemSelected unchanged. Otherwise the slot's
        /// first child is selected and the slot's index is looked up in the reordered list, giving
        /// -1 if the transform is not in it.
        /// </summary>
        void SelectItem(Transform itemParentTransform)
        {
            if (itemParentTransform.childCount == 0)
            {
                return;
            }
            itemSelected = itemParentTransform.GetChild(0).gameObject;
            _currentItemID = cloneItems3DPositionSpawn.FindIndex(x => x == itemParentTransform);
        }

        void UnHighlightObject(GameObject itemSlected)
        {
            var shopItem3D = itemSlected.GetComponent<NORDEVEX.UI.UIShopItem3D>();
            if (shopItem3D != null)
            {
                shopItem3D.EmitOnInternalHideTooltip();
                shopItem3D.ButtonBuyExit();
            }
        }
        void HighlightObject(GameObject itemSlected)
        {
            var shopItem3D = itemSlected.GetComponent<NORDEVEX.UI.UIShopItem3D>();
            if (shopItem3D != null)
            {
                shopItem3D.EmitOnInternalShowTooltip();
                shopItem3D.ButtonBuyHover();
            }
        }


        #region Get Next Item
        /// <summary>
        /// With direction -1: 0 or 1 go to 2 if filled, else to the slot three higher (0 to 3, 1 to
        /// 4), else -1; 2 goes to whichever of 3 and 4 is filled, with isLeft choosing when both
        /// are, else -1; 3 or 4 give -1 only while the roll is active. With direction 1: 3 or 4 go
        /// to 2, else to the slot three lower; 2 goes to whichever of 0 and 1 is filled, with
        /// isLeft choosing when both are. All other cases keep the index.
        /// </summary>
        void GetNextItemIDVertical(ref int currentID, int direction)
        {
            int currentID_l = currentID;
            if (currentID == 0 || currentID == 1)
            {
                if (direction == -1)
                {
                    isLeft = currentID == 1;
                    if (!CheckNullItem(2))
                    {
                        currentID_l = 2;
                    }
                    else if (!CheckNullItem(currentID + 3))
                    {
                        currentID_l = currentID + 3;
                    }
                    else
                    {
                        currentID_l = -1;
                    }
                }
            }

            else if (currentID == 2)
            {
                if (direction == -1)
                {
                    if (CheckNullItem(4) && !CheckNullItem(3))
                    {
                        currentID_l = 3;
                    }

                    else if (CheckNullItem(3) && !CheckNullItem(4))
                    {
                        currentID_l = 4;
                    }

                    else if (!CheckNullItem(3) && !CheckNullItem(4))
                    {
                        currentID_l = isLeft ? 4 : 3;
                    }

                    else
                    {
                        currentID_l = -1;
                    }
                }

                else if (direction == 1)
                {
                    if (CheckNullItem(0))
                    {
                        if (!CheckNullItem(1))
                        {
                            currentID_l = 1;
                        }
                    }

                    else if (CheckNullItem(1))
                    {
                        if (!CheckNullItem(0))
                        {
                            currentID_l = 0;
                        }
                    }

                    else if (!CheckNullItem(0) && !CheckNullItem(1))
                    {
                        currentID_l = isLeft ? 1 : 0;
                    }
                }
            }

            else if (currentID == 3 || currentID == 4)
            {
                if (direction == 1)
                {
                    isLeft = currentID == 4;
                    if (!CheckNullItem(2))
                    {
                        currentID_l = 2;
                    }
                    else if (!CheckNullItem(currentID - 3))
                    {
                        currentID_l = currentID - 3;
                    }
                }

                else if (_inventoryManager.IsRollActive)
                {
                    currentID_l = -1;
                }
            }
            currentID = currentID_l;
        }

        /// <summary>
        /// Steps one slot and skips empty slots by recursing in the same direction; going below 0
        /// wraps to 4, and going past 4 returns -1. Example: from 2 with direction +1 and slot 3
        /// empty, 3 is skipped and 4 is chosen; if 4 is empty too, 5 gives -1.
        /// </summary>
        void GetNextItemIDHorizontal(ref int currentID, int direction)
        {
            int nextID = currentID + direction;
            if (nextID < 0)
            {
                currentID = 4;
            }
            else if (nextID > 4)
            {
                currentID = -1;
                return;
            }
            else
            {
                currentID = nextID;
            }

            if (CheckNullItem(currentID))
            {
                GetNextItemIDHorizontal(ref currentID, direction);
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// A slot is empty when its transform has no child; itemID must be a valid index into the
        /// list.
        /// </summary>
        bool CheckNullItem(int itemID)
        {
            if (cloneItems3DPositionSpawn[itemID].childCount == 0)
            {
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Does nothing once the list is filled. The copy swaps entry 0 with 3 and entry 1 with 4,
        /// so provider order A,B,C,D,E becomes D,E,C,A,B.
        /// </summary>
        void CloneList()
        {
            if (cloneItems3DPositionSpawn.Count != 0)
            {
                return;
            }

            List<Transform> trans = new List<Transform>();
            foreach (PositionShop3DData itemTransform in _shopItem3DProvider.Items3DPositionSpawn)
            {
                trans.Add(itemTransform.transform);
            }

            cloneItems3DPositionSpawn = trans;
            Transform txh = cloneItems3DPositionSpawn[0];
            cloneItems3DPositionSpawn[0] = cloneItems3DPositionSpawn[3];
            cloneItems3DPositionSpawn[3] = txh;

            Transform txv = cloneItems3DPositionSpawn[1];
            cloneItems3DPositionSpawn[1] = cloneItems3DPositionSpawn[4];
            cloneItems3DPositionSpawn[4] = txv;
        }
    }
}
