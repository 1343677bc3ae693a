/*
 * Drives a preview made of two Image elements, an icon and an image, each with its own
 * RectTransform. UpdateData lays both out from an item's starting selection config, and
 * SetPosition, SetScale and SetRotation change one property of one element at a time for the
 * editing controls. A zero scale is shown as one on every write, matching how
 * StartingItemSetup.SaveData stores an unchanged scale of one as zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class IllustrationItem : MonoBehaviour
    {
        [Header("Image")]
        [SerializeField] private Image iconItem;
        [SerializeField] private Image imageItem;
        
        [Header("Rect Transform")]
        [SerializeField] private RectTransform rectIconItem;
        [SerializeField] private RectTransform rectImageItem;
        /// <summary>
        /// Exposed so the editing controls and SaveData can read the live layout back.
        /// </summary>
        public RectTransform RectIconItem => rectIconItem;
        public RectTransform RectImageItem => rectImageItem;

        public void UpdateData(InventoryItemData itemData)
        {
            // Null data only logs, and the previous sprite and layout stay visible.
            if (itemData == null)
            {
                Debug.LogError("data is null");
                return;
            }

            // Both elements get the sprite's rect size in pixels, so the layout starts at native
            // size; a missing sprite throws here, and StartingItemSetup checks for a sprite before
            // calling.
            var size = itemData.sprite.rect.size;
                    
            #region Update Icon Item
                    
            iconItem.sprite = itemData.sprite;
            
            rectIconItem.sizeDelta = size;
            rectIconItem.anchoredPosition = itemData.startingSelectionItemConfig.iconPos;
            rectIconItem.localRotation = Quaternion.Euler(itemData.startingSelectionItemConfig.iconRotation);
            // A zero vector means no scale was saved, so the element is shown at scale one.
            rectIconItem.localScale = itemData.startingSelectionItemConfig.iconScale == Vector3.zero ? Vector3.one : itemData.startingSelectionItemConfig.iconScale;
                    
            #endregion
                    
            #region Update Image Item
                    
            imageItem.sprite = itemData.sprite;
                
            rectImageItem.sizeDelta = size;
            rectImageItem.anchoredPosition = itemData.startingSelectionItemConfig.imagePos;
            rectImageItem.localRotation = Quaternion.Euler(itemData.startingSelectionItemConfig.imageRotation);
            rectImageItem.localScale = itemData.startingSelectionItemConfig.imageScale == Vector3.zero ? Vector3.one : itemData.startingSelectionItemConfig.imageScale;
                    
            #endregion
        }
        
        public void SetPosition(bool isIcon, float value, TypeAxis axis)
        {
            // Only X and Y move the element; Z and None leave the anchored position untouched.
            if (isIcon)
            {
                if (axis == TypeAxis.X)
                {
                    rectIconItem.anchoredPosition = new Vector2(value,  rectIconItem.anchoredPosition.y);
                }
                else if (axis == TypeAxis.Y)
                {
                    rectIconItem.anchoredPosition = new Vector2(rectIconItem.anchoredPosition.x, value);
                }
            }
            else
            {
                if (axis == TypeAxis.X)
                {
                    rectImageItem.anchoredPosition = new Vector2(value,  rectImageItem.anchoredPosition.y);
                }
                else if (axis == TypeAxis.Y)
                {
                    rectImageItem.anchoredPosition = new Vector2(rectImageItem.anchoredPosition.x, value);
                }
            }
        }

        public void SetScale(bool isIcon, float value)
        {
            if (isIcon)
            {
                // Applied uniformly, and 0 becomes one, so a slider at 0 shows the element at full
                // size rather than collapsed.
                rectIconItem.localScale = value == 0f ? Vector3.one : new Vector3(value, value, value);
            }
            else
            {
                rectImageItem.localScale = value == 0f ? Vector3.one : new Vector3(value, value, value);
            }
        }

        public void SetRotation(bool isIcon, float value)
        {
            if (isIcon)
            {
                // The whole rotation is replaced by a rotation around z, dropping any x or y
                // angles loaded from the config.
                rectIconItem.localRotation = Quaternion.Euler(new Vector3(0, 0, value));
            }
            else
            {
                rectImageItem.localRotation = Quaternion.Euler(new Vector3(0, 0, value));
            }
        }
    }
}
