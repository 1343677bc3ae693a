/*
 * Shows a panel listing the set-bonus tags of a placed weapon item. show rebuilds the tag rows,
 * then waits until the end of the frame. The panel is revealed through its canvas group only if
 * the item is a weapon with at least one qualifying tag and the panel is not already visible; hide
 * fades it out. The canvas group's interactable flag doubles as the visible state.
 */
using System.Collections;
using UnityEngine;

namespace NORDEVEX.UI
{
    public class UIInforBounsPanel : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private UITagBouns tagPrefab;
        /// <summary>
        /// Set by BuildContent. It is true only for a weapon item that produced at least one tag
        /// row, and DelayShow reads it to decide whether to reveal the panel.
        /// </summary>
        bool isWp;
        public void show(GridPlacedItem item, System.Action callback)
        {
            BuildContent(item);
            StartCoroutine(DelayShow(callback));
        }

        IEnumerator DelayShow(System.Action callback)
        {
            yield return new WaitForEndOfFrame();
            if (!canvasGroup.interactable && isWp)
            {
                // The callback runs only when the panel is actually revealed, just before it
                // becomes visible.
                callback();
                canvasGroup.interactable = true;
                canvasGroup.alpha = 1;
            }
        }

        public void hide()
        {
            if (canvasGroup.interactable)
            {
                canvasGroup.alpha = 0;
                canvasGroup.interactable = false;
            }
        }

        void Clean()
        {
            // Removes the rows left from the previous item, so rows never pile up across calls.
            UITagBouns[] cacheTags = transform.GetComponentsInChildren<UITagBouns>();
            if (cacheTags.Length != 0)
            {
                for (int i = 0; i < cacheTags.Length; i++)
                {
                    Destroy(cacheTags[i].gameObject);
                }
            }

        }

        void BuildContent(GridPlacedItem item)
        {
            var tagBonusProvider = CharacterManager.Instance.TagBonusProvider;
            int isTag = 0;
            Clean();
            if (item.ItemData is InventoryWeaponData)
            {
                isWp = true;
                foreach (ItemTag itemTag in item.InstancedItem.ItemData.tags)
                {
                    // Only tags with more than one set bonus get a row; a tag with one bonus or
                    // none is skipped.
                    if (itemTag.setBonuses != null && itemTag.setBonuses.Count > 1)
                    {
                        isTag++;
                        var tag = Instantiate(tagPrefab, transform);
                        tagBonusProvider.ContainTagIncreaseBonus(itemTag, out var increase);
                        tag.SetupTag(itemTag.Id.ToString(), tagBonusProvider.GetValue(itemTag), itemTag.setBonuses, increase);
                    }
                }

                // The instance's dynamic tags are listed after the item's static tags, using the
                // same rule.
                foreach (ItemTag dynamicTag in item.InstancedItem.DynamicTags)
                {
                    if (dynamicTag.setBonuses != null && dynamicTag.setBonuses.Count > 1)
                    {
                        isTag++;
                        var tag = Instantiate(tagPrefab, transform);
                        tagBonusProvider.ContainTagIncreaseBonus(dynamicTag, out var increase);
                        tag.SetupTag(dynamicTag.Id.ToString(), tagBonusProvider.GetValue(dynamicTag), dynamicTag.setBonuses, increase);
                    }
                }

                if (isTag == 0)
                {
                    isWp = false;
                    return;
                }
            }
            else
            {
                isWp = false;
            }
        }
    }
}
