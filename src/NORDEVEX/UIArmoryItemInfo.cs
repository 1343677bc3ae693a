/*
 * Tooltip panel for armory items. Start resolves shared services and writes this panel's delay
 * into the tooltip manager. ShowTooltip takes the manager's current shop entry, marks the tooltip
 * as showing and builds it. At end of frame it makes the panel visible and, for a locked item,
 * either hides the round button or shows it with material costs. BuildContents routes builder
 * lines by style into content, description or the requirement section. Hide does nothing while the
 * tooltip is pinned; otherwise it clears the state, hides the button and destroys the preview.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using NORDEVEX.UI;
using System;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX
{
    public class UIArmoryItemInfo : UIItemInfo
    {
        #region UI Instance
        [SerializeField]
        private RectTransform requirementUnlock;
        [SerializeField]
        private GameObject requirementUnlockDiv;
        #endregion
        [Header("Setup Tooltip")]
        [SerializeField, Tooltip("How long of a delay to expect before showing the tooltip."), Range(0, 10)]
        private float delay;
        private ArmoryShopItemData _armoryShopItem;
        private IArmoryRoomManagementScreen _armoryRoomManagementScreen;
        private IArmoryRoomTooltipManager _armoryRoomTooltipManager;
        private IUnlockStatusProvider _unlockStatusProvider;


        protected override void Start()
        {
            _armoryRoomManagementScreen = CoreLifetimeScope.SharedContainer.Resolve<IArmoryRoomManagementScreen>();
            _armoryRoomTooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IArmoryRoomTooltipManager>();
            _unlockStatusProvider = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
            _armoryRoomTooltipManager.DelayShow = delay;
            inforBounsPanel = rectInforBonusPanel.GetComponent<UIInforBounsPanel>();
            _rectContentTransform = contentTransform.GetComponent<RectTransform>();
            _verticalLayoutContentTransform = contentTransform.GetComponent<VerticalLayoutGroup>();
        }

        protected override void BuildContents(TooltipBuilder builder)
        {
            // Old entries are cleared first, so rebuilding does not stack lines from a previous
            // item.
            CleanUp();

            bool isRequirement = false;
            foreach (var line in builder.Lines)
            {
                if (line.lineStyle == UILineStyle.Spacer)
                {
                    // Spacers use their top padding; Custom lines are skipped entirely.
                    CreateSpacerObject(line.padding.top);
                    continue;
                }

                if (line.lineStyle == UILineStyle.Custom)
                    continue;

                if (line.lineStyle == UILineStyle.Description)
                {
                    SetText(line, descriptionItem);
                    continue;
                }

                if (line.lineStyle == UILineStyle.ScalingDescription || line.lineStyle == UILineStyle.ScalingDescriptionBlock)
                {
                    SetScalingDescriptionText(line, contentTransform, line.lineStyle == UILineStyle.ScalingDescriptionBlock);
                    continue;
                }

                if (line.lineStyle == UILineStyle.RequirementUnlock || line.lineStyle == UILineStyle.RequirementUnlockDescription)
                {
                    // Any requirement line turns on the requirement section and its divider after
                    // the loop.
                    isRequirement = true;
                    SetText(line, requirementUnlock);
                    continue;
                }

                // Lines of every other style go to the main content.
                SetText(line, contentTransform);
            }

            // Description visibility follows the item data, not whether a Description line was
            // present.
            if (builder.ItemData.hasDescription)
            {
                div.SetActive(true);
                descriptionItem.gameObject.SetActive(true);
            }
            else
            {
                div.SetActive(false);
                descriptionItem.gameObject.SetActive(false);
            }

            requirementUnlockDiv.SetActive(isRequirement);
            requirementUnlock.gameObject.SetActive(isRequirement);
        }

        public override void CleanUp()
        {
            base.CleanUp();
            // Children whose LayoutElement has ignoreLayout set are kept; all others are
            // destroyed. Destroy is deferred until the end of the frame, so the loop still visits
            // every child.
            foreach (Transform child in requirementUnlock)
            {
                if (!(child.gameObject.GetComponent<LayoutElement>() != null
                    && child.gameObject.GetComponent<LayoutElement>().ignoreLayout))
                    Destroy(child.gameObject);
            }


        }

        public override void ShowTooltip<T>(Action<TooltipBuilder> configureFunc, T item)
        {
            // The entry comes from the manager's CurrentItemData, not from the item argument.
            _armoryShopItem = _armoryRoomTooltipManager.CurrentItemData.ArmoryShopItemData;
            _armoryRoomTooltipManager.IsShowingTooltip = true;

            Setup(configureFunc);
            StartCoroutine(Show(item));
        }

        /// <summary>
        /// Reads as (provider says unlocked and quest-managed) or (not quest-managed and saved data
        /// unlocked). The provider call always runs first and sets managedQuestReward. Example:
        /// provider false and managed false fall through to DataManager.
        /// </summary>
        private bool IsItemUnlocked(ItemID itemID, out bool managedQuestReward)
                => _unlockStatusProvider.IsItemUnlocked(_armoryShopItem.inventoryItemData, out managedQuestReward) && managedQuestReward // Unlocked according to quest 
                || !managedQuestReward && DataManager.Instance.IsItemUnlocked(_armoryShopItem.itemID);

        protected override IEnumerator Show<T>(T item)
        {
            yield return new WaitForEndOfFrame();

            // interactable together with alpha serves as the visible state. Hide clears
            // interactable, which lets this branch reveal the panel again.
            if (!canvasGroup.interactable)
            {
                canvasGroup.interactable = true;
                canvasGroup.alpha = 1f;
            }

            bool isManagedByActiveQuest;
            // Unlocked items leave the button as it is; Hide is what switches it off.
            if (_armoryShopItem != null && !IsItemUnlocked(_armoryShopItem.itemID, out isManagedByActiveQuest))
            {
                if (isManagedByActiveQuest)
                {
                    _armoryRoomManagementScreen.ArmoryItemRoundButton.gameObject.SetActive(false);
                }
                else
                {
                    _armoryRoomManagementScreen.ArmoryItemRoundButton.SetMetaCurrency1(_armoryShopItem.requirement.material1);
                    _armoryRoomManagementScreen.ArmoryItemRoundButton.SetMetaCurrency2(_armoryShopItem.requirement.material2);
                    _armoryRoomManagementScreen.ArmoryItemRoundButton.gameObject.SetActive(true);
                }
            }
        }

        public override void Hide(bool disable = false)
        {
            if (_armoryRoomTooltipManager == null)
            {
                 // Resolving here as well lets Hide work even if Start has not run yet.
                 _armoryRoomTooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IArmoryRoomTooltipManager>();
            }

            if (_armoryRoomManagementScreen == null)
            {
                _armoryRoomManagementScreen = CoreLifetimeScope.SharedContainer.Resolve<IArmoryRoomManagementScreen>();
            }

            // A pinned tooltip ignores every hide request, including one with disable true.
            if (_armoryRoomTooltipManager.LockTooltip)
            {
                return;
            }

            _armoryRoomTooltipManager.IsShowingTooltip = false;

            if (_armoryShopItem != null)
            {
                _armoryShopItem = null;
            }

            if (_armoryRoomManagementScreen.ArmoryItemRoundButton.gameObject.activeSelf)
                _armoryRoomManagementScreen.ArmoryItemRoundButton.gameObject.SetActive(false);

            if (_armoryRoomManagementScreen.PreviewItem != null)
                Destroy(_armoryRoomManagementScreen.PreviewItem);


            // The non-short-circuit | evaluates both operands. disable true forces the bonus panel
            // to hide even when the panel is not interactable.
            if (canvasGroup.interactable | disable)
            {
                inforBounsPanel.hide();
                canvasGroup.interactable = false;
            }
        }

    }
}
