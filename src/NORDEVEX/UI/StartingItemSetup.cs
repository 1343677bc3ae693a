/*
 * Steps through the items in the inventory manifest, shows each in the IllustrationItem preview
 * and writes the edited layout back into the item data. Setup picks an index, wraps it around the
 * list, skips items without a sprite, refreshes the title and counter and then raises OnSetup,
 * which the ConfigStartingItem controls use to reload their values. Next, Back and FindItem call
 * SaveData before moving, so the preview's current transforms are stored on the item being left. A
 * second group collects the item IDs referenced by character aspects so they can be visited one by
 * one through FindItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace NORDEVEX.UI
{
    public class StartingItemSetup : MonoBehaviour, IStartingItemSetup
    {
        #region Data

        /// <summary>
        /// Loaded from Resources in Setup when not assigned.
        /// </summary>
        [SerializeField] private InventoryItemManifest _itemManifest;
        [SerializeField] private CharacterDataManifest _characterDataManifest;
        
        [SerializeField] private IllustrationItem _illustrationItem;
        [SerializeField] private TextMeshProUGUI title;
        [SerializeField] private TextMeshProUGUI countItem;

        private InventoryItemData _currentData;
        public InventoryItemData CurrentData => _currentData;
        
        public IllustrationItem IllustrationItem => _illustrationItem;

        /// <summary>
        /// currentID and currentIndex track the position in the listItemFind key list; currentIndex
        /// is a float compared with an int loop counter and is -1 before the first NextIndex.
        /// </summary>
        [SerializeField] private ItemID currentID;
        private float currentIndex;
        
        /// <summary>
        /// Item IDs referenced by character aspects; entries are added with the value false.
        /// </summary>
        public Dictionary<ItemID, bool> listItemFind = new Dictionary<ItemID, bool>();

        #endregion

        #region Event

        public event Action OnSetup;

        #endregion

        void Start()
        {
            // Shows the first manifest item, so the counter reads 1 over the item count.
            Setup(0);
        }

        #region Table

        public void Setup(int nextIndex)
        {
            if (_itemManifest == null)
            {
                _itemManifest = Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest");
            }

            if (_itemManifest.items.Count <= 0)
            {
                Debug.LogError("List item is empty");
                return;
            }
            
            // With no current item the argument is ignored and element 0 is shown, while the
            // counter still shows nextIndex + 1 for the index that was passed.
            if (_currentData == null)
            {
                _currentData = _itemManifest.items[0];
            }
            else
            {
                // Wraps in both directions: with 5 items, Next from index 4 passes 5 and lands on
                // 0, and Back from index 0 passes -1 and lands on 4, shown as 5/5.
                if (nextIndex >= _itemManifest.items.Count)
                {
                    nextIndex = 0;
                }
                else if (nextIndex < 0)
                {
                    nextIndex = _itemManifest.items.Count - 1;
                }

                _currentData = _itemManifest.items[nextIndex];
            }

            // An item without a sprite is logged and skipped by trying the next index, whether the
            // move was forward or back; the counter and OnSetup then come from that later call.
            if (_currentData.sprite == null)
            {
                Debug.LogError($"{_currentData.ItemID} not have sprite");
                Setup(nextIndex + 1);
                return;
            }
            
            // The preview is updated before OnSetup fires, so handlers that read the
            // illustration's live transforms see the new item.
            _illustrationItem.UpdateData(_currentData);
            title.text = $"{_currentData.ItemID} - {_currentData.itemName}";
            countItem.text = $"{nextIndex + 1}/{_itemManifest.items.Count}";
                    
            OnSetup?.Invoke();
        }

        public void Next()
        {
            if (_currentData == null)
            {
                return;
            }
            
            SaveData();
            
            // IndexOf locates the current item so the move is relative to it; SaveData has already
            // run, so the edits stay with the item being left.
            var index = _itemManifest.items.IndexOf(_currentData);
            Setup(index + 1);
        }

        public void Back()
        {
            if (_currentData == null)
            {
                return;
            }
            
            SaveData();
            
            var index = _itemManifest.items.IndexOf(_currentData);
            Setup(index - 1);
        }

        #endregion
        

        #region Find All Item

        private void FindItem(ItemID itemID)
        {
            var itemData = _itemManifest.GetItem(itemID);
            if (itemData == null)
            {
                Debug.LogError("Not found");
                return;
            }

            // Selecting the item already shown does nothing, and nothing is saved.
            if (itemData == _currentData)
            {
                return;
            }

            SaveData();

            var index = _itemManifest.items.IndexOf(itemData);
            Setup(index);
        }
        private void FindAllItem()
        {
            // Rebuilt from scratch, and each ID is added only once even when several aspects list
            // it.
            listItemFind.Clear();
            foreach (var characterData in _characterDataManifest.archetypes)
            {
                foreach (var aspect in characterData.aspects)
                {
                    foreach (var itemStart in aspect.startingItemsSelection)
                    {
                        if(!listItemFind.ContainsKey(itemStart))
                            listItemFind.Add(itemStart, false);
                    }
                    
                    foreach (var itemWeapon in aspect.startingWeaponsSelection)
                    {
                        if(!listItemFind.ContainsKey(itemWeapon))
                            listItemFind.Add(itemWeapon, false);
                    }
                }
            }

            if (listItemFind.Count > 0)
            {
                // With currentIndex at -1, the first NextIndex selects key 0.
                currentID = default;
                currentIndex = -1f;
            }
        }
        private void NextIndex()
        {
            // Scans for the key at currentIndex; past the last key no match is found, nothing is
            // selected and currentIndex keeps growing.
            currentIndex += 1;
            for (int i = 0; i < listItemFind.Count; i++)
            {
                if (i == currentIndex)
                {
                    currentID = listItemFind.Keys.ToList()[i];
                    FindItem(listItemFind.Keys.ToList()[i]);
                    currentIndex = i;
                }
            }
        }
        private void ResetIndex()
        {
            // Selects key 0 directly; with an empty dictionary the list indexer throws.
            currentIndex = 0f;
            currentID = listItemFind.Keys.ToList()[0];
            FindItem(listItemFind.Keys.ToList()[0]);
            currentIndex = 0f;
        }
        
        #endregion

        #region Save Data

        public void SaveData()
        {
            if (_currentData == null)
            {
                Debug.LogError("Data is null");
                return;
            }
            
            #region Update Icon Item

            var iconPos = _illustrationItem.RectIconItem.anchoredPosition;
            // Scale one is stored as zero, the marker that IllustrationItem and StartingItem read
            // back as one; any other scale is stored as it is.
            var iconScale = _illustrationItem.RectIconItem.localScale == Vector3.one ? Vector3.zero : _illustrationItem.RectIconItem.localScale;
            // Only z is kept, taken from eulerAngles in the 0 to 360 range, so a rotation of -30
            // set from the controls is saved as 330.
            var iconRotation = new Vector3(0, 0, _illustrationItem.RectIconItem.localRotation.eulerAngles.z);
            
            #endregion
            
            #region Update Image Item

            var imagePos = _illustrationItem.RectImageItem.anchoredPosition;
            var imageScale = _illustrationItem.RectImageItem.localScale == Vector3.one ? Vector3.zero : _illustrationItem.RectImageItem.localScale;
            var imageRotation = new Vector3(0, 0, _illustrationItem.RectImageItem.localRotation.eulerAngles.z);
            
            #endregion
            
            // Replaces the whole config object, so any of its fields not set here take their
            // default values.
            _currentData.startingSelectionItemConfig = new StartingSelectionItemConfig()
            {
                iconPos = iconPos,
                iconScale = iconScale,
                iconRotation = iconRotation,
                imagePos = imagePos,
                imageRotation = imageRotation,
                imageScale = imageScale
            };
        }

        #endregion
    }
}
