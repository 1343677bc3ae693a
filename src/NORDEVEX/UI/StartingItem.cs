/*
 * Shows one starting item as a slot made of the item's sprite laid out from its image config, a
 * copy of that layout on a lock image, and overlay objects for locked, unlocked or none states.
 * UpdateImageItem stores the item and its flags and then sets the layout and overlays. HideImage
 * and OnEnable switch the sprite image off and on. PlayErrorFeedback shakes the whole slot with a
 * DOTween sequence.
 */
using NORDEVEX;
using NORDEVEX.UI;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class StartingItem : UIHandlePointer
    {
        [Header("Starting Button")]
        [SerializeField] private Image image;
        
        [Header("Lock Item")]
        [SerializeField] private GameObject lockItem;
        [SerializeField] private GameObject unlockItem;
        [SerializeField] private Image imageLockItem;
        
        [Header("None Item")] 
        [SerializeField] private GameObject noneItem;
        /// <summary>
        /// Item and flags are set by UpdateImageItem; OnDisable clears the item but keeps the
        /// flags.
        /// </summary>
        private InventoryItemData _itemData;
        public InventoryItemData ItemData => _itemData;
        
        private bool _isUnLock;
        public bool IsUnLock => _isUnLock;
        
        private bool _isNone;
        public bool IsNone => _isNone;
        
        [Header("ShakeConfig")]
        [SerializeField] private float shakeDuration = 0.2f;
        [SerializeField] private float shakeStrength = 15f;
        [SerializeField] private int shakeVibrato = 25;
        /// <summary>
        /// Alpha given to the image of the two random entries so they appear translucent.
        /// </summary>
        [SerializeField] private float randomIconAlpha = 0.75f;

        public void UpdateImageItem(InventoryItemData itemData, bool isUnLock, bool isNone = false)
        {
            // With either image missing nothing is stored, so ItemData and the flags keep their
            // previous values.
            if (image == null || imageLockItem == null) return;
            
            _itemData = itemData;
            _isUnLock = isUnLock;
            _isNone = isNone;
            
            // Null data still overwrites the stored item and flags but only hides the image; the
            // lock, unlock and none objects keep their last state.
            if(itemData == null) 
            {
                HideImage();
                return;
            }

            image.gameObject.SetActive(true);
            var rectImage = image.GetComponent<RectTransform>();
            if (rectImage)
            {
                // Size and transform come from the image config, the same fields IllustrationItem
                // uses for its image element; a zero scale means one.
                var size = itemData.sprite.rect.size;
                    
                rectImage.sizeDelta = size;
                rectImage.anchoredPosition = itemData.startingSelectionItemConfig.imagePos;
                rectImage.localRotation = Quaternion.Euler(itemData.startingSelectionItemConfig.imageRotation);
                rectImage.localScale = itemData.startingSelectionItemConfig.imageScale == Vector3.zero ? Vector3.one : itemData.startingSelectionItemConfig.imageScale;
                    
                image.sprite = itemData.sprite;
                imageLockItem.sprite = itemData.sprite;

                // If is random start up
                if ((int)itemData.ItemID == (int)ItemID.RandomStartingItems || (int)itemData.ItemID == (int)ItemID.RandomMainWeapon)
                {
                    // Only the alpha changes; red, green and blue keep their current values.
                    image.color = new Color(image.color.r, image.color.g, image.color.b, randomIconAlpha);
                }
            }
            
            var rectImageLockItem = imageLockItem.GetComponent<RectTransform>();
            if (rectImageLockItem)
            {
                // Copies the finished layout so the lock image sits exactly over the item image.
                rectImageLockItem.sizeDelta = rectImage.sizeDelta;
                rectImageLockItem.anchoredPosition = rectImage.anchoredPosition;
                rectImageLockItem.localRotation = rectImage.localRotation;
                rectImageLockItem.localScale = rectImage.localScale;
                imageLockItem.sprite = itemData.sprite;
            }

            // LockItem shows the lock or unlock object and hides none; SetNoneItem then sets all
            // three, so the none state wins over the lock state.
            LockItem();
            
            // set item none if it need
            if (isNone)
                SetNoneItem();
        }

        public void HideImage()
        {
            if (image == null) return;
            image.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            if (image == null) return;
            
            // Shows the image again each time the slot is enabled, even if HideImage hid it for
            // null data.
            image.gameObject.SetActive(true);
        }

        private void OnDisable()
        {
            _itemData = null;
        }

        private Sequence _sequence;
        public void PlayErrorFeedback()
        {
            // Kill(true) completes the running shake before removing it, so a new shake never
            // overlaps the previous one.
            if (_sequence != null)
            {
                _sequence.Kill(true);
                _sequence = null;
            }
            
            _sequence = DOTween.Sequence();
            _sequence.Append(Shake());

            _sequence.Play();
        }

        private Tween Shake()
        {
            // Shakes this transform rather than the image, so the slot and all its overlays move
            // together.
            var tween = transform.DOShakePosition(shakeDuration, shakeStrength, shakeVibrato);
            
            return tween;
        }

        private void LockItem()
        {
            // If any of the three objects is missing, none of them is changed.
            if (lockItem == null || unlockItem == null || noneItem == null) return;
            
            lockItem.SetActive(!_isUnLock);
            unlockItem.SetActive(_isUnLock);
            noneItem.SetActive(false);
        }

        private void SetNoneItem()
        {
            if (lockItem == null || unlockItem == null || noneItem == null) return;
            
            lockItem.SetActive(false);
            unlockItem.SetActive(false);
            noneItem.SetActive(true);
        }
    }
}
