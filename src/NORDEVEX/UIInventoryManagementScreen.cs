/*
 * Runs the between-levels inventory and shop screen. Initialization resolves services from the
 * shared container, wires button, gold, level-up and combine events, and hides the object until
 * Show. Show either enters a level-up flow when inventory points are pending or goes straight to
 * the Active state, and OnShow rolls a fresh shop. An MMStateMachine gates what input, dragging,
 * combining and context menus may do: Inactive, Active, BeginLevelUp or Combine. Purchases price
 * items, insert them at a random free grid position and charge gold or HP. The next-level button
 * dissolves any temporary weapon, plays the scene transition, resets the UI and asks the game
 * state to advance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using Random = UnityEngine.Random;

namespace NORDEVEX
{
    /// <summary>
    /// Besides the screen itself, it serves as tooltip resolver, inventory manager and inventory
    /// action manager, so grid items and drag/drop code call back into it for prices, placement,
    /// combining and context-menu permission.
    /// </summary>
    public class UIInventoryManagementScreen : NORDEVEX.UI.UIScreenBase, NORDEVEX.UI.IInventoryTooltipManager, IInventoryManager,
        IInitialization, IInventoryActionManager
    {
        /// <summary>
        /// Supplies the shop roll results and tracks purchase counts; those counts feed consumable
        /// price inflation in GetBuyPrice.
        /// </summary>
        [SerializeField] private ItemRollService itemRollService;
        [SerializeField] private NORDEVEX.UI.InventoryGrid characterInventoryGrid;
        [SerializeField] private UIShopPresenter shopPresenter;
        [SerializeField] private InventoryItemManifest inventoryItemManifest;
        [SerializeField] private Button btnNextLevel;
        [SerializeField] private NORDEVEX.UI.UberButton btnRoll;
        [SerializeField] private Button btnExpandInventory;
        [SerializeField] private NORDEVEX.UI.UIItemInfo uiItemInfo;
        [SerializeField] private NORDEVEX.UI.UIInventoryExpansionButton expansionButtonPrefab;
        [SerializeField] private TextMeshProUGUI txtGold;
        [SerializeField] private TextMeshProUGUI txtRollButton;
        [SerializeField] private TextMeshProUGUI txtDiff;
        [SerializeField] private NORDEVEX.UI.UICharacterClassPreviewInfo characterClassPreviewInfo;
        [SerializeField] private Transform promptContainer;
        [SerializeField] private InventoryLevelUpController uiLevelupController;
        [SerializeField] private NORDEVEX.UI.InventoryCombiner inventoryCombiner;
        [SerializeField] private UIStatPanel uiStatPanel;
        [SerializeField] private InventoryMovement inventoryMovement;
        [SerializeField] private NORDEVEX.UI.UITransitionController transitionController;
        /// <summary>
        /// Resolved from the shared container in Initialization, as are the other service fields,
        /// so none of them are usable before it runs.
        /// </summary>
        private IShopItem3DProvider _shopItem3DProvider;
        private NORDEVEX.UI.IInventoryTemporary _inventoryTemporary;
        
        [Header("Feedbacks")]
        [SerializeField] private MMFeedbacks feedbackLevelUpActivate;
        [SerializeField] private MMFeedbacks feedbackLevelUpDeactivate;

        [Header("Resolution Data")] 
        [SerializeField] private ResolutionData _resolutionData;
        
        [Header("Atoms")]
        [SerializeField] private UnityAtoms.BaseAtoms.VoidEvent EventLanguageChange;
        
        /// <summary>
        /// Rerolls left that cost nothing this visit; reloaded from the character's freeRoll stat
        /// each time the screen is shown.
        /// </summary>
        public int FreeRoll => _freeRoll;

        public GameObject CharacterInventoryGrid => characterInventoryGrid.gameObject;
        /// <summary>
        /// Reports Inactive until Initialization has created the state machine, so callers may
        /// query it at any time.
        /// </summary>
        public InventoryState InventoryState => _fsm?.CurrentState ?? InventoryState.Inactive;

        private IGameStateProvider _gameStateProvider;
        private ICharacterStatProvider _characterStatProvider;
        private ICharacterActor _characterActor;
        private IInventoryDragDropHandler _dragDropHandler;
        private IWeaponStatProvider _weaponStatProvider;
        private NORDEVEX.UI.ILevelUpProvider _levelUpProvider;
        private IViewModeManager _viewModeManager;
        private ICursorSetterManager _cursorSetterManager;
        private ICursorManager _cursorManager;
        private ILevelSpawner _levelSpawner;
        private ISoundPlayer _soundPlayer;
        private IUnlockStatusProvider _unlockStatusProvider;

        /// <summary>
        /// Set by LockTooltip; while true ResolveTooltip hands out no tooltip. Cleared by Reset.
        /// </summary>
        private bool _isTooltipLocked;
        private bool _isShowingContextMenu;
        private bool _isShowingTooltip;
        /// <summary>
        /// Becomes true after the first Show builds the stat panel; later shows and character loads
        /// only refresh or rebuild its rows.
        /// </summary>
        private bool _isStatPanelInitialized;
        private bool _initialized = false;
        /// <summary>
        /// Captured parent of the character grid, so the 2D grid can be moved under the prompt
        /// container during level-up and back afterwards.
        /// </summary>
        private Transform _characterInventoryGridParent;

        private GameConfig _gameConfig;
        public bool IsShowingContextMenu
        {
            get => _isShowingContextMenu;
            set => _isShowingContextMenu = value;
        }

        public bool IsShowingTooltip
        {
            get => _isShowingTooltip;
            set => _isShowingTooltip = value;
        }

        public bool IsLockTooltip => _isTooltipLocked;
        /// <summary>
        /// Mirrors the interactability that UpdateRollCost sets from gold and free rolls.
        /// </summary>
        public bool IsRollActive => btnRoll.IsInteractable;

        /// <summary>
        /// Region remembered when a context menu opens, restored by HandleContextMenuDisable.
        /// </summary>
        private Region _lastRegion;
        /// <summary>
        /// Weapons bought since the last next-level click; a zero count at that click emits the
        /// PurchaseNoWeapons collector event.
        /// </summary>
        private int _weaponsBoughtOnFloor = 0;
        private Action onChangeStatHealth;

        /// <summary>
        /// Sell price is base price × manifest sellPriceRatio, raised by the AttachSellIncrease
        /// upgrade as a percentage, rounded. Example: price 100, ratio 0.5, upgrade 20 gives 100 ×
        /// 0.5 × 1.2 = 60. When the character pays in HP, the result is converted to an HP amount
        /// before the final rounding.
        /// </summary>
        public int GetSellPrice(InstancedItem item)
        {
            var attachSellIcreaseValue = DataManager.Instance.GetCurrentUpgradeValue(PassiveID.AttachSellIncrease);
            var sellPriceWithAttach = Mathf.RoundToInt((item.Price * inventoryItemManifest.sellPriceRatio) * (1f + (attachSellIcreaseValue * 0.01f)));
            float newPrice = (float)sellPriceWithAttach;
            if (_characterStatProvider.CanPayHpToBuyItem)
            {
                newPrice = _characterStatProvider.GetNumberHpConvertFromPrice(sellPriceWithAttach);
            }
            
            return Mathf.RoundToInt(newPrice);
        }

        /// <summary>
        /// Buy price applies the itemPrice stat as a percent (10 means +10%). For consumables with
        /// a nonzero inflation rate, each earlier purchase adds the rate to the multiplier, and the
        /// consumableItemsPrice percent is applied on top. Example: base 20, itemPrice 10, two
        /// purchases, rate 0.25, consumable −20: 20 × (1.1 + 0.5) × 0.8 = 25.6, which rounds to 26.
        /// A non-consumable at base 20 costs 22. A null CharacterStat counts as 0% modifiers.
        /// </summary>
        public int GetBuyPrice(InstancedItem item)
        {
            var basePrice = item.Price;
            var itemPriceModifier = _characterStatProvider.CharacterStat?.itemPrice ?? 0;
            float consumablePriceModifier = _characterStatProvider.CharacterStat?.consumableItemsPrice ?? 0f;

            var additionalPricingModifier = (1f + (itemPriceModifier * 0.01f)); 
            
            bool isConvertHpToPrice = _characterStatProvider.CanPayHpToBuyItem && _characterStatProvider.GoldToHpRatio.x != 0 && _characterStatProvider.GoldToHpRatio.y != 0;

            if (item.ItemData.isConsumable && item.ItemData.inflationRate != 0)
            {
                float consumablePriceConsumableModifier = 1f + consumablePriceModifier * 0.01f;
                int purchaseCount = itemRollService.GetPurchaseCount(item.ItemData);

                additionalPricingModifier += purchaseCount * item.ItemData.inflationRate;
                int consumableFinalPrice = Mathf.RoundToInt(basePrice * additionalPricingModifier * consumablePriceConsumableModifier);
                
                return Mathf.RoundToInt(_characterStatProvider.CanPayHpToBuyItem ? _characterStatProvider.GetNumberHpConvertFromPrice(consumableFinalPrice) : consumableFinalPrice);
            }
            else
            {
                int priceNonConsumable = Mathf.RoundToInt(basePrice * additionalPricingModifier);
                return Mathf.RoundToInt(_characterStatProvider.CanPayHpToBuyItem ? _characterStatProvider.GetNumberHpConvertFromPrice(priceNonConsumable) : priceNonConsumable);
            }
        }

        /// <summary>
        /// Returns whatever the grid enumerates; callers such as CheckWeaponCount filter it for
        /// weapons.
        /// </summary>
        public IEnumerable<InstancedItem> AllInstancedItems()
        {
            return characterInventoryGrid.AllInstancedItems();
        }

        /// <summary>
        /// Counts grid cells whose IsLocked is false, which is how many cells the player can
        /// currently use.
        /// </summary>
        public int AllCellUnLockInventory()
        {
            int total = 0;
            var grid = characterInventoryGrid.Grid;
            foreach (var p in grid.AllCells())
            {
                if (!grid[p].IsLocked)
                {
                    total += 1;
                }
            }

            return total;
        }

        /// <summary>
        /// Loaded from Resources on first access and cached in _statManifest; CreateStatPanel reads
        /// its groups.
        /// </summary>
        public StatManifest StatManifest
        {
            get
            {
                if (_statManifest == null)
                {
                    _statManifest = Resources.Load<StatManifest>("Manifests/StatManifest");
                }

                return _statManifest;
            }
        }

        /// <summary>
        /// Created in Initialization; every state change raises OnInventoryState.
        /// </summary>
        private MMStateMachine<InventoryState> _fsm;
        public event Action OnInventoryState;

        /// <summary>
        /// Paid rerolls during the current visit; reset on show and passed to the rarity table so
        /// the roll cost can rise per reroll.
        /// </summary>
        int _reRollCounter = 0;
        int _freeRoll = 0;

        StatManifest _statManifest = null;

        /// <summary>
        /// The _initialized guard makes repeat calls no-ops, so Start and any earlier external
        /// caller can both invoke it. The state machine is built first so InventoryState and the
        /// handlers below have a machine to drive. Services are resolved before any subscription
        /// that uses them. The object ends deactivated and stays hidden until Show re-enables it.
        /// </summary>
        public void Initialization()
        {
            if (_initialized)
            {
                return;
            }
            
            _initialized = true;

            Debug.Log($"UIInventoryManagementScreen init.");
            GetComponent<CanvasGroup>().alpha = 1f;
            _fsm = new MMStateMachine<InventoryState>(gameObject, false);
            // Forwards every state change to OnInventoryState listeners.
            _fsm.OnStateChange += () => { OnInventoryState?.Invoke(); };
            _fsm.ChangeState(InventoryState.Inactive);

            _levelUpProvider = uiLevelupController;
            uiLevelupController.Initialization();

            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            // Resolves the concrete InventoryDragDropManager type rather than the interface it is
            // stored as.
            _dragDropHandler = CoreLifetimeScope.SharedContainer.Resolve<InventoryDragDropManager>();
            _weaponStatProvider = CoreLifetimeScope.SharedContainer.Resolve<IWeaponStatProvider>();
            _viewModeManager = CoreLifetimeScope.SharedContainer.Resolve<IViewModeManager>();
            _cursorSetterManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorSetterManager>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _shopItem3DProvider = CoreLifetimeScope.SharedContainer.Resolve<IShopItem3DProvider>();
            _inventoryTemporary = CoreLifetimeScope.SharedContainer.Resolve<NORDEVEX.UI.IInventoryTemporary>();
            _levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _gameConfig = _gameStateProvider.GameConfig;
            _unlockStatusProvider = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
            _characterInventoryGridParent = characterInventoryGrid.transform.parent;

            btnNextLevel.onClick.AddListener(HandleButtonNextLevelClick);

            btnRoll.Button.onClick.AddListener(RollShopItems);
            // Subscribes, then syncs once, so the gold label and reroll button are correct before
            // the first gold change.
            _characterStatProvider.eventCharacterGoldUpdated += UpdateGold;
            UpdateGold(_characterStatProvider.Gold);

            _levelUpProvider.OnBeginLevelUp += HandleBeginLevelUp;
            _levelUpProvider.OnFinishLevelUp += HandleFinishLevelUp;

            inventoryCombiner.Initialization();
            inventoryCombiner.OnBeginCombine += HandleBeginCombine;
            inventoryCombiner.OnFinishCombine += HandleFinishCombine;

            feedbackLevelUpActivate.Initialization();
            feedbackLevelUpDeactivate.Initialization();

            _levelUpProvider.Hide();
            promptContainer.gameObject.SetActive(false);
            gameObject.SetActive(false);

            inventoryMovement.eventSetupHighlight += HighlightStateTransition;
            inventoryMovement.eventHideTooltip += HideTooltip;
            inventoryMovement.eventOnController += characterClassPreviewInfo.HideInforPerk;
            uiItemInfo.OnContextMenuDisable += HandleContextMenuDisable;
            uiItemInfo.OnContextMenuEnabled += HandleContextMenuEnabled;
            var descriptionStatManager = uiStatPanel.GetComponent<NORDEVEX.UI.UIDescriptionStatManager>();
            if (descriptionStatManager)
            {
                descriptionStatManager.OnShowCharacterClassInforPerk += characterClassPreviewInfo.ShowInforPerk;
                descriptionStatManager.OnHideCharacterClassInforPerk += characterClassPreviewInfo.HideInforPerk;
            }
            
            // Runs on every show. It resets the paid-reroll counter and rolls the shop at cost 0
            // through RollShopItemsWithCost directly, so no free roll is consumed. Only then does
            // it load the free rolls from the stat, and it refreshes the roll button after that so
            // its text and interactability match the new count.
            OnShow += () =>
            {
                _characterActor.RebuildStat();
                _reRollCounter = 0;
                RollShopItemsWithCost(0);
                _freeRoll = 0;
                _freeRoll = _characterStatProvider.CharacterStat.freeRoll;
                UpdateRollCost(_characterStatProvider.Gold);
                UpdateDiffText();
            };

            // Clears the level, switches to inventory view mode and starts listening for language
            // changes while the screen is visible.
            OnShow += () =>
            {
                _levelSpawner.ClearLevel();
                _viewModeManager.SwitchToViewMode(ViewMode.Inventory);
                characterClassPreviewInfo.UpdateInfo();
                EventLanguageChange.Register(OnLanguageChange);
            };

            // Undoes the show setup: default cursor, normal view mode, Inactive state, transition
            // cleanup, and unregistering the language listener paired with OnShow.
            OnHide += () =>
            {
                _cursorSetterManager.SetCursorDefault();
                _viewModeManager.SwitchToViewMode(ViewMode.Normal);
                _fsm.ChangeState(InventoryState.Inactive);
                transitionController.CleanUp();
                
                EventLanguageChange.Unregister(OnLanguageChange);
            };

            // Rebuilds the stat panel for a newly loaded character only if the first Show has
            // already built it; otherwise that first Show builds it. The shop's item count is
            // reset in both cases.
            _characterStatProvider.eventCharacterLoaded += () =>
            {
                if (_isStatPanelInitialized)
                {
                    CreateStatPanel(false, _characterStatProvider.CharacterStat, _characterStatProvider.CharacterData);
                }

                shopPresenter.ResetNumberItem();
            };

            // With a CanvasScalerAdapter the 3D shop items and the grid scale follow its
            // resolution mode. Without one, items use the Normal resolution data and the grid
            // keeps its scale.
            var canvasScalerAdapter = GetComponentInParent<CanvasScalerAdapter>();
            if (canvasScalerAdapter)
            {
                _shopItem3DProvider.SetupPosition(_resolutionData.GetResolutionData(canvasScalerAdapter.ResolutionMode));
                characterInventoryGrid.ScaleInventoryGrid(_resolutionData.GetResolutionData(canvasScalerAdapter.ResolutionMode).inventoryRatioScale);
            }
            else
            {
                _shopItem3DProvider.SetupPosition(_resolutionData.GetResolutionData(ResolutionMode.Normal));
            }
            
            _shopItem3DProvider.ArrangePosition();
        }

        /// <summary>
        /// Blocks repeated next-level requests from button clicks and controller Select. It is
        /// cleared only after the transition callback has advanced the level.
        /// </summary>
        private bool _nextLevelClicked;

        /// <summary>
        /// An active combine is cancelled first so no half-finished merge survives the level
        /// change. The collector event fires only if no weapon was bought on this floor, and the
        /// counter is zeroed for the next floor.
        /// </summary>
        private void HandleButtonNextLevelClick()
        {
            if (_nextLevelClicked)
            {
                return;
            }
            
            _nextLevelClicked = true;

            if (_fsm.CurrentState == InventoryState.Combine)
            {
                inventoryCombiner.CancelCombine();
            }

            if (_weaponsBoughtOnFloor == 0)
            {
                _unlockStatusProvider.ProcessEvent(new Collector.CollectorEvent
                {
                    eventType = Collector.CollectorEventType.PurchaseNoWeapons,
                    value = 1,
                });
            }
            _weaponsBoughtOnFloor = 0;
            
            StartCoroutine(DissolveWeaponTemporary(TransitionScene));
        }

        /// <summary>
        /// If a temporary weapon exists, the routine starts its dissolve and waits the configured
        /// time. Otherwise it invokes the callback without yielding, so the transition starts
        /// within the StartCoroutine call itself.
        /// </summary>
        private System.Collections.IEnumerator DissolveWeaponTemporary(Action callbackAction)
        {
            if (_inventoryTemporary.HaveTemporaryWeapon)
            {
                _inventoryTemporary.SetWeaponDissolve();
                yield return new WaitForSeconds(_inventoryTemporary.TimeWaitBeforeTransitionScene);
            }
            callbackAction?.Invoke();
            
        }

        /// <summary>
        /// The reset, level advance and flag clear live inside the TransitionIn callback. Clearing
        /// temporary positions and the sound happen right after TransitionIn is called.
        /// </summary>
        private void TransitionScene()
        {
            transitionController.TransitionIn(() =>
            {
                Debug.Log("Trans done, proceed");
                Reset();
                _gameStateProvider.ProceedToNextLevel();
                _nextLevelClicked = false;
            });
            _inventoryTemporary.ClearAllPosition();
            _soundPlayer.PlayUISound(GameSoundID.UI_RerollAndNextDungeon);
        }

        /// <summary>
        /// Returns the screen to a neutral state: tooltip unlocked, context menu off, item info
        /// force-hidden, any drag stopped, stat description closed.
        /// </summary>
        private void Reset()
        {
            _isTooltipLocked = false;
            characterInventoryGrid.InventoryHighlighter.ActiveContextMenu(false);

            uiItemInfo.Hide(true);

            if (_dragDropHandler.IsDragging)
            {
                _dragDropHandler.StopDrag(true);
            }

            uiStatPanel.GetComponent<NORDEVEX.UI.UIDescriptionStatManager>().OutStatPanel();
            // HandleContextMenuDisable restores the region remembered when the menu opened. The
            // next line then overrides it, so Reset always ends on the character grid.
            HandleContextMenuDisable();
            
            inventoryMovement.CurrentRegion = Region.CHARACTERGRID;
        }

        private void HideTooltip()
        {
            uiItemInfo.Hide(false);
        }

        private void Start()
        {
            Initialization();
        }

        /// <summary>
        /// Free rolls make the cost 0. Otherwise the rarity table prices the roll from the current
        /// level (clamped to at least 0) and the number of paid rerolls so far.
        /// </summary>
        public int RollCost()
        {
            if (_freeRoll > 0)
            {
                return 0;
            }
            
            int level = Mathf.Max(0, _levelSpawner.CurrentLevel);
            return inventoryItemManifest.itemRarityTable.GetRollCostForLevel(level, _reRollCounter);
        }

        /// <summary>
        /// Rebuilds the rich-text reroll label from the translated term and the cost. With free
        /// rolls left the button stays usable whatever the gold; otherwise it needs gold at least
        /// equal to the cost.
        /// </summary>
        private void UpdateRollCost(int goldAmount)
        {
            var cost = RollCost();

            var commonWhiteColor = "white";
            var commonGolColor = "#eec903";
            var rollText = TranslationUtil.GetTermTranslationSafe("UI_Inventory_Button_Reroll");
            
            btnRoll.Text.text = $"<color=\"{commonWhiteColor}\">{rollText} -<color={commonGolColor}>{cost}g";
            if (_freeRoll != 0)
            {
                btnRoll.IsInteractable = true;
            }
            else
            {
                btnRoll.IsInteractable = goldAmount >= cost;
            }
        }

        /// <summary>
        /// Re-runs the label build so the translated "reroll" text follows a language switch while
        /// the screen is shown.
        /// </summary>
        private void OnLanguageChange()
        {
            UpdateRollCost(_characterStatProvider.Gold);
        }

        /// <summary>
        /// Gold-change handler. The label uses the amount from the event; the roll button re-reads
        /// Gold from the provider.
        /// </summary>
        private void UpdateGold(int amount)
        {
            txtGold.text = amount.ToString();
            UpdateRollCost(_characterStatProvider.Gold);
        }

        /// <summary>
        /// The control state is chosen from the last active Rewired controller before base.Show, so
        /// joystick users start in controller mode.
        /// </summary>
        public override void Show()
        {
            var controllerType = NORDEVEX.UI.UIGetInputRewired.Instance.LastActiveControllerType();
            _cursorManager.GameControlState = controllerType == Rewired.ControllerType.Joystick ? ControlState.Controller : ControlState.Keyboard;

            base.Show();

            // The first show builds the panel and subscribes its update handlers. Later shows only
            // push the current stat values.
            if (!_isStatPanelInitialized)
            {
                CreateStatPanel(true, _weaponStatProvider.CharacterStat, _characterStatProvider.CharacterData);
                _isStatPanelInitialized = true;
            }
            else
            {
                uiStatPanel.UpdateStatValue(_weaponStatProvider.CharacterStat);
            }

            uiItemInfo.Hide(false);

            gameObject.SetActive(true);

            // Pending inventory points send the screen into the level-up flow instead of Active.
            // Active is entered later by HandleFinishLevelUp.
            var handleLevelUpCount = _characterStatProvider.InventoryPointCount;
            if (handleLevelUpCount > 0)
            {
                _fsm.ChangeState(InventoryState.BeginLevelUp);
                StartCoroutine(LevelUpRoutine(handleLevelUpCount));
                return;
            }

            _fsm.ChangeState(InventoryState.Active);
        }

        /// <summary>
        /// Waits one frame so the character finishes initializing. Points are cleared before the
        /// level-up begins, so the next Show does not start it again for the same points.
        /// </summary>
        private System.Collections.IEnumerator LevelUpRoutine(int invPoints)
        {
            yield return null; // wait till end frame for character init

            _characterActor.ClearInventoryPoints();
            _levelUpProvider.BeginLevelUp(invPoints, characterInventoryGrid);
        }

        /// <summary>
        /// Rerolling with too little gold only plays a failure sound. A roll that costs 0 is
        /// counted as a free roll even when the table produced the 0: Math.Max keeps _freeRoll from
        /// dropping below zero, and the paid counter does not advance. Paid rolls increment
        /// _reRollCounter, raising the next cost.
        /// </summary>
        public void RollShopItems()
        {
            var rollCost = RollCost();
            
            if (_characterStatProvider.Gold < rollCost)
            {
                _soundPlayer.PlayUISound(GameSoundID.BuyItem_None);
                return;
            }

            RollShopItemsWithCost(rollCost);
            if (rollCost == 0)
            {
                _freeRoll = Math.Max(_freeRoll - 1, 0);
            }
            else
            {
                _reRollCounter += 1;
            }

            UpdateRollCost(_characterStatProvider.Gold);
            _soundPlayer.PlayUISound(GameSoundID.UI_ReRoll);
        }

        /// <summary>
        /// Items flagged with a fixed tier skip the rarity table and always get that tier.
        /// </summary>
        public ItemRarity RollItemTier(InventoryItemData itemData, int shopLevel,
            ItemRarityTable.LuckChance luckChance, URandom rand)
        {
            if (itemData.tierSetting.fixedTierItem)
            {
                return itemData.tierSetting.fixedTier;
            }

            return inventoryItemManifest.itemRarityTable.RollTier(shopLevel, luckChance, rand, false);
        }
        
        /// <summary>
        /// Deducts the cost, converts rounded luck into rarity chances and uses the clamped level
        /// as shop level. The count of owned weapons picks an item-count range.
        /// </summary>
        public void RollShopItemsWithCost(int rollCost)
        {
            _characterActor.RemoveGold(rollCost, false);

            int luckStat = Mathf.RoundToInt(_characterStatProvider.CharacterStat.luck);
            var luckChance = inventoryItemManifest.itemRarityTable.GetLuckChance(luckStat);

            int shopLevel = Mathf.Max(0, _levelSpawner.CurrentLevel);

            var rand = URandom.CreateSeeded();
            
            int numberItemPickup = characterInventoryGrid.AllInstancedItems().Count(x => x.ItemData is InventoryWeaponData);
            var itemCountRange = inventoryItemManifest.itemRarityTable.GetItemCountRange(numberItemPickup);

            // The shop is split around five offers. A number in [itemMin, itemMax] goes to
            // accessories (Random.Range excludes the int max, hence +1) and the rest to the main
            // roll. Example: range 2–3 drawing 3 gives the main roll 2 and accessories 3.
            int numberItemRoll = 5;
            
            List<InstancedItem> listItemLock = shopPresenter.GetListItemLock();
            var numberItemLock = listItemLock.Count;
            
            var estimateNumberItemRoll = Random.Range(itemCountRange.itemMin, itemCountRange.itemMax + 1);
            var itemCountMoreThanRange = numberItemRoll - estimateNumberItemRoll;

            var currentInventoryItem = characterInventoryGrid.AllPlacedItems().Select(x => x.InstancedItem).ToList();
            
            var listItemRollResult = itemRollService.Roll(currentInventoryItem, itemCountMoreThanRange, shopLevel, luckChance,listItemLock);
            
            var listAccessoryItem = itemRollService.RollAccessories(currentInventoryItem, estimateNumberItemRoll, shopLevel, luckChance, listItemLock);
            
            listItemRollResult.AddRange(listAccessoryItem);
            // Picks all results minus the number of locked shop items, in random order. Example: 5
            // results with 1 locked item shows 4 newly picked ones.
            var finalCount = listItemRollResult.Count - listItemLock.Count;
            var shuffleListItem = RGUtility.RandomPick(URandom.CreateSeeded(), listItemRollResult, finalCount);
            shopPresenter.PresentItems(shuffleListItem);
        }

        /// <summary>
        /// Subscribed to gold updates. It refreshes the stat panel only while the screen is active
        /// and the character has a stat-increase perk resolved by AccumulatedGoldConverter, since
        /// such a stat changes with gold.
        /// </summary>
        private void UpdateGoldBasedStat(int gold)
        {
            bool HasGoldPerk(NORDEVEX.CharacterData data)
            {
                return data.perks.Any((x) => x.perkType == CharacterPerk.PerkType.StatIncrease && x.resolver is AccumulatedGoldConverter);
            }

            if (!gameObject.activeSelf)
            {
                return;
            }

            if (HasGoldPerk(_characterStatProvider.CharacterData))
            {
                uiStatPanel.UpdateStatValue(_characterStatProvider.CharacterStat);
            }
        }

        /// <summary>
        /// Pass initialSetup true only once: it initializes the panel and adds event subscriptions
        /// that would be duplicated by later calls. Every call clears the rows and rebuilds them
        /// group by group from StatManifest, adding a 20-unit space after each group.
        /// </summary>
        private void CreateStatPanel(bool initialSetup, CharacterStat characterStat, CharacterData characterData)
        {
            if (initialSetup)
            {
                uiStatPanel.Initialization();

                _characterStatProvider.eventCharacterStatUpdated += (stat) => uiStatPanel.UpdateStatValue(stat);
                _characterStatProvider.eventCharacterGoldUpdated += UpdateGoldBasedStat;

                OnShow += uiStatPanel.UpdateCurrentHealth;
            }

            uiStatPanel.ClearContents();

            var dict = CharacterStat.GetListStat(characterData.stat);
            foreach (var stat in StatManifest.list)
            {
                foreach (var stats in stat.listStat)
                {
                    // Health rows take the live value from CharacterManager, floored. Other rows
                    // start from the character data's base stats keyed by name, and the final
                    // UpdateStatValue applies the given stat on top.
                    if (stats.key == "currentHealth")
                    {
                        uiStatPanel.CreateStatValue(stats,
                            Mathf.Floor(CharacterManager.Instance.Health).ToString());
                        uiStatPanel.UpdateCurrentHealth();
                    }
                    else if (stats.key == "maxHealth")
                    {
                        uiStatPanel.CreateStatValue(stats,
                            Mathf.Floor(CharacterManager.Instance.MaxHealth).ToString());
                        uiStatPanel.UpdateMaxHealth();
                    }
                    else
                    {
                        uiStatPanel.CreateStatValue(stats, dict[stats.key]);
                    }
                }

                uiStatPanel.CreateSpace(20);
            }

            uiStatPanel.UpdateStatValue(characterStat);
        }

        /// <summary>
        /// Closes an open context menu first, then starts a level-up granting count expansion
        /// slots.
        /// </summary>
        private void TestExpansion(int count = 5)
        {
            if (_isShowingContextMenu)
            {
                uiItemInfo.DisableContextMenu();
                uiItemInfo.Hide(false);
            }

            _levelUpProvider.BeginLevelUp(count, characterInventoryGrid);
        }

        /// <summary>
        /// For a 2D grid, the grid's parent moves under the prompt container as its first sibling.
        /// It is therefore drawn beneath the prompt's other children while staying visible during
        /// the level-up prompt. Grid input, highlight and cursor are locked until
        /// HandleFinishLevelUp.
        /// </summary>
        private void HandleBeginLevelUp()
        {
            _fsm.ChangeState(InventoryState.BeginLevelUp);

            if (characterInventoryGrid is NORDEVEX.UI.InventoryGrid2D)
            {
                promptContainer.gameObject.SetActive(true);
                _characterInventoryGridParent.transform.SetParent(promptContainer);
                _characterInventoryGridParent.transform.SetAsFirstSibling();
                characterInventoryGrid.SetPromptStatus(true);
            }

            characterInventoryGrid.SetInteractability(false);
            characterInventoryGrid.InventoryHighlighter.LockHighlight(null);
            _cursorSetterManager.SetCursorDefault();
            _cursorSetterManager.LockCursor();

            feedbackLevelUpActivate.PlayFeedbacks();
        }

        /// <summary>
        /// Mirrors HandleBeginLevelUp: the grid parent goes back under this screen as first
        /// sibling, input and cursor unlock, the state returns to Active, and stats are rebuilt for
        /// the new slots.
        /// </summary>
        private void HandleFinishLevelUp()
        {
            if (characterInventoryGrid is NORDEVEX.UI.InventoryGrid2D)
            {
                _characterInventoryGridParent.transform.SetParent(transform);
                _characterInventoryGridParent.transform.SetAsFirstSibling();
                characterInventoryGrid.SetPromptStatus(false);
                promptContainer.gameObject.SetActive(false);
            }

            characterInventoryGrid.SetInteractability(true);
            characterInventoryGrid.InventoryHighlighter.UnlockHighlight();
            _cursorSetterManager.UnlockCursor();

            feedbackLevelUpDeactivate.PlayFeedbacks();
            _fsm.ChangeState(InventoryState.Active);

            _characterActor.RebuildStat();
        }

        /// <summary>
        /// Re-enables the grid, restores the region saved by HandleContextMenuEnabled and hides the
        /// prompt container.
        /// </summary>
        private void HandleContextMenuDisable()
        {
            characterInventoryGrid.SetInteractability(true);
            inventoryMovement.CurrentRegion = _lastRegion;
            promptContainer.gameObject.SetActive(false);
        }

        /// <summary>
        /// The region is saved before switching to CONTEXTMENU, so closing the menu returns
        /// navigation to where it was.
        /// </summary>
        private void HandleContextMenuEnabled()
        {
            characterInventoryGrid.SetInteractability(false);
            _lastRegion = inventoryMovement.CurrentRegion;
            inventoryMovement.CurrentRegion = Region.CONTEXTMENU;
            promptContainer.gameObject.SetActive(true);
        }

        /// <summary>
        /// Combine mode locks the cursor and uses a custom highlight color to mark valid merge
        /// targets.
        /// </summary>
        private void HandleBeginCombine()
        {
            _fsm.ChangeState(InventoryState.Combine);
            _cursorSetterManager.SetCursorDefault();
            _cursorSetterManager.LockCursor();
            characterInventoryGrid.InventoryHighlighter.UseCustomHighlightColor = true;
        }

        /// <summary>
        /// The highlight refresh drops the combine colors. EmitGridUpdated runs after the return to
        /// Active so listeners see the merged grid.
        /// </summary>
        private void HandleFinishCombine()
        {
            _cursorSetterManager.UnlockCursor();
            characterInventoryGrid.InventoryHighlighter.UseCustomHighlightColor = false;
            characterInventoryGrid.InventoryHighlighter.RefreshHighlight();
            _fsm.ChangeState(InventoryState.Active);
            characterInventoryGrid.EmitGridUpdated();
        }

        /// <summary>
        /// Combining starts only from Active and only when combining is enabled globally or the
        /// item itself is upgradeable.
        /// </summary>
        public void BeginCombineAction(NORDEVEX.UI.GridPlacedItem placedItem)
        {
            if (_gameConfig.enableItemCombining || placedItem.ItemData.isUpgradeable)
            {
                if (_fsm.CurrentState == InventoryState.Active)
                {
                    inventoryCombiner.BeginCombine(placedItem);
                }
            }
        }

        /// <summary>
        /// While a combine is running, clicking any placed item other than the one being combined
        /// merges them. Clicking the same item does nothing.
        /// </summary>
        public void HandlePlacedItemClick(NORDEVEX.UI.GridPlacedItem placedItem)
        {
            if (_fsm.CurrentState == InventoryState.Combine)
            {
                if (inventoryCombiner.IsCombining())
                {
                    if (inventoryCombiner.CombiningItem != placedItem)
                    {
                        inventoryCombiner.Combine(placedItem);
                    }
                }
            }
        }

        /// <summary>
        /// A null result means no tooltip should be shown while the tooltip is locked.
        /// </summary>
        public NORDEVEX.UI.ITooltip ResolveTooltip(InventoryItemData itemData)
        {
            if (_isTooltipLocked)
            {
                return null;
            }

            return uiItemInfo;
        }

        /// <summary>
        /// Only the lock flag is stored; placedItem is not used.
        /// </summary>
        public void LockTooltip(NORDEVEX.UI.GridPlacedItem placedItem, bool isLock)
        {
            _isTooltipLocked = isLock;
        }

        public bool CanActivateContextMenu(NORDEVEX.UI.GridPlacedItem placedItem)
        {
            // Context menus are allowed only in Active and never during a drag.
            return !_dragDropHandler.IsDragging && _fsm.CurrentState == InventoryState.Active;
        }

        public bool CanStartDrag => _fsm.CurrentState == InventoryState.Active && !_isShowingContextMenu;

        /// <summary>
        /// Input that buttons and the grid do not handle themselves. In Combine, Back or
        /// right-click cancels the merge, and controller users get the cell highlight back.
        /// </summary>
        private void Update()
        {
            if (_fsm.CurrentState == InventoryState.Combine)
            {
                if (NORDEVEX.UI.UIGetInputRewired.Instance.GetButtonDown("Back") || Input.GetMouseButtonDown(1))
                {
                    inventoryCombiner.CancelCombine();
                    if (_cursorManager.GameControlState != ControlState.Keyboard)
                    {
                        characterInventoryGrid.InventoryHighlighter.OnHighlightCell();
                    }
                }

                // Confirming next stage while combining cancels the merge first, then follows the
                // same path as in Active.
                if (inventoryMovement.CurrentRegion == Region.BUTTON_NEXT_STAGE && NORDEVEX.UI.UIGetInputRewired.Instance.GetButtonDown("Select"))
                {
                    inventoryCombiner.CancelCombine();
                    HighlightBtnNextLevel(false);
                    inventoryMovement.CurrentRegion = Region.CHARACTERGRID;
                    HandleButtonNextLevelClick();
                }
            }

            if (_fsm.CurrentState == InventoryState.Active)
            {
                if (inventoryMovement.CurrentRegion == Region.BUTTON_REROLL && NORDEVEX.UI.UIGetInputRewired.Instance.GetButtonDown("Select"))
                {
                    RollShopItems();
                }

                if (inventoryMovement.CurrentRegion == Region.BUTTON_NEXT_STAGE && NORDEVEX.UI.UIGetInputRewired.Instance.GetButtonDown("Select"))
                {
                    HighlightBtnNextLevel(false);
                    inventoryMovement.CurrentRegion = Region.CHARACTERGRID;
                    HandleButtonNextLevelClick();
                }

                // Outside release builds the R key rerolls as a debug shortcut, except during a
                // drag.
                if (!_gameConfig.isReleaseBuild)
                {
                    if (Input.GetKeyDown(KeyCode.R) && !_dragDropHandler.IsDragging)
                    {
                        RollShopItems();
                        uiItemInfo.Hide(false);
                    }
                }
            }

            // Back closes an open prompt or context menu through Reset, but only when the item
            // info agrees its tooltip can be hidden.
            if (NORDEVEX.UI.UIGetInputRewired.Instance.GetButtonDown("Back") && promptContainer.gameObject.activeSelf)
            {
                if (uiItemInfo.CheckTooltipHide())
                {
                    Reset();
                }
            }
        }


        /// <summary>
        /// Visits every grid cell in random order and tries the four rotations in the fixed order
        /// Up, Right, Bot, Left. It returns the first placement the grid accepts, or null when the
        /// item fits nowhere.
        /// </summary>
        public InsertPosition FindInsertPosition(InventoryItemData itemData)
        {
            List<Dir> dirs = new List<Dir>
            {
                Dir.Up, Dir.Right, Dir.Bot, Dir.Left
            };

            var rand = new URandom();
            var grid = characterInventoryGrid;

            foreach (var p in RGUtility.RandomIterate(0, 0, grid.Grid.Width, grid.Grid.Height, rand))
            {
                foreach (var dir in dirs)
                {
                    if (grid.IsItemPlaceable(itemData, p, dir))
                    {
                        return new InsertPosition { dir = dir, position = p };
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Combines the powerups the grid grants this item from its placement with the item's own
        /// powerups, then merges them through RGUtility. Returns an empty list when there is no
        /// grid.
        /// </summary>
        public List<Powerup> GetAllPowerUpOfItem(InstancedItem instancedItem)
        {
            if(characterInventoryGrid != null)
            {
                characterInventoryGrid.GetItemPowerUps(instancedItem, out var single, out var dynamicResolver,
                    out var dynamicPowerups);
                dynamicPowerups.AddRange(instancedItem.ItemData.powerups);
                return RGUtility.MergePowerUps(dynamicPowerups);
            }
            else
            {
                return new List<Powerup>();
            }
        }

        /// <summary>
        /// After placing, weapon-count collector events are re-sent because the weapon mix may have
        /// changed.
        /// </summary>
        public void PlaceItem(InstancedItem item, Vector2Int placeObjectOrigin, Dir dir, bool emit)
        {
            characterInventoryGrid.PlaceItem(item, placeObjectOrigin, dir, emit, true);

            ProcessEquipWeapon(true);
        }

        /// <summary>
        /// Logs and returns on an unknown ID or a full grid; nothing is thrown.
        /// </summary>
        private void ForceInsertItem(ItemID itemID, ItemRarity rarity)
        {
            var itemData = inventoryItemManifest.GetItem(itemID);

            if (itemData == null)
            {
                Debug.Log($"No item with ID {itemID}");
                return;
            }

            if (!InsertItem(new InstancedItem(itemData, rarity)))
            {
                Debug.Log($"No space to insert!");
                return;
            }
        }

        /// <summary>
        /// On success the item records the floor it was acquired on (clamped to at least 0) before
        /// placement. It is placed with emit set, and the weapon events are re-sent.
        /// </summary>
        private bool InsertItem(InstancedItem item)
        {
            var insertPosition = FindInsertPosition(item.ItemData);
            if (insertPosition != null)
            {
                var level = Mathf.Max(0, _levelSpawner.CurrentLevel);
                item.AcquiredAtFloor = level;

                characterInventoryGrid.PlaceItem(item, insertPosition.position, insertPosition.dir, true, true);
                ProcessEquipWeapon(true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Affordability is checked in HP or gold depending on the character. Gold is removed and
        /// the purchase registered only after insertion succeeds, so a full grid leaves gold and
        /// consumable inflation untouched. RegisterPurchase raises the purchase count that
        /// GetBuyPrice uses.
        /// </summary>
        public bool PurchaseItem(InstancedItem item)
        {
            var price = GetBuyPrice(item);
            if (_characterStatProvider.CanPayHpToBuyItem)
            {
                if (!_characterStatProvider.CheckConditionPayHpToBuyItem(price))
                {
                    return false;
                }
            }
            else
            {
                if (price > _characterStatProvider.Gold)
                {
                    return false;
                }
            }

            if (InsertItem(item))
            {
                _unlockStatusProvider.ProcessEvent(new Collector.CollectorEvent
                {
                    eventType = Collector.CollectorEventType.BuyItem,
                    value = 1,
                });
                
                if (item.ItemData is InventoryWeaponData)
                {
                    _weaponsBoughtOnFloor++;
                }
                
                _characterActor.RemoveGold(price, true);
                itemRollService.RegisterPurchase(item);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Does nothing unless validOnMainInventory is true. Otherwise it reports the largest stack
        /// of one weapon type and the number of distinct weapon types.
        /// </summary>
        public void ProcessEquipWeapon(bool validOnMainInventory)
        {
            if (!validOnMainInventory) return;
            
            CheckWeaponCount(out int sameWeapons, out int differentWeapons);
            _unlockStatusProvider.ProcessEvent(new Collector.CollectorEvent
            {
                eventType = Collector.CollectorEventType.SameWeapons,
                value = sameWeapons,
            });
            _unlockStatusProvider.ProcessEvent(new Collector.CollectorEvent
            {
                eventType = Collector.CollectorEventType.DifferentWeapons,
                value = differentWeapons,
            });
        }

        /// <summary>
        /// Both counts default to 1 when no weapons are held. different is the number of distinct
        /// weapon IDs; same is the largest count for one ID. Example: weapons A, A, B give
        /// different 2, same 2.
        /// </summary>
        private void CheckWeaponCount(out int sameWeapons, out int differentWeapons)
        {
            sameWeapons = 1;
            differentWeapons = 1;

            var listWeapon = AllInstancedItems().ToList().FindAll(x => x.ItemData is InventoryWeaponData);
            if (listWeapon.Count <= 0 || listWeapon == null) return;
            long different = listWeapon
                .GroupBy(x => x.ItemData.ItemID)
                .LongCount(g => g.Count() >= 1);
            int same = listWeapon.GroupBy(x => x.ItemData.ItemID)
                .OrderBy(g => g.Count())
                .Select(g => g.Count())
                .DefaultIfEmpty()
                .Max(); // handle IsNullOrEmptySequence

            sameWeapons = same;
            differentWeapons = (int)different;
        }

        /// <summary>
        /// Runs the same affordability test as PurchaseItem without placing anything. When
        /// canRemoveGold is true it also charges, counts the purchase and fires the buy events. It
        /// returns true whenever the item is affordable.
        /// </summary>
        public bool CheckCanPurchaseItem(InstancedItem item, bool canRemoveGold = true)
        {
            var price = GetBuyPrice(item);
            if (_characterStatProvider.CanPayHpToBuyItem)
            {
                if (!_characterStatProvider.CheckConditionPayHpToBuyItem(price))
                {
                    return false;
                }
            }
            else
            {
                if (price > _characterStatProvider.Gold)
                {
                    return false;
                }
            }

            if (canRemoveGold)
            {
                _unlockStatusProvider.ProcessEvent(new Collector.CollectorEvent
                {
                    eventType = Collector.CollectorEventType.BuyItem,
                    value = 1,
                });
                
                if (item.ItemData is InventoryWeaponData)
                {
                    _weaponsBoughtOnFloor++;
                }
                
                _characterActor.RemoveGold(price, true);
                itemRollService.RegisterPurchase(item);
            }

            return true;
        }

        public void SetStatFlicker(string id)
        {
            if (uiStatPanel == null) return;
            uiStatPanel.SetStatFlicker(id);
        }

        /// <summary>
        /// Vector2Int.zero comes back both for cell (0,0) and for points off the grid, so the two
        /// cases look the same to callers.
        /// </summary>
        public Vector2Int ScreenPositionToInventoryPosition(Vector2 screenPos)
        {
            if (characterInventoryGrid.ConvertScreenPointToGridPosition(screenPos, out var pos))
            {
                if (characterInventoryGrid.Grid.Contains(pos))
                {
                    return pos;
                }
            }

            return Vector2Int.zero;
        }

        /// <summary>
        /// Driven by inventoryMovement; toggles highlight on both screen buttons and the level-up
        /// controller's reroll button together.
        /// </summary>
        void HighlightStateTransition(bool isHighlight)
        {
            btnRoll.GetComponent<CustomHighlight>().UpdateHighlight(isHighlight);
            btnNextLevel.GetComponent<CustomHighlight>().UpdateHighlight(isHighlight);
            uiLevelupController.HighlightButtonRerollStateTransition(isHighlight);
        }

        /// <summary>
        /// Uses the controller-specific highlight path of CustomHighlight, unlike
        /// HighlightStateTransition.
        /// </summary>
        public void HighlightBtnRoll(bool isHighlight)
        {
            btnRoll.GetComponent<CustomHighlight>().UpdateHighlightController(isHighlight);
        }

        public void HighlightBtnNextLevel(bool isHighlight)
        {
            btnNextLevel.GetComponent<CustomHighlight>().UpdateHighlightController(isHighlight);
        }

        /// <summary>
        /// Expansion uses the same level-up flow as inventory points, so the state and cursor
        /// handling in HandleBeginLevelUp apply.
        /// </summary>
        public void ExpandInventory(int slots)
        {
            _levelUpProvider.BeginLevelUp(slots, characterInventoryGrid);
        }

        /// <summary>
        /// Logs each manifest item's description at Common rarity, to check every item resolves a
        /// translation.
        /// </summary>
        private void CheckI2Translation()
        {
            foreach (var item in inventoryItemManifest.items)
            {
                InstancedItem instancedItem = new InstancedItem(item, ItemRarity.Common);
                Debug.Log($"Getting translation for item {item}");
                string description = TranslationUtil.GetTermDescription(item, instancedItem);
                Debug.Log($"Getting translation for item {item} -> {description}");
            }
        }

        /// <summary>
        /// Shows the translated difficulty label followed by the modifier's name in its color, or
        /// "???" when no difficulty modifier is set.
        /// </summary>
        private void UpdateDiffText()
        {
            DifficultyModifierData data = _gameStateProvider.CurrentDifficultyModifier;
            if (data)
            {
                string diff = TranslationUtil.GetTermTranslationSafe("UI_Starting_Selection_Difficulty");
                string diffColor = $"<color=#{RGUtility.ColorToHex(data.color)}>{data.NameUI}</color>";
                txtDiff.text = $"{diff} {diffColor}";
            }
            else
            {
                txtDiff.text = $"???";
            }
        }
    }

}
