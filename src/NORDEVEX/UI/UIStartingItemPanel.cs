/*
 * Runs a horizontal picker of starting items or weapons. UpdateData clears the content container
 * and creates one StartingItem per resolvable ID, plus a data-less extra entry when isItemPanel is
 * set. It wires each entry's click to SelectItem, its pointer enter to OnHighlight and its pointer
 * exit to hiding the tooltip, moves unlocked entries to the front, and highlights the entry
 * matching the given ID. Highlighting previews an entry by calling SelectItem without committing,
 * which raises the ID events. A committed selection sets lockSelected, which freezes highlighting
 * and selection until the next UpdateData, and then fades the panel out.
 * UIStartingItemPanelController reads CanMove, ListButton and CurrentStartingItem to drive the
 * same methods from controller input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NORDEVEX.Collector;
using DG.Tweening;
using I2.Loc;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using TMPro;
using VContainer;
using Tween = DG.Tweening.Tween;

namespace NORDEVEX.UI
{
    public class UIStartingItemPanel : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private TextMeshProUGUI title;
        [SerializeField]
        private TextMeshProUGUI itemName;
        [SerializeField]
        private Transform contentTransform;
        /// <summary>
        /// Padding added to the content width in UpdateSizePanel before that width is compared with
        /// maxWidth.
        /// </summary>
        [SerializeField]
        private float offsetWidth;
        /// <summary>
        /// Minimum panel width: the panel is reset to this on every Show and grows past it only
        /// when the padded content is at least this wide.
        /// </summary>
        [SerializeField]
        private float maxWidth;
        [SerializeField]
        private StartingItem startingItemPrefab;
        /// <summary>
        /// Kept at its Awake-time width while the panel sits at maxWidth, and widened in step with
        /// the panel when the content overflows.
        /// </summary>
        [SerializeField]
        private RectTransform rectDiv;

        [Header("Tooltip")]
        [SerializeField]
        private UIStartingItemInfor tooltip;

        /// <summary>
        /// After SortListButton this list matches the sibling order on screen, so the controller's
        /// left/right index steps follow what the player sees. SortListButton replaces the list
        /// instance.
        /// </summary>
        private List<StartingItem> _listButtons = new List<StartingItem>();

        [Header("Tween")]
        [SerializeField]
        private float tweenDuration = 0.2f;
        [SerializeField]
        private Ease tweenEase = Ease.OutQuad;
        private ISoundPlayer _soundPlayer;
        private IUnlockStatusProvider _unlockStatusProvider;

        /// <summary>
        /// True from UpdateData until Hide or the end of the fade-out. The controller ignores all
        /// input while it is false.
        /// </summary>
        private bool canMove = false;
        /// <summary>
        /// Last entry passed to OnHighlight. It can be a locked entry, and it is null after Hide or
        /// after an UpdateData that found no matching entry.
        /// </summary>
        private StartingItem _currentStartingItem;
        
        public event Action OnItemSelectSelected;

        /// <summary>
        /// Fade tween from HideAnimated. StopHideTween and the tween's own completion set it back
        /// to null.
        /// </summary>
        private Tween _tweenHide;
        /// <summary>
        /// Width of rectDiv captured in Awake. UpdateSizePanel restores it each time the panel is
        /// shown.
        /// </summary>
        private float widthDiv;
        /// <summary>
        /// How much narrower rectDiv is than maxWidth. UpdateSizePanel keeps that same gap when
        /// both grow.
        /// </summary>
        private float offsetWidthDiv;
        /// <summary>
        /// Set by a committed selection. It turns SelectItem and OnHighlight into no-ops until
        /// UpdateData clears it, so hover events during the fade-out cannot change the choice.
        /// </summary>
        private bool lockSelected;

        /// <summary>
        /// Raised only when a selection is committed, not on hover previews.
        /// </summary>
        public event Action OnStartingSelectionController;
        /// <summary>
        /// Raised for non-weapon items on both preview and commit. Entries without data or marked
        /// IsNone send 0.
        /// </summary>
        public event Action<ItemID> OnUpdateItemID;
        public event Action<ItemID> OnUpdateWeaponID;

        public bool CanMove => canMove;
        public StartingItem CurrentStartingItem => _currentStartingItem;
        public List<StartingItem> ListButton => _listButtons;

        /// <summary>
        /// Resolves services from the shared container. This must happen before UpdateData, which
        /// queries _unlockStatusProvider. Example: with maxWidth 600 and rectDiv 500 wide,
        /// offsetWidthDiv is 100.
        /// </summary>
        private void Awake()
        {
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _unlockStatusProvider = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
            widthDiv = rectDiv.sizeDelta.x;
            offsetWidthDiv = maxWidth - widthDiv;
        }

        public void UpdateData(string titleName, List<ItemID> listItems, InventoryItemManifest itemManifest, ItemID _itemID, bool isItemPanel = false)
        {
            // Kills an in-flight fade first, so its completion callback cannot deactivate the
            // panel and clear state after the rebuild.
            StopHideTween();
            lockSelected = false;
            contentTransform.ClearChildren();
            _listButtons.Clear();
            canMove = true;

            title.text = titleName;
            // Only an empty list hides the panel, and Hide sets canMove back to false. A list
            // whose IDs are all skipped below leaves the panel open with no entries.
            if (0 >= listItems.Count)
            {
                Hide();
                tooltip.Hide(false);
                return;
            }

            foreach (var VARIABLE in listItems)
            {
                // ID 0 is skipped, and so is any ID the manifest returns null for.
                if (VARIABLE != (ItemID)0)
                {
                    var item = itemManifest.GetItem(VARIABLE);
                    
                    if (item == null) 
                        continue;
                    var isUnlocked = _unlockStatusProvider.IsItemUnlocked(item, out var permanentlyUnlocked);
                    
                    // VARIABLE1 is declared inside the loop body, so each lambda captures its own
                    // entry rather than the last one created.
                    var VARIABLE1 = Instantiate(startingItemPrefab, contentTransform);
                    VARIABLE1.UpdateImageItem(item, isUnlocked, false);
                    VARIABLE1.RemoveAllListenerOnClickButton();
                    VARIABLE1.AddListenerOnClickButton(() =>
                    {
                        SelectItem(VARIABLE1);
                    });
                    VARIABLE1.OnEnter += () =>
                    {
                        OnHighlight(VARIABLE1);
                    };
                    VARIABLE1.OnExit += () =>
                    {
                       // Leaving an entry hides the tooltip but keeps _currentStartingItem, so
                       // controller navigation continues from that entry.
                       ShowTooltip(false,false);
                    };
                    _listButtons.Add(VARIABLE1);
                }
            }

            // Extra entry with no item data, created unlocked. Selecting it sends ID 0 through
            // OnUpdateItemID.
            if (isItemPanel)
            {
                var VARIABLE1 = Instantiate(startingItemPrefab, contentTransform);
                VARIABLE1.UpdateImageItem(null, true, true);
                VARIABLE1.RemoveAllListenerOnClickButton();
                VARIABLE1.AddListenerOnClickButton(() =>
                {
                    SelectItem(VARIABLE1);
                });
                VARIABLE1.OnEnter += () =>
                {
                    OnHighlight(VARIABLE1);
                };
                VARIABLE1.OnExit += () =>
                {
                    ShowTooltip(false,false);
                };
                _listButtons.Add(VARIABLE1);
            }
            
            // Sorting happens before the initial highlight, so the highlighted entry and the list
            // indices reflect the final visual order.
            SortListButton();
            
            if (_listButtons.Count > 0)
            {
                // Entries without data compare as ID 0, so passing 0 highlights the extra entry
                // when it exists. Locked entries never match. With no match, OnHighlight(null)
                // clears the hover flag on every entry and leaves no current entry. A match calls
                // SelectItem as a preview and raises the ID events.
                var matching =_listButtons.Find(x => (x.ItemData != null? x.ItemData.ItemID:0) == _itemID && x.IsUnLock);
                OnHighlight(matching);
            }
        }
        /// <summary>
        /// Hides immediately with no fade. It clears the current entry, so the controller's Select
        /// input does nothing until the next highlight.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
            canMove = false;
            _currentStartingItem = null;
            tooltip.Hide(false);
        }
        
        /// <summary>
        /// Alpha starts at 0 and UpdateSizePanel sets it to 1 only after resizing, so the panel
        /// never shows at a stale width.
        /// </summary>
        public void Show()
        {
            StopHideTween();
            canvasGroup.alpha = 0;
            gameObject.SetActive(true);
            StartCoroutine(UpdateSizePanel());
        }

        /// <summary>
        /// The tooltip hides at once while the panel fades. On completion, alpha is restored to 1
        /// for the next Show, and the callback runs before canMove and the current entry are
        /// cleared.
        /// </summary>
        public void HideAnimated(Action callback)
        {
            tooltip.Hide(true);
            _tweenHide = canvasGroup.DOFade(0, tweenDuration)
            .SetEase(tweenEase)
            .OnComplete(() =>
            {
                gameObject.SetActive(false);
                canvasGroup.alpha = 1;
                callback?.Invoke();
                canMove = false;
                _tweenHide = null;
                _currentStartingItem = null;
            });
            
        }

        /// <summary>
        /// If the panel is re-enabled while a fade reference still exists, the fade is killed and
        /// alpha restored. DOTween's Kill does not fire OnComplete by default.
        /// </summary>
        private void OnEnable()
        {
            if (_tweenHide != null)
            {
                _tweenHide.Kill();
                canvasGroup.alpha = 1;
            }
        }

        /// <summary>
        /// Kills the fade without completing it, so the completion callback and its state reset
        /// never run.
        /// </summary>
        private void StopHideTween()
        {
            if (_tweenHide != null)
            {
                _tweenHide.Kill();
                _tweenHide = null;
                canvasGroup.alpha = 1;
            }
        }

        /// <summary>
        /// Locked entries are ignored. A weapon reports through OnUpdateWeaponID, another item
        /// through OnUpdateItemID, and an entry without data or marked IsNone reports 0.
        /// OnItemSelectSelected fires for both previews and commits. With isSelected false (the
        /// preview from OnHighlight) the method stops there. Otherwise it locks the panel, raises
        /// OnStartingSelectionController, plays the selection sound and fades out.
        /// </summary>
        public void SelectItem(StartingItem startingItem, bool isSelected = true)
        {
            if (lockSelected)
            {
                return;
            }
            if (!startingItem.IsUnLock)
            {
                return;
            }

            if (startingItem.ItemData != null && !startingItem.IsNone)
            {
                if (startingItem.ItemData is InventoryWeaponData inventoryWeaponData)
                {
                    OnUpdateWeaponID?.Invoke(inventoryWeaponData.ItemID);
                }
                else
                {
                    var itemID = startingItem.ItemData.ItemID;
                    OnUpdateItemID?.Invoke(itemID);
                }
            }
            else
            {
                OnUpdateItemID?.Invoke(0);
            }
            OnItemSelectSelected?.Invoke();
            if (!isSelected)
                return;
            lockSelected = true;
            OnStartingSelectionController?.Invoke();
            _soundPlayer.PlayUISound(GameSoundID.Menu_Menu_StartingItemSelected);
            HideAnimated(null);
        }
        
        /// <summary>
        /// The current entry is set even for a locked entry, which then shows "???" and its unlock
        /// tooltip. The SelectItem preview returns early for it, so no ID events are raised.
        /// Passing null clears every hover flag and plays no sound.
        /// </summary>
        public void OnHighlight(StartingItem startingItem)
        {
            if (lockSelected)
            {
                return;
            }
            _currentStartingItem = startingItem;
            foreach (StartingItem VARIABLE in ListButton)
            {
                
                if (startingItem == VARIABLE)
                {
                    VARIABLE.IsHover = true;
                    SetNameItem(startingItem);
                    ShowTooltip(true,false);
                    // Preview only: the ID events update whatever listens, without locking or
                    // hiding the panel.
                    SelectItem(startingItem,false);
                    _soundPlayer.PlayUISound(GameSoundID.Menu_Menu_StartingItemHighlighted);
                }
                else
                {
                    VARIABLE.IsHover = false;

                }
            }
        }

        /// <summary>
        /// No data gives an empty name, a locked entry gives "???", and otherwise the name is
        /// looked up through I2 terms.
        /// </summary>
        public void SetNameItem(StartingItem startingItem)
        {
            if (startingItem.ItemData == null)
            {
                itemName.text = "";
                return;
            }
            
            if (!startingItem.IsUnLock)
            {
                itemName.text = "???";
                return;
            }
            var _itemName = I2TermsUtility.GetTermItemName(startingItem.ItemData);
            var localizedName = TranslationUtil.GetTermTranslationSafe(_itemName); 
            itemName.text = localizedName;

        }
        /// <summary>
        /// Does nothing without a current entry. Entries without data and the two listed item IDs
        /// always hide the tooltip, whatever isShow is.
        /// </summary>
        public void ShowTooltip(bool isShow, bool animated)
        {
            if(_currentStartingItem == null)
                return;
            if (_currentStartingItem.ItemData == null || _currentStartingItem.ItemData.ItemID == (ItemID)60001 || _currentStartingItem.ItemData.ItemID == (ItemID)60000)
            {
                tooltip.Hide(animated);
                return;
            }

            if (isShow)
            {
                tooltip.ShowTooltip<StartingItem>(BuildTooltip, _currentStartingItem);
            }
            else
            {
                tooltip.Hide(animated);
            }
        }
        
        /// <summary>
        /// Passed as the content callback to tooltip.ShowTooltip, and builds the tooltip from
        /// _currentStartingItem. The tier comes from the player's ItemTier upgrade value and is
        /// clamped to InstancedItem.MaxTier(). For example, an upgrade value above the max tier
        /// shows max-tier stats. Unique non-weapon items always use the max tier.
        /// </summary>
        private void BuildTooltip(TooltipBuilder builder)
        {
            // Determine rarity (weapon vs normal item).
            var rarity = (ItemRarity)(0 + DataManager.Instance.GetCurrentUpgradeValue(PassiveID.ItemTier));
            if (rarity > InstancedItem.MaxTier())
                rarity = InstancedItem.MaxTier();

            if (_currentStartingItem.ItemData is not InventoryWeaponData 
                && _currentStartingItem.ItemData.isUnique)
                rarity = InstancedItem.MaxTier();
            
            var _instancedItem = new InstancedItem(_currentStartingItem.ItemData, rarity);

            // --- Name and tags ------------------------------------------
            builder.AddItem(_instancedItem, _currentStartingItem.IsUnLock);
            // Reset on every build, because the locked-weapon branch switches the shared layout
            // group to centered and it would otherwise stay centered.
            tooltip.VerticalLayoutContent.childAlignment = TextAnchor.UpperLeft;
            
            //------Item is Not Unlock -----
            if (!_currentStartingItem.IsUnLock)
            {
                // A locked weapon gets only a centered note and no stats.
                if (_currentStartingItem.ItemData is InventoryWeaponData)
                {
                    string unlockNote =  TranslationUtil.GetTermTranslationSafe("UI_Unlock_In_Armory_Room","Unlock in Armory Room");
                    builder.AddLine(unlockNote, UILineStyle.StartingWeaponLock);
                    tooltip.VerticalLayoutContent.childAlignment = TextAnchor.MiddleCenter;
                    return;
                }
                
                // A locked non-weapon item shows the unlock-condition heading and text only when
                // CollectorManager has an entry for the item and its prerequisites are met.
                // Otherwise it shows just "???".
                bool isUnlockCondition = CollectorManager.Instance.ManagedunlockDict.TryGetValue(_currentStartingItem.ItemData, out var itemContent);
                bool hadMetConditions = isUnlockCondition && CollectorManager.Instance.CheckPrerequisiteUnlockCondition(itemContent);
                string unlock = TranslationUtil.GetTermTranslationSafe("UI_Character_Info_Unlock_Condition");
                builder.AddLine(hadMetConditions ? unlock : "???", UILineStyle.Title);
                builder.AddSpacer();
                
                if (hadMetConditions)
                {
                    UIInforQuest.Resolve(itemContent.condition, out var conditionHeader, out var conditionText);
                    builder.AddLine(conditionText, UILineStyle.Default);
                }

                return;
            }

            var itemData = _currentStartingItem.ItemData;
            
            // Local function for passive modifiers and upgradeability
            void AppendPassivePowerups()
            {
                // Local function used by both weapons and other items. It adds a spacer, then
                // static powerup lines, dynamic powerup lines, the upgrade line and native
                // resolver descriptions, in that order.
                builder.AddSpacer();

                foreach (var powerup in _instancedItem.ItemData.powerups)
                {
                    var p = powerup;

                    string label = TranslationUtil.GetTermTranslationSafe(
                        I2TermsUtility.GetPowerup(p.powerupStatID.ToString()),
                        p.powerupStatID.ToString());

                    var displayMode = Powerup.GetDisplayMode(p.powerupStatID);
                    builder.AddFormattedStatLine(label, p, displayMode, UILineStyle.Default);
                }
                if (_instancedItem.ItemData.dynamicPowerups != null && _instancedItem.ItemData.dynamicPowerups.Count > 0)
                {
                    foreach (var dynamicPowerup in _instancedItem.ItemData.dynamicPowerups)
                    {
                        string firstDescription = TranslationUtil.GetTermTranslationItemDynamicPowerUp(dynamicPowerup, builder.StyleManifest);
                        builder.AddLine(firstDescription, UILineStyle.Default);
                    }
                }
                if (_instancedItem.ItemData.isUpgradeable)
                {
                    // Falls back to a single space when the upgrade term is missing, so no raw key
                    // is shown.
                    string upgrade = TranslationUtil.GetTermTranslationSafe("Item_Upgrade_" + _instancedItem.ItemData.ItemID, " ");
                    builder.AddLine(upgrade, UILineStyle.Default);
                }
                
                // Native Description
                if (itemData.nativeResolvers != null && itemData.nativeResolvers.Count > 0)
                {
                    foreach (var chain in itemData.nativeResolvers)
                    {
                        string resolvedDescription = chain.GetDescription(0);
                        builder.AddLine(resolvedDescription, UILineStyle.Default);
                    }
                }
            }

            // --- Stat fields --------------------------------------
            {
                // The localized name falls back to the item's own itemName when the term is
                // missing.
                string itemName = TranslationUtil.GetTermTranslationSafe(
                    I2TermsUtility.GetTermItemName(itemData),
                    itemData.itemName);
                string damageName = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.Damage));
                string speedName = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.AttackSpeed));
                string critChanceName = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.CritChance));
                string critModName = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.CritModifier));
                string rangeName = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.Range));
                string lifestealName = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.LifeSteal));
                string dpsName = TranslationUtil.GetTermTranslationSafe("Item_Stat_DPS");
                string scalingName = TranslationUtil.GetTermTranslationSafe("Item_Stat_Scaling");
                string blockDamageName = TranslationUtil.GetTermTranslationSafe("Item_Stat_Block_Damage");
                string cooldownBlockName = TranslationUtil.GetTermTranslationSafe("Item_Stat_Cooldown_Block");
                string secondaryName = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.SecondaryStats));

                // Name + tags
                builder.AddLine(itemName, UILineStyle.Title);
                var lstTag = itemData.ListKeyTag();
                builder.AddLine(lstTag.TagString(), UILineStyle.Subtitle);

                // Weapon vs consumable branch
                if (itemData is InventoryWeaponData weaponData)
                {
                    builder.AddSpacer();
                    // The block value and main speed are read at the instance tier for both shield
                    // and non-shield weapons. mainSpeed also feeds the shared speed or cooldown
                    // line.
                    var blockValue = InventoryItemData.GetTieredBlock(weaponData.blockValues, _instancedItem.Rarity);
                    float mainSpeed = InventoryItemData.GetTieredValue(weaponData.attackSpeed,
                        _instancedItem.Rarity);
                    // The attack speed that comes from powerups is passed to the damage and DPS
                    // lines.
                    _instancedItem.GetIntrinsicStat(ItemStatID.AttackSpeed , out var speedFromPowerUp);

                    if (!weaponData.isShieldItem)
                    {

                        var dmg = InventoryItemData.GetTieredDamage(weaponData.damage, _instancedItem.Rarity);
                        builder.AddStatLine(
                            damageName,
                            dmg.baseDamage,
                            0,
                            "",
                            0,
                            false,
                            WeaponStatType.BaseDamage,
                            0,
                            speedFromPowerUp);
                        builder.AddScalingDescriptionLine(scalingName, dmg);
                        
                        // DPS
                        float damagePerAdd = 0;
                        // damagePerAdd is fixed at 0, so DPS is baseDamage / mainSpeed: 12 damage
                        // at 0.8 gives 15. The line is skipped at speed 0 to avoid dividing by
                        // zero.
                        if (mainSpeed != 0)
                        {
                            builder.AddStatLine(
                                dpsName,
                                (dmg.baseDamage + damagePerAdd) / mainSpeed,
                                damagePerAdd / mainSpeed,
                                "",
                                0,
                                false,
                                WeaponStatType.Dps,
                                0,
                                speedFromPowerUp);
                        }

                        // Crit Chance
                        var critChance = InventoryItemData.GetTieredValue(weaponData.critChance, _instancedItem.Rarity);
                        float extraCritChance = 0;
                        // Crit chance is stored as a fraction and shown as a truncated percent:
                        // 0.155 becomes (int)15.5, which is 15.
                        builder.AddStatLine(
                            critChanceName,
                            (int)((critChance + extraCritChance) * 100),
                            extraCritChance * 100,
                            "%",
                            0,
                            false,
                            WeaponStatType.Default, 0,0);

                        // Crit Mod
                        var critMod = InventoryItemData.GetTieredValue(weaponData.critModifier, _instancedItem.Rarity);
                        float extraCritMod = 0;
                        builder.AddStatLine(
                            critModName,
                            (int)((critMod + extraCritMod) * 100),
                            extraCritMod * 100,
                            "%",
                            0,
                            false,
                            WeaponStatType.Default, 0,0);

                        // Range
                        var range = InventoryItemData.GetTieredValue(weaponData.range, _instancedItem.Rarity);
                        float extraRange = 0;
                        // Range is shown at one tenth of its stored value: 350 is displayed as 35.
                        builder.AddStatLine(
                            rangeName,
                            (range + extraRange) * 0.1f,
                            extraRange * 0.1f,
                            "",
                            0,
                            false,
                            WeaponStatType.Default, 0,0);

                        // Lifesteal
                        TooltipBuilder.AppendDetailedStatLine(
                           lifestealName,
                           StatDisplayMode.Percentage,
                           builder,
                           weaponData.lifeSteal,
                           _instancedItem,
                           null,
                           ItemStatID.LifeSteal);

                        
                        // extra secondstat if available
                        TooltipBuilder.AppendDetailedStatLine(
                            secondaryName,
                            StatDisplayMode.Percentage,
                            builder,
                            weaponData.secondaryStats,
                            _instancedItem,
                            null,
                            ItemStatID.SecondaryStats);
                        
                        //effect Speed buffs to weapon
                        var localList = new List<ItemPowerUp>();
                        // The buff-timing lines receive an empty powerup list here.
                        TooltipBuilder.AppendStatLine(builder, _instancedItem, localList, ItemStatID.Buffduration);
                        TooltipBuilder.AppendStatLine(builder, _instancedItem, localList, ItemStatID.Buffinterval);
                        TooltipBuilder.AppendStatLine(builder, _instancedItem, localList, ItemStatID.BuffDurationPerInterval);
                        
                    }
                    else //blockItem
                    {
                        // Shields show block damage truncated to an int with the damage label as
                        // suffix, instead of the damage, DPS, crit, range and buff lines.
                        builder.AddStatLine(
                            blockDamageName,
                            (int)blockValue.value,
                            0,
                            " " +damageName,
                            0,
                            false);
                        builder.AddScalingDescriptionLine(scalingName, blockValue);
                    }

                    // Speed / Attack Speed
                    builder.AddStatLine(
                        weaponData.isShieldItem ? cooldownBlockName : speedName,
                        mainSpeed,
                        0,
                        "s",
                        0,
                        false,
                        WeaponStatType.AttackSpeed,
                        0,
                        0);
                    

                    // Powerup lines come after the speed or block-cooldown line. That line uses
                    // mainSpeed in seconds for both kinds of weapon.
                    AppendPassivePowerups();
                }
                else
                {
                    AppendPassivePowerups();
                }
                
                // The description from the item's own I2 key comes first, then one line per
                // behaviour routine. If neither produced a line, GetTermDescription is still added
                // as a fallback.
                if (_instancedItem.ItemData.hasDescription)
                {
                    var hasDescription = false;
                    if(TranslationUtil.HasI2Key(I2TermsUtility.GetItemDescription(_instancedItem.ItemData.ItemID)))
                    {
                        string resolvedDescription = TranslationUtil.GetTermDescription(_instancedItem.ItemData, _instancedItem);
                        builder.AddLine(resolvedDescription, UILineStyle.Description);
                        hasDescription = true;
                    }
                    
                    if (_instancedItem.ItemData.behaviourRoutines != null && _instancedItem.ItemData.behaviourRoutines.Count > 0)
                    {
                        foreach (var beh in _instancedItem.ItemData.behaviourRoutines)
                        {
                            string behaviourDescription = TranslationUtil.GetTermDescription(beh);
                            builder.AddLine(behaviourDescription, UILineStyle.Description);
                            hasDescription = true;
                        }
                    }

                    if (!hasDescription)
                    {
                        string resolvedDescription = TranslationUtil.GetTermDescription(_instancedItem.ItemData, _instancedItem);
                        builder.AddLine(resolvedDescription, UILineStyle.Description);
                    }
                }
                

                // --- Consumable-specific routine lines ------------------
                if (itemData.isConsumable)
                {
                    // For each routine of a consumable, the singular term falls back to the
                    // routine's own description. The plural term is passed as null when its key is
                    // missing.
                    foreach (var param in itemData.routines)
                    {
                        if (param.routine == null)
                            continue;

                        string singularKey = "ROUTINE_" + param.routine.i2Key;
                        string pluralKey = singularKey + "_PLURAL";

                        string origin = param.routine.Description(param);
                        string localizedSingular = TranslationUtil.GetTermTranslationSafe(singularKey, origin);

                        string localizedPlural = TranslationUtil.HasI2Key(pluralKey)
                            ? TranslationUtil.GetTermTranslationSafe(pluralKey, origin)
                            : null;

                        string text = param.routine.Description(param, localizedSingular, localizedPlural);
                        builder.AddLine(text);
                    }
                }
            }
        }


        /// <summary>
        /// Waits until the end of the frame so the layout has computed the content width. It then
        /// resets the panel to maxWidth and rectDiv to widthDiv, and grows both only when the
        /// padded content reaches maxWidth. Example: maxWidth 600, widthDiv 500, offsetWidth 40 and
        /// content 620 give sizeContent 660, so the panel becomes 660 and rectDiv 660 − 100 = 560.
        /// Alpha becomes 1 even when there is no RectTransform.
        /// </summary>
        private IEnumerator UpdateSizePanel()
        {
            yield return new WaitForEndOfFrame();
            var rectTransform = GetComponent<RectTransform>();
            if (rectTransform)
            {
                rectTransform.sizeDelta = new Vector2(maxWidth, rectTransform.sizeDelta.y);
                rectDiv.sizeDelta = new Vector2(widthDiv, rectDiv.sizeDelta.y);
                
                var ct = contentTransform as RectTransform;
                var sizeContent = ct.sizeDelta.x + offsetWidth;
                var sizeDiv = sizeContent - offsetWidthDiv;
                if (sizeContent >= maxWidth)
                {
                    rectTransform.sizeDelta = new Vector2(sizeContent, rectTransform.sizeDelta.y);
                    rectDiv.sizeDelta = new Vector2(sizeDiv, rectDiv.sizeDelta.y); ;
                }
            }
            
            canvasGroup.alpha = 1;
        }


        /// <summary>
        /// OrderByDescending on a bool puts unlocked, non-IsNone entries first. LINQ ordering is
        /// stable, so creation order is kept within each group. Sibling indices are rewritten so
        /// the layout matches the list.
        /// </summary>
        private void SortListButton()
        {
            if (_listButtons != null && _listButtons.Count > 0)
            {
                _listButtons = _listButtons.OrderByDescending(btn => btn.IsUnLock && !btn.IsNone).ToList();
                for (var index = 0; index < _listButtons.Count; index++)
                {
                    _listButtons[index].gameObject.transform.SetSiblingIndex(index);
                }
            }
        }
    }
}
