/*
 * Fills the shop's 3D display slots with items, keeping slots whose items are locked, and handles
 * hover, purchase and price refresh for the spawned items. Services come from the shared container
 * in Awake. PresentItems then instantiates one UIShopItem3D per item into the free slots and wires
 * its purchase, hover and destroy events to handlers here. _items3D tracks the live spawned items
 * and shrinks on purchase or destroy, while GetListItemLock recounts locked items from the slots
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

using NORDEVEX;
using NORDEVEX.UI;

public class UIShopPresenter : MonoBehaviour
{
    private List<UIShopItem3D> _items3D = new List<UIShopItem3D>();
    /// <summary>
    /// Reused across GetListItemLock calls: it is cleared each time, so a caller holding the
    /// returned list sees it refilled on the next call.
    /// </summary>
    private List<InstancedItem> _listItemLocked = new List<InstancedItem>();
    private IInventoryManager _inventoryManager;
    private ICursorManager _cursorManager;
    private IShopItem3DProvider _shopItem3DProvider;
    private IInventoryMovement _inventoryMovement;
    private ISoundPlayer _soundPlayer;
    private ICharacterStatProvider _characterStatProvider;
    /// <summary>
    /// Holds the outcome of the most recent purchase attempt only.
    /// </summary>
    private bool isCanBuy;
    private InstancedItem _lastHighlightedItem;

    [SerializeField]
    private UIShopItem3D item3DPrefab;

    public List<UIShopItem3D> Items3D => _items3D;
    /// <summary>
    /// Cached price modifier; HandleStatChanges compares against it to skip refreshes when the stat
    /// has not changed.
    /// </summary>
    private float _priceMod;
    public bool IsCanBuy => isCanBuy;

    public int NumberItemLock => _numberItemLock;

    public int NumberWeaponItemLock => _numberWeaponItemLock;

    public List<InstancedItem> ListItemLocked => _listItemLocked;

    private void Awake()
    {
        // Skipped when the provider is already set, the same lazy resolve that ResetNumberItem
        // repeats.
        if (_shopItem3DProvider == null)
        {
            _shopItem3DProvider = CoreLifetimeScope.SharedContainer.Resolve<IShopItem3DProvider>();
        }
        _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
        _inventoryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryMovement>();
        _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
        _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
        _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
        // Mouse highlight events only hide tooltips here; see HighlightAllObject.
        _inventoryMovement.eventShopHighlightWithMouse += HighlightAllObject;
    }

    private void Start()
    {
        _characterStatProvider.eventCharacterStatUpdated += HandleStatChanges;
    }

    private void HandleStatChanges(CharacterStat stat)
    {
        // The event's stat argument is ignored, and the current modifier is read from the provider
        // instead.
        float newPriceMod = _characterStatProvider.CharacterStat.itemPrice;
        // Changes under 0.001 are ignored: 1.0 to 1.0005 keeps the old prices, while 1.0 to 1.1
        // reprices every item.
        if (Math.Abs(_priceMod - newPriceMod) > 0.001f)
        {
            _priceMod = newPriceMod;
            UpdatePrices();
        }
    }

    public void Split(List<InstancedItem> items, out List<InstancedItem> list1, out List<InstancedItem> list2)
    {
        // Any item equal to an entry of the Distribute result is kept out of the second list by
        // Contains, including a repeated copy of it.
        List<InstancedItem> firstList = NORDEVEX.DPUtil.Distribute<InstancedItem>(items);
        var secondList = items.FindAll(x => !firstList.Contains(x)).ToList();
        list1 = firstList;
        list2 = secondList;
    }

    public void SplitSimple(List<InstancedItem> items, out List<InstancedItem> list1, out List<InstancedItem> list2)
    {
        var firstList = new List<InstancedItem>();
        var secondList = new List<InstancedItem>();

        int half = items.Count / 2;
        for (int i = 0; i < items.Count; i++)
        {
            // The cut is inclusive, so the first list gets the extra items: 5 items give half 2
            // and a 3/2 split, and 4 items give a 3/1 split.
            if (i <= half)
            {
                firstList.Add(items[i]);
            }
            else
            {
                secondList.Add(items[i]);
            }
        }
        list1 = firstList;
        list2 = secondList;
    }

    private int _numberItemLock = 0;
    private int _numberWeaponItemLock = 0;

    public void ResetNumberItem()
    {
        _numberItemLock = 0;
        _numberWeaponItemLock = 0;
        // Only the tracking list is cleared; the spawned objects are removed through the slot
        // children below.
        _items3D.Clear();
        if (_shopItem3DProvider == null)
        {
            _shopItem3DProvider = CoreLifetimeScope.SharedContainer.Resolve<IShopItem3DProvider>();
        }
        foreach (var item in _shopItem3DProvider.Items3DPositionSpawn)
        {
            RGUtility.ClearChildren(item.transform, true);
        }
    }

    public List<InstancedItem> GetListItemLock()
    {
        _listItemLocked.Clear();
        var items3DPositionSpawn = _shopItem3DProvider.Items3DPositionSpawn;
        _numberItemLock = 0;
        _numberWeaponItemLock = 0;
        foreach (var item in items3DPositionSpawn)
        {
            // Empty slots are skipped, and slot items are expected to carry a UIShopItem3D.
            if (item.item == null)
            {
                continue;
            }
            var uiShopItem3D = item.item.GetComponent<UIShopItem3D>();
            if (uiShopItem3D.IsLock)
            {
                _listItemLocked.Add(uiShopItem3D.InstancedItem);
                // Weapons and other items are counted separately, and both counters restart at
                // zero on each call.
                if (uiShopItem3D.InstancedItem.ItemData is InventoryWeaponData)
                {
                    _numberWeaponItemLock += 1;
                }
                else
                {
                    _numberItemLock += 1;
                }
            }
        }
        return _listItemLocked;
    }

    public void PresentItems(List<InstancedItem> items)
    {
        // Prices the new items against the current modifier and resets the baseline that
        // HandleStatChanges compares to.
        _priceMod = _characterStatProvider.CharacterStat.itemPrice;
        List<PositionShop3DData> positionSpawnNotHaveItem = new List<PositionShop3DData>();
        var items3DPositionSpawn = _shopItem3DProvider.Items3DPositionSpawn;
        foreach (var item in items3DPositionSpawn)
        {
            if (item.item == null)
            {
                RGUtility.ClearChildren(item.transform, true);
                positionSpawnNotHaveItem.Add(item);
            }
            else
            {
                var uiShopItem3D = item.item.GetComponent<UIShopItem3D>();

                // A slot is freed, and its children destroyed, when it has no item, has an item
                // without UIShopItem3D, or has an unlocked item; locked items keep their slot.
                if ((uiShopItem3D != null && !uiShopItem3D.IsLock) || uiShopItem3D == null)
                {
                    RGUtility.ClearChildren(item.transform, true);
                    positionSpawnNotHaveItem.Add(item);
                }
                else
                {
                    if (!uiShopItem3D.IsLock)
                    {
                        Debug.LogError("Shop Lock Bug : Not Add Position To List");
                    }

                    if (uiShopItem3D == null)
                    {
                        Debug.LogError("Shop Lock Bug : uiShopItem3D null");
                    }
                }
            }
        }
        // The lock counts printed here come from the last GetListItemLock or ResetNumberItem call
        // and are not recounted.
        Debug.Log($"Number item present {items.Count} - Number item lock: {_numberItemLock} - Number weapon lock {_numberWeaponItemLock} - List item lock count : {_listItemLocked.Count}");


        foreach (var positionSpawn in items3DPositionSpawn)
        {
            if (positionSpawnNotHaveItem.FindIndex(item => item.transform == positionSpawn.transform) == -1)
            {
                if (positionSpawn.item == null)
                {
                    Debug.Log("Shop Lock Bug: not have position data : " + positionSpawn.item.name + " " + positionSpawn.transform.name);
                }
                else
                {
                    Debug.Log("Shop Lock: Lock item at position : " + positionSpawn.item.name + " " + positionSpawn.transform.name);
                }
            }
        }
        // Tallest items are placed first, so they take the earliest free slots in provider order.
        var itemsOrdered = items.OrderByDescending(x => x.ItemData.height).ToList();
        for (int i = 0; i < itemsOrdered.Count; i++)
        {
            var item = itemsOrdered[i];
            // Item i goes to the i-th free slot, so items must not outnumber free slots: with 6
            // slots and 2 locked, at most 4 items fit.
            var index = _shopItem3DProvider.Items3DPositionSpawn.FindIndex(position => position.transform == positionSpawnNotHaveItem[i].transform);
            if (index != -1)
            {
                CreateShopItem(item, positionSpawnNotHaveItem[i].transform, index);
            }
        }
        if (_cursorManager == null) return;
        // With a controller active, tooltips on the newly spawned items are hidden right away.
        if (_cursorManager.GameControlState != ControlState.MouseAndKeyboard)
            HighlightAllObject(false);
    }

    private void CreateShopItem(InstancedItem item, Transform parentTransform, int index)
    {
        var item3D = Instantiate(item3DPrefab, parentTransform);
        item3D.SetItem(item, Vector3.zero, false);
        item3D.OnPurchase += HandleItemPurchase;
        item3D.OnHover += HandleItemHover;
        item3D.OnItemDestroy += RemoveItem;
        // This subscription on the provider lasts until RemoveItem runs on the item's destroy
        // event.
        _shopItem3DProvider.OnUpdatePosition += item3D.UpdatePositionTooltip;
        var positionSpawnData = _shopItem3DProvider.Items3DPositionSpawn[index];
        positionSpawnData.item = item3D.gameObject;
        // The slot entry is read, changed and written back at index, which keeps the change
        // whether the element type is a struct or a class.
        _shopItem3DProvider.Items3DPositionSpawn[index] = positionSpawnData;
        _items3D.Add(item3D);
    }

    private void RemoveItem(UIShopItem3D item)
    {
        // Unsubscribing stops the provider from sending tooltip position updates to a destroyed
        // item.
        _shopItem3DProvider.OnUpdatePosition -= item.UpdatePositionTooltip;
        if (_items3D.Contains(item))
        {
            _items3D.Remove(item);
        }
    }

    private void UpdatePrices()
    {
        foreach (var item in _items3D)
        {
            // Each item recomputes its price from its own InstancedItem; the modifier itself is
            // not passed.
            item.SetPrice(item.InstancedItem);
        }
    }

    private void HandleItemHover(InstancedItem item)
    {
        // Repeated hover events on the same item play the sound once, until another item is
        // hovered.
        if (item != _lastHighlightedItem)
        {
            _lastHighlightedItem = item;
            _soundPlayer.PlayUISound(GameSoundID.SFX_Store_Hover);
        }
    }

    private void HandleItemPurchase(InstancedItem instancedItem)
    {
        // Purchases from items no longer tracked here are ignored.
        var uIShopItem3D = _items3D.Find(x => x.InstancedItem == instancedItem);
        if (uIShopItem3D == null) return;
        bool buyresult = _inventoryManager.PurchaseItem(instancedItem);
        if (buyresult)
        {
            // The tooltip is hidden before the object is removed and destroyed.
            isCanBuy = true;
            uIShopItem3D.EmitOnInternalHideTooltip();
            _items3D.Remove(uIShopItem3D);
            Destroy(uIShopItem3D.gameObject);
            _soundPlayer.PlayUISound(GameSoundID.SFX_Store_BuyItem);
        }
        else
        {
            isCanBuy = false;
            uIShopItem3D.PlayErrorFeedback();
            _soundPlayer.PlayUISound(GameSoundID.SFX_Store_ErrorBuy);
        }
    }

    private void HighlightAllObject(bool highlight)
    {
        // The highlight flag is ignored: every live item's tooltip is hidden, and destroyed
        // entries are skipped.
        foreach (var item in _items3D)
        {
            if (item == null) continue;
            item.EmitOnInternalHideTooltip();
        }
    }
}
