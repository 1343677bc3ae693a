/*
 * Drives one armory shop card. SetItem stores the shop entry, decides from the item's height
 * versus width whether to rotate, and shows the lock icon from saved unlock state. It then fills
 * the shape grid and name and sizes the card to its layout. Hovering sets the tooltip manager's
 * mouse flag and shows the shared tooltip, either at once or after a delay; showing also spawns a
 * scaled 3D preview under the management screen. Leaving cancels a pending show and hides the
 * tooltip. Services are resolved in Awake, so SetItem and pointer events depend on Awake having
 * run.
 */
using System.Collections;
using System.Collections.Generic;
using NORDEVEX.UI;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Unity's EventSystem calls the pointer handlers on hover and click. The serialized fields and
    /// the child objects named Highlight and HighlightController are expected to exist.
    /// </summary>
    [System.Obsolete]
    public class UIArmoryItem
        : UIBehaviour,
            IPointerEnterHandler,
            IPointerExitHandler,
            IPointerClickHandler
    {
        #region UI Element

        [Header("UI Elements")]
        [SerializeField]
        private TextMeshProUGUI txtItemName;

        [SerializeField]
        private UIArmoryItemShapeGrid shapeGrid;

        [SerializeField]
        private HorizontalLayoutGroup layoutGroup;

        [SerializeField]
        private Image imageLock;

        #endregion



        /// <summary>
        /// Raised only by OnUnlockItem, after the lock icon is hidden. Setting the lock state
        /// through SetItem does not raise it.
        /// </summary>
        public event System.Action OnUnlock;

        private ArmoryShopItemData _armoryShopItem;
        public ArmoryShopItemData ArmoryShopItemData => _armoryShopItem;

        private InstancedItem _instancedItem;
        private IArmoryRoomManagementScreen _armoryRoomManagementScreen;
        private IArmoryRoomTooltipManager _armoryRoomTooltipManager;

        /// <summary>
        /// Copied from the manager's DelayShow once in Awake. Later changes to DelayShow do not
        /// reach this card.
        /// </summary>
        private float _delay;
        /// <summary>
        /// True when the item is taller than it is wide. The grid is then drawn rotated, and the
        /// card width comes from the layout's preferred height.
        /// </summary>
        private bool _rotate;

        /// <summary>
        /// Makes repeated enter events show the tooltip only once, and makes an exit without a show
        /// skip the hide call.
        /// </summary>
        private bool _isTooltipShown;

        [System.NonSerialized]
        private RectTransform _rectTransform;

        /// <summary>
        /// The RectTransform is looked up on first use and cached. NonSerialized keeps the cache
        /// out of serialized data.
        /// </summary>
        private RectTransform RectTransformTransform {
            get {
                if (_rectTransform == null)
                {
                    _rectTransform = GetComponent<RectTransform>();
                }
                return _rectTransform;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Resolved from the shared container, so that container must exist before this Awake
            // runs.
            _armoryRoomManagementScreen = CoreLifetimeScope.SharedContainer.Resolve<IArmoryRoomManagementScreen>();
            _armoryRoomTooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IArmoryRoomTooltipManager>();
            _delay = _armoryRoomTooltipManager.DelayShow;
        }

        public void OnUnlockItem()
        {
            SetUnlock(true);
            OnUnlock?.Invoke();
        }

        #region Event Players

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            // Pinning requires a tooltip already showing and an item still locked. While
            // LockTooltip is set, UIArmoryItemInfo.Hide returns early, so the tooltip stays up
            // after the pointer leaves.
            if (_armoryRoomTooltipManager.IsShowingTooltip
                && !DataManager.Instance.IsItemUnlocked(_armoryShopItem.itemID)
                && !_armoryRoomTooltipManager.LockTooltip)
            {
                _armoryRoomTooltipManager.LockTooltip = true;
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            _armoryRoomTooltipManager.MouseEnter = true;
            EventInternalShowTooltip();
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            _armoryRoomTooltipManager.MouseEnter = false;
            InternalHideTooltip();
        }
        #endregion

        public void SetItem(ArmoryShopItemData itemData)
        {
            _armoryShopItem = itemData;

            _instancedItem = itemData.instancedItem;

            // Example: an item 1 wide and 3 high gets _rotate true; a 2x2 item does not.
            _rotate = _instancedItem.ItemData.height > _instancedItem.ItemData.width;

            bool isUnlocked = DataManager.Instance.IsItemUnlocked(itemData.itemID);
            SetUnlock(isUnlocked);
            // This is a direct cast, so an inventoryItemData of another type throws
            // InvalidCastException here.
            SetItemData((InventoryItemData)itemData.inventoryItemData);
        }

        private void SetItemData(InventoryItemData itemData)
        {
            shapeGrid.Rotate = _rotate;
            shapeGrid.UpdateItem(itemData);
            txtItemName.text = itemData.itemName;
            Debug.Log("SetData " + itemData);

            DoLayout();
        }

        private void DoLayout()
        {
            // Forcing the rebuild, then the vertical and horizontal calculate and set calls, makes
            // the layout group's preferred sizes current now rather than at Unity's later layout
            // pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTransformTransform);
            layoutGroup.CalculateLayoutInputVertical();
            layoutGroup.SetLayoutVertical();
            layoutGroup.CalculateLayoutInputHorizontal();
            layoutGroup.SetLayoutHorizontal();

            float height = layoutGroup.preferredHeight;
            float width = layoutGroup.preferredWidth;
            Debug.Log("Pref height for card = " + height);
            // Example: preferred width 120 and height 300 give a card 300 wide when _rotate is
            // true, and 120 wide otherwise.
            RectTransformTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _rotate ? height : width);
        }

        public void EventInternalShowTooltip()
        {
            // The coroutine is started by its string name so InternalHideTooltip can stop it by
            // that same name.
            if (_delay > 0)
            {
                StartCoroutine("DelayedShow");
            }
            else
            {
                InternalShowTooltip();
            }
        }

        protected IEnumerator DelayedShow()
        {
            // If the pointer leaves during this wait, StopCoroutine ends the routine before the
            // show happens.
            yield return new WaitForSeconds(_delay);
            InternalShowTooltip();
        }

        private void InternalShowTooltip()
        {
            if (_isTooltipShown == false)
            {
                _isTooltipShown = true;

                ShowTooltip(true);
            }
        }

        protected void InternalHideTooltip()
        {
            // Stopping by name works here because DelayedShow was started with
            // StartCoroutine(string).
            StopCoroutine("DelayedShow");

            if (_isTooltipShown == true)
            {
                _isTooltipShown = false;
                ShowTooltip(false);
            }
        }
        public void ShowTooltip(bool isShow)
        {
            var tooltip = _armoryRoomTooltipManager.GetTooltip();

            // With no tooltip available, neither the show path nor the hide path runs.
            if (tooltip == null)
                return;

            if (isShow)
            {
                // BuildTooltip is passed as the callback that fills the tooltip, with this card as
                // the item.
                tooltip.ShowTooltip(BuildTooltip, this);

                // Only one preview exists at a time: the previous preview is destroyed before the
                // new one is spawned.
                if (_armoryRoomManagementScreen.PreviewItem != null)
                    Destroy(_armoryRoomManagementScreen.PreviewItem);

                _armoryRoomManagementScreen.PreviewItem = Instantiate(_armoryShopItem.inventoryItemData.gridPrefab, _armoryRoomManagementScreen.ItemShopPosition); ;
                // The preview is moved back by half the item's footprint, using width on x and
                // height on z. Example: width 2 and height 4 give local position (-1, 0, -2).
                _armoryRoomManagementScreen.PreviewItem.transform.localPosition = -new Vector3(_armoryShopItem.inventoryItemData.width / 2f, 0 , _armoryShopItem.inventoryItemData.height / 2f);
                Vector3 previewScale = _armoryShopItem.inventoryItemData.gridPrefab.transform.lossyScale;
                // The preview's local scale is the prefab's world scale times the screen's ratio.
                // Example: lossy scale 1 and ratio 0.5 give 0.5.
                _armoryRoomManagementScreen.PreviewItem.transform.localScale = previewScale * _armoryRoomManagementScreen.RatioScalePreviewItem;
                return;
            }
            tooltip.Hide();
        }

        /// <summary>
        /// Fills the builder in this order: item visual, translated name as title, tags as
        /// subtitle, then either weapon stats or one line per powerup, then the description and
        /// unlock requirements when present.
        /// </summary>
        private void BuildTooltip(TooltipBuilder builder)
        {
            // Localize Item Details
            var displayName = TranslationUtil.GetTermTranslationSafe(_instancedItem.ItemData.GetTermItemName(), _instancedItem.ItemData.itemName);
            var powerAttackText = TranslationUtil.GetTermTranslationSafe(ItemStatID.Damage.GetItemStat());
            var attackSpeedText = TranslationUtil.GetTermTranslationSafe(ItemStatID.AttackSpeed.GetItemStat());
            
            var critChanceText = TranslationUtil.GetTermTranslationSafe(ItemStatID.CritChance.GetItemStat());
            var bonusCritModifierText = TranslationUtil.GetTermTranslationSafe(ItemStatID.CritModifier.GetItemStat());
            var rangeText = TranslationUtil.GetTermTranslationSafe(ItemStatID.Range.GetItemStat());
            var requireGemText = TranslationUtil.GetTermTranslationSafe(ItemStatID.RequireGemSlot.GetItemStat());

            var dpsColonText = TranslationUtil.GetTermTranslationSafe("Item_Stat_DPS");

            builder.AddItem(_instancedItem, true);
            builder.AddLine(displayName, UILineStyle.Title);

            var tags = _instancedItem.ItemData.ListKeyTag();
            builder.AddLine(Utilities.TagString(tags), UILineStyle.Subtitle);

            if (_instancedItem.ItemData is InventoryWeaponData data)
            {
                builder.AddSpacer();

                // Damage and each later stat use the tiered value for the instance's rarity.
                var damage = InventoryItemData.GetTieredDamage(data.damage, _instancedItem.Rarity);
                float damageBonus = 0f;

                builder.AddLine($"{powerAttackText}: {(int)damage.baseDamage}", UILineStyle.Default);

                // attack speed
                float finalAtkSpeed = InventoryItemData.GetTieredValue(data.attackSpeed, _instancedItem.Rarity);

                float atkSpeedBonus = 0f;

                // DPS appears only when attack speed is non-zero, which avoids dividing by zero.
                // Example: base damage 30 at attack speed 1.5 shows 20, truncated to an int.
                if (finalAtkSpeed != 0)
                {
                    float dps = damage.baseDamage + damageBonus;
                    builder.AddStatLine(dpsColonText, (int)(dps / finalAtkSpeed), (damageBonus / finalAtkSpeed), "");
                }

                builder.AddStatLine(attackSpeedText, (finalAtkSpeed + atkSpeedBonus), atkSpeedBonus, "s");

                // crit chance
                float finalCritChance = InventoryItemData.GetTieredValue(data.critChance, _instancedItem.Rarity);
                float critChanceBonus = 0f;

                // Chance is a fraction shown as a truncated percent. Example: 0.155 shows 15.
                builder.AddStatLine(critChanceText, (int)((finalCritChance + critChanceBonus) * 100), critChanceBonus * 100, "%");

                // BONUS CRIT MODIFIER
                float finalBonusCritModifier = InventoryItemData.GetTieredValue(data.critModifier, _instancedItem.Rarity);
                float bonusCritModifierBonus = 0f;

                builder.AddStatLine(bonusCritModifierText, (int)((finalBonusCritModifier + bonusCritModifierBonus) * 100), bonusCritModifierBonus * 100, "%");

                //range
                float finalRange = InventoryItemData.GetTieredValue(data.range, _instancedItem.Rarity);
                float rangeBonus = 0f;

                // Range is displayed at one tenth of its value. Example: 50 shows 5.
                builder.AddStatLine(rangeText, (finalRange + rangeBonus) * .1f, (rangeBonus * .1f), "");

                #region Require Gems Slot
                
                var powerupList = new List<ItemPowerUp>();

                TooltipBuilder.AppendStatLine(builder, _instancedItem, powerupList, ItemStatID.RequireGemSlot);
                TooltipBuilder.AppendStatLine(builder, _instancedItem, powerupList, ItemStatID.ManaRegen);
                #endregion
            }
            else
            {
                builder.AddSpacer();
                // Non-weapon items get one formatted line per powerup, styled by the display mode
                // Powerup returns for its stat ID.
                foreach (var statData in _instancedItem.ItemData.powerups)
                {
                    var itemPowerup = statData;

                    var displayNameStatPowerUp = TranslationUtil.GetTermTranslationSafe(itemPowerup.powerupStatID.ToString().GetPowerup(), itemPowerup.powerupStatID.ToString());
                    StatDisplayMode displayMode = Powerup.GetDisplayMode(itemPowerup.powerupStatID);

                    builder.AddFormattedStatLine(displayNameStatPowerUp, itemPowerup, displayMode);
                }

            }
            if (_instancedItem.ItemData.hasDescription)
            {
                string description = _instancedItem.ItemData.GetTermDescription(showBonus: true);
                builder.AddLine(description, UILineStyle.Description);
            }

            // RequirementUnlock lines are routed by UIArmoryItemInfo into its separate requirement
            // section, which that class shows only when such lines exist.
            if (_armoryShopItem.haveCondition)
            {
                // Unlock infomation
                builder.AddLine("Unlock Condition:", UILineStyle.RequirementUnlock);

                var requirement = _armoryShopItem.requirement;

                // Material amounts of zero or less are left out.
                if (requirement.material1 > 0)
                {
                    builder.AddLine($"Material 1: {requirement.material1}", UILineStyle.RequirementUnlock);
                }

                if (requirement.material2 > 0)
                {
                    builder.AddLine($"Material 2: {requirement.material2}", UILineStyle.RequirementUnlock);
                }

                if (requirement.conditionUnlockItem.conditionUnlock != ConditionUnlock.None)
                {
                    builder.AddLine($"Condition Unlock: " + requirement.conditionUnlockItem.description, UILineStyle.RequirementUnlock);
                }
            }
        }

        public Vector3[] WorldCorners {
            get {
                var retVal = new Vector3[4];
                // Unity fills the corners in world space as bottom-left, top-left, top-right,
                // bottom-right. Each call allocates a new array.
                GetComponent<RectTransform>().GetWorldCorners(retVal);
                return retVal;
            }
        }

        public void HighlightObjectController(bool isHighlight) {
            // If no child is named HighlightController, Find returns null and accessing gameObject
            // throws.
            transform.Find("HighlightController").gameObject.SetActive(isHighlight);
        }

        public void ChangeHighlightStateTransition(bool isHighlight)
        {
            transform.Find("Highlight").gameObject.SetActive(isHighlight);
            // Turning on the plain highlight always switches the controller highlight off.
            transform.Find("HighlightController").gameObject.SetActive(false);
        }

        #region Locking & Controls
        public void SetUnlock(bool isUnlock)
        {
            // The lock icon is visible exactly when the item is locked.
            if (isUnlock)
            {
                imageLock.gameObject.SetActive(false);
            }
            else
            {
                imageLock.gameObject.SetActive(true);
            }
        }
        #endregion

        #region Feedback
        [Header("ShakeConfig")]
        [SerializeField] private float shakeDuration = 0.1f;
        [SerializeField] private float shakeStrength = 1f;
        [SerializeField] private int shakeVibrato = 10;

        /// <summary>
        /// Shakes the 3D preview, not the card. Without a preview nothing happens.
        /// </summary>
        public void PlayErrorFeedback()
        {
            if (_armoryRoomManagementScreen.PreviewItem == null)
            {
                return;
            }

            _armoryRoomManagementScreen.PreviewItem.transform.DOShakePosition(shakeDuration, shakeStrength, shakeVibrato);
        }
        #endregion
    }
}
