/*
 * Tooltip for a starting item, built on UIItemInfo. BuildContents first clears old content, fills
 * the tier header only for unlocked items, then turns each builder line into a spacer or a text
 * element. ShowTooltip runs Setup with the caller's configure action, then starts a coroutine that
 * waits for end of frame before making the canvas group visible and interactable. Hide either
 * drops alpha to zero at once or fades over disappearDuration; in both cases the group ends
 * non-interactable.
 */
using System;
using System.Collections;
using NORDEVEX;

using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class UIStartingItemInfor : UIItemInfo
    {
        [Header("Tween Config")]
        [SerializeField] private float disappearDuration = 0.2f;
        [SerializeField] private Ease disappearEase = Ease.OutQuad;

        /// <summary>
        /// Looks up the VerticalLayoutGroup on first use, so it works even if read before Start has
        /// cached it.
        /// </summary>
        public UnityEngine.UI.VerticalLayoutGroup VerticalLayoutContent
        {
            get
            {
                if (_verticalLayoutContentTransform == null)
                    _verticalLayoutContentTransform = contentTransform.GetComponent<VerticalLayoutGroup>();
                return _verticalLayoutContentTransform;
            }
        }

        protected override void Start()
        {
            // Caches the RectTransform and VerticalLayoutGroup found on contentTransform.
            _rectContentTransform = contentTransform.GetComponent<RectTransform>();
            _verticalLayoutContentTransform = contentTransform.GetComponent<VerticalLayoutGroup>();
        }

        protected override void BuildContents(TooltipBuilder builder)
        {
            // CleanUp runs before anything else, so a rebuild never stacks lines on the previous
            // tooltip; a null ItemData then leaves the tooltip empty.
            CleanUp();

            if (builder.ItemData == null) return;

            if (builder.IsUnLock)
            {
                BuildItemShapeGrid(builder.ItemData);
                // Unique items show the translated unique label instead of their rarity tier text.
                txtItemTier.text = builder.InstancedItem.ItemData.isUnique
                    ? NORDEVEX.TranslationUtil.GetTermTranslationSafe("Item_String_Unique")
                    : NORDEVEX.TranslationUtil.GetTierText(builder.InstancedItem.Rarity);
                // The tier color comes from the scheme entry whose tier equals the rarity; if none
                // matches, the text keeps its current color.
                TierScheme.TierColor tierColor = colorScheme.textSchemes.colors.Find(x => x.tier == builder.InstancedItem.Rarity);
                if (tierColor != null) txtItemTier.color = tierColor.colorPrimary;
            }

            foreach (var uiLine in builder.Lines)
            {
                if (uiLine.lineStyle == UILineStyle.Spacer)
                {
                    // A spacer's height is only its top padding.
                    CreateSpacerObject(uiLine.padding.top);
                    continue;
                }

                // Custom lines produce no element here.
                if (uiLine.lineStyle == UILineStyle.Custom) continue;

                if (uiLine.lineStyle == UILineStyle.Description)
                {
                    // Description lines go into the dedicated description element rather than the
                    // content list.
                    SetText(uiLine, descriptionItem);
                }
                else if ((uiLine.lineStyle == UILineStyle.ScalingDescription || uiLine.lineStyle == UILineStyle.ScalingDescriptionBlock))
                {
                    // The block variant passes true; the plain scaling description passes false.
                    SetScalingDescriptionText(uiLine, contentTransform, (uiLine.lineStyle == UILineStyle.ScalingDescriptionBlock));
                }
                else if (uiLine.lineStyle == UILineStyle.StartingWeaponLock)
                {
                    // StartingWeaponLock lines, like every other remaining style, are written into
                    // contentTransform.
                    SetText(uiLine, contentTransform);
                }
                else
                {
                    SetText(uiLine, contentTransform);
                }
            }

            // The divider shows only for unlocked items that have a description, and the item
            // image layout only for unlocked items.
            div.SetActive(builder.ItemData.hasDescription && builder.IsUnLock);
            verticalLayoutImageItem.gameObject.SetActive(builder.IsUnLock);
        }

        public override void Hide(bool animated = false)
        {
            if (!animated)
            {
                canvasGroup.interactable = false;
                canvasGroup.alpha = 0;
                return;
            }

            // During the fade the group stays interactable; it becomes non-interactable only when
            // the fade completes.
            DOTweenModuleUI.DOFade(canvasGroup, 0, disappearDuration).SetEase(disappearEase).OnComplete(() =>
            {
                canvasGroup.interactable = false;
                canvasGroup.alpha = 0;
            });
        }

        public override void ShowTooltip<T>(Action<TooltipBuilder> configureFunc, T item)
        {
            Setup(configureFunc);
            StartCoroutine(Show(item));
        }

        protected override IEnumerator Show<T>(T item)
        {
            yield return new WaitForEndOfFrame();
            // DOKill stops a hide fade still running on the group, so that fade's OnComplete
            // cannot set alpha back to zero after the show.
            canvasGroup.DOKill();
            // Only an already hidden or fading tooltip is made visible, so a repeated show does
            // not reset its state.
            if (!canvasGroup.interactable || canvasGroup.alpha < 1f)
            {
                canvasGroup.interactable = true;
                canvasGroup.alpha = 1f;
            }
        }
    }
}
