/*
 * Runs the armory room screen. It gathers the locked and unlocked items and packs each list into
 * pages by placing items at random free spots on a scratch grid. The grid is then redrawn one page
 * at a time as the tab and page buttons are pressed. Page layouts stay cached in two lists until
 * Hide clears them or an unlock invalidates them. Buying the selected item checks its conditions
 * and materials, records the unlock and removes the item from the cached pages. It then starts two
 * DOTween sequences at once: the chest shakes, jumps and opens its lid while a clone of the
 * preview item flies into it along a cubic Bezier curve.
 */
using System;
using System.Collections.Generic;
using MoreMountains.Tools;
using TMPro;
using NORDEVEX.UI;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VContainer;
using TrailsFX;

namespace NORDEVEX
{
    /// <summary>
    /// Implements both the screen and the tooltip-manager interfaces. The tooltip flags, the
    /// current selection and the preview and chest references are plain fields whose accessors have
    /// no logic behind them.
    /// </summary>
    public class UIArmoryRoomManagementScreen : UIScreenBase, IArmoryRoomManagementScreen, IArmoryRoomTooltipManager
    {
        /// <summary>
        /// Every item list is matched against this manifest by ItemID. An ID that is missing here
        /// is skipped without notice in both the locked and the unlocked lists.
        /// </summary>
        [SerializeField] private InventoryItemManifest inventoryItemManifest;
        [SerializeField] private ArmoryShopGrid armoryShopGrid;
        [SerializeField] private UIArmoryItemInfo uiArmoryItemInfo;
        /// <summary>
        /// Its Button click is wired to CheckUnlockItem in Initialize, and UnlockItem deactivates
        /// this object after a purchase.
        /// </summary>
        [SerializeField] private ArmoryItemRoundButton armoryItemRoundButton;
        [SerializeField] private UIChangeTypeItemList _changeTypeItemList;
        /// <summary>
        /// Rewritten by SetCurrentNumberItemUnlocked on each Show and after each unlock.
        /// </summary>
        [SerializeField] private TextMeshProUGUI currentNumberItemUnlocked;
        [SerializeField] private Button showItemLockedButton;
        [SerializeField] private Button showItemUnlockedButton;
        [SerializeField] private Button buttonBack;
        public ArmoryPreviewItemData ArmoryPreviewItemData => armoryPreviewItem;
        public List<ArmoryPlaceItem> CurrentArmoryPlaceItems => _currentArmoryPlaceItems;
        
        /// <summary>
        /// Initialize is guarded by _initialize, so any later outside call to it does nothing.
        /// </summary>
        private void Awake()
        {
            Initialize();
        }
        
        [Header("Setup Lock Material")]
        [SerializeField] private Material lockMaterial;

        /// <summary>
        /// Copy of lockMaterial made once in Initialize and handed to every ArmoryShopItemData the
        /// list builders create. All listed items therefore share one instance, and changes to it
        /// leave the material asset itself unchanged.
        /// </summary>
        private Material _lockMaterialInstance;
        
        [Header("Set Up Preview Item")]
        [SerializeField] private float ratioScalePreviewWeaponItem;
        [SerializeField] private float ratioScalePreviewItem;
        [SerializeField] private ArmoryPreviewItemData armoryPreviewItem;
        
        [Header("Preview Item Shake Config")]
        [SerializeField] private float shakeDuration = 0.2f;
        [SerializeField] private float shakeStrength = 15f;
        [SerializeField] private int shakeVibrato = 25;
        
        /// <summary>
        /// Created empty in Initialize, then killed and rebuilt on each PlayErrorFeedBack so that
        /// only one shake runs at a time.
        /// </summary>
        private Sequence _previewItemShakeSequence;
        private Transform _itemShopPosition;
        
        [Header("Setup Armory Shop Grid Position")]
        [SerializeField] private Vector3 position_16_9;
        [SerializeField] private Vector3 position_16_10;
        
        [Header("UI Page")]
        [SerializeField] private UIPage _page;

        /// <summary>
        /// Pages of locked items in display order. They are built lazily by
        /// CalculateItemLockedEachPage, trimmed by UnlockItem and emptied by Hide.
        /// </summary>
        [SerializeField] private List<DataEachPage> _allPageItemLockedData = new List<DataEachPage>();
        
        /// <summary>
        /// Pages of unlocked items. UnlockItem empties this list so that the next visit to the tab
        /// rebuilds it with the newly bought item included.
        /// </summary>
        [SerializeField] private List<DataEachPage> _allPageItemUnlockedData = new List<DataEachPage>();

        /// <summary>
        /// A value of -1 means no page is drawn yet. The Present methods skip redrawing when asked
        /// for the page already shown, so callers reset this to -1 to force a redraw.
        /// </summary>
        private int _currentNumberPage = -1;
        
        private GameObject _previewItem;
        
        private GameObject _chest;
        
        private GameObject _chestVFX;
        
        private Material _chestMaterialInstance;
        
        private ICursorManager _cursorManager;
        
        private ISoundPlayer _soundPlayer;
        
        private IGameStateProvider _gameStateProvider;
        
        private IUnlockStatusProvider _unlockStatusProvider;
        
        /// <summary>
        /// Reassigned to whatever armoryShopGrid.CurrentArmoryGridItem returns after each page is
        /// drawn. CheckChangeLockMaterialAllItem walks this list when materials or unlocks change.
        /// </summary>
        private List<ArmoryPlaceItem> _currentArmoryPlaceItems = new List<ArmoryPlaceItem>();
        
        /// <summary>
        /// Set by Initialize so that its body runs only once.
        /// </summary>
        private bool _initialize;
        
        private bool _isTooltipLocked;

        private bool _isShowingTooltip;

        /// <summary>
        /// True only between ShowScreen and HideScreen; exposed as CanMove.
        /// </summary>
        private bool _canMove;

        private ArmoryPlaceItem _currentArmoryItemData;

        private TypeItemList _currentTypeItemList;

        /// <summary>
        /// The item flight and the chest motion run as two separate sequences started together.
        /// Each one clears its own field when it ends, and ChestAnimation kills any leftover before
        /// building new ones.
        /// </summary>
        private Sequence _moveItemToChestSequence;

        private Sequence _chestAnimationSequence;

        /// <summary>
        /// Found once in Initialize with FindObjectOfType and may be null, so UnlockItem checks it
        /// before calling ShowMetaCurrency(false).
        /// </summary>
        private UIHUD _hud;
        
        [Header("Move Item To Chest When Unlock")]
        [SerializeField] private float durationShakeChest;
        [SerializeField] private float strengthShakeChest;
        [SerializeField] private int vibratoShakeChest;
        [SerializeField] private float randomnessShakeChest;
        [SerializeField] private bool fadeOutShakeChest;
        [SerializeField] private ShakeRandomnessMode modeShakeChest;
        /// <summary>
        /// Lengths of the lid opening and closing tweens. durationOpenChest / 3 also sets how long
        /// the item's rotation and scale change takes.
        /// </summary>
        [SerializeField] private float durationOpenChest;
        [SerializeField] private float durationCloseChest;
        
        /// <summary>
        /// DOJump keeps the chest at its own position, so these values only set the hop height, the
        /// hop count and the time.
        /// </summary>
        [SerializeField] private float chestJumpPower = 0.35f;
        [SerializeField] private int numberJump = 1;
        [SerializeField] private float durationJump = 0.35f;
        [SerializeField] private Ease easeOpenChest = Ease.OutBack;
        [SerializeField] private Ease easeCloseChest = Ease.InOutBounce;
        /// <summary>
        /// If any axis of the first MeshRenderer's bounds size reaches this value, the flying item
        /// is shrunk on its way into the chest.
        /// </summary>
        [SerializeField] private Vector3 thresholdCanScale;
        /// <summary>
        /// Fraction removed from the item's scale by the end of the flight: 0.4 leaves it at 60
        /// percent of its start scale.
        /// </summary>
        [SerializeField] private float ratioReduceScaleWhenMoveToChest;
        [SerializeField] private float durationMoveItemToChest;
        /// <summary>
        /// World-space Y of both inner Bezier control points, not an offset from the start
        /// position.
        /// </summary>
        [SerializeField] private float bezierYHeight;
        /// <summary>
        /// These ratios set where, along the start-to-chest line in X and Z, the two inner control
        /// points sit: 0 is the item's start and 1 is the chest.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float ratioBezierP2Pos;
        [SerializeField, Range(0f, 1f)] private float ratioBezierP3Pos;
        /// <summary>
        /// World-space Y given to the flight's end point, replacing the chest's own Y.
        /// </summary>
        [SerializeField] private float offsetYItemInChest;
        /// <summary>
        /// Lid angle at full open. The lid tweens multiply it by a value from 0 to 1, so a setting
        /// of 110 gives 55 halfway through.
        /// </summary>
        [SerializeField] private float maxAngleOpenChest;
        /// <summary>
        /// Euler offset applied on top of the chest's rotation to get the item's final rotation.
        /// </summary>
        [SerializeField] private Vector3 offsetRotationItem;
        [SerializeField] private TrailEffect vfxTrailItemMoveToChestPrefab;

        /// <summary>
        /// Resolves its services from CoreLifetimeScope.SharedContainer, places the grid for the
        /// aspect ratio and wires the buttons. It ends by deactivating the object, so the screen
        /// stays hidden until Show is called.
        /// </summary>
        public void Initialize()
        {
            if (_initialize)
            {
                return;
            }

            _initialize = true;

            // Needed for GameConfig.ArmoryManifest in both list builders.
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();

            _hud = FindObjectOfType<UIHUD>();
            
            armoryShopGrid.transform.localPosition = position_16_9;
            CanvasScalerAdapter canvasScalerAdapter = GetComponentInParent<CanvasScalerAdapter>();
            if (canvasScalerAdapter && canvasScalerAdapter.ResolutionMode == ResolutionMode.Resolution_16_10)
            {
                armoryShopGrid.transform.localPosition = position_16_10;
            }

            // Must run before any item list is built, because each entry copies
            // _lockMaterialInstance at build time.
            InstantiateLockMaterial();
            
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _unlockStatusProvider = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
            
            // Added only inside the guarded Initialize, so these listeners are attached once for
            // the screen's lifetime.
            ArmoryItemRoundButton.Button.onClick.AddListener(CheckUnlockItem);
            showItemLockedButton.onClick.AddListener(ShowItemLocked);
            showItemUnlockedButton.onClick.AddListener(ShowItemUnlocked);

            _previewItemShakeSequence = DOTween.Sequence();
            
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Subscriptions exist only while the object is active, so a hidden screen does not refresh
        /// lock materials.
        /// </summary>
        private void OnEnable()
        {
            DataManager.Instance.OnChangeMaterialValue += CheckChangeLockMaterialAllItem;
            DataManager.Instance.OnUnlockItem += CheckChangeLockMaterialAllItem;
        }

        private void OnDisable()
        {
            DataManager.Instance.OnChangeMaterialValue -= CheckChangeLockMaterialAllItem;
            DataManager.Instance.OnUnlockItem -= CheckChangeLockMaterialAllItem;
        }

        /// <summary>
        /// Only the items in _currentArmoryPlaceItems are told to re-check their lock material; on
        /// an empty page the Count check simply skips the loop.
        /// </summary>
        private void CheckChangeLockMaterialAllItem()
        {
            if (_currentArmoryPlaceItems.Count > 0)
            {
                foreach (ArmoryPlaceItem itemData in _currentArmoryPlaceItems)
                {
                    itemData.CheckConditionChangeLockMaterial();
                }
            }
        }

        private void InstantiateLockMaterial()
        {
            _lockMaterialInstance = Instantiate(lockMaterial);
        }

        public ArmoryShopGrid ArmoryShopGrid => armoryShopGrid;

        public Transform ItemShopPosition
        {
            get => _itemShopPosition;
            set => _itemShopPosition = value;
        }

        /// <summary>
        /// A null assignment is ignored, so once set the chest can be replaced but never cleared.
        /// The cached material is the sharedMaterial of the first MeshRenderer under the chest, so
        /// the chest needs at least one renderer. Writing _LidRotation to that material affects
        /// every renderer that shares it.
        /// </summary>
        public GameObject Chest
        {
            get => _chest;
            set
            {
                if (value != null)
                {
                    _chest = value;
                    _chestMaterialInstance = _chest.GetComponentsInChildren<MeshRenderer>()[0].sharedMaterial;
                }
            }
        }

        public GameObject ChestVFX
        {
            get => _chestVFX;
            set => _chestVFX = value;
        }

        /// <summary>
        /// Null until a chest has been assigned.
        /// </summary>
        public Material ChestMaterial
        {
            get
            {
                if (Chest != null)
                {
                    return _chestMaterialInstance;
                }

                return null;
            }
        }

        public GameObject PreviewItem
        {
            get => _previewItem;
            set => _previewItem = value;
        }

        public TrailEffect VFXTrailItemMoveToChest => vfxTrailItemMoveToChestPrefab;

        public float RatioScalePreviewItem => ratioScalePreviewItem;
        
        public float RatioScalePreviewWeaponItem => ratioScalePreviewWeaponItem;

        public ArmoryItemRoundButton ArmoryItemRoundButton => armoryItemRoundButton;

        /// <summary>
        /// Show rebuilds the page view first, then the movement flag and the UI cursor mode are
        /// switched on. HideScreen reverses both.
        /// </summary>
        public void ShowScreen()
        {
            Show();
            _canMove = true;
            
            _cursorManager.UseUIGame = true;
        }

        public void HideScreen()
        {
            Hide();
            _canMove = false;
            
            _cursorManager.UseUIGame = false;
        }
        
        public ITooltip GetTooltip()
        {
            return uiArmoryItemInfo;
        }
        public bool IsShowingTooltip
        {
            get => _isShowingTooltip;
            set => _isShowingTooltip = value;
        }
        
        /// <summary>
        /// Reset to false on every tab switch, page turn and purchase.
        /// </summary>
        public bool LockTooltip
        {
            get => _isTooltipLocked;
            set => _isTooltipLocked = value;
        }
        
        /// <summary>
        /// Searches the current item's children on every read, and returns null when nothing is
        /// selected.
        /// </summary>
        public ArmoryGridItemController ArmoryGridItemController
        {
            get
            {
                if (CurrentItemData != null)
                {
                    return CurrentItemData.transform.GetComponentInChildren<ArmoryGridItemController>();
                }
                return null;
            }
        }
        
        /// <summary>
        /// The selected place item that CheckUnlockItem, UnlockItem and the parameterless condition
        /// check act on.
        /// </summary>
        public ArmoryPlaceItem CurrentItemData
        {
            get => _currentArmoryItemData;
            set => _currentArmoryItemData = value;
        }
        public TypeItemList CurrentTypeItemList => _currentTypeItemList;
        
        public float DelayShow { get => _delayShow; set => _delayShow = value; }
        
        private float _delayShow;

        /// <summary>
        /// UnlockItem reads this to decide whether to show the item's tooltip again after a
        /// purchase.
        /// </summary>
        public bool MouseEnter
        {
            get => _mouseEnter;
            set => _mouseEnter = value;
        }

        private bool _mouseEnter;
        
        public bool CanMove => _canMove;
        
        public IArmoryShopHighlighter Highlighter => armoryShopGrid.ArmoryShopHighlighter;

        public Vector2Int GridSize => armoryShopGrid.GetSizeInventory();

        /// <summary>
        /// Opens on the tab chosen by OnShowArmoryShop, then refreshes the unlocked-count label.
        /// </summary>
        public override void Show()
        {
            base.Show();
            OnShowArmoryShop();
            SetCurrentNumberItemUnlocked();
        }

        /// <summary>
        /// Counts by rebuilding the whole unlocked list. When the translated term contains {0},
        /// that placeholder is replaced by the count, so seven unlocked items put 7 there; a term
        /// without it is shown unchanged.
        /// </summary>
        private void SetCurrentNumberItemUnlocked()
        {
            int numberItemUnlocked = GetAllItemUnlocked().Count;
            string result;
            
            result = TranslationUtil.GetTermTranslationSafe("UI_Armory_Room_List_Item_UnLock");
            if (result.Contains("{0}"))
            {
                result = result.Replace("{0}", numberItemUnlocked.ToString());
            }
            
            currentNumberItemUnlocked.text = result;
        }

        /// <summary>
        /// Dropping both page caches means the next Show packs the items again, at new random
        /// positions.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            _allPageItemLockedData.Clear();
            _allPageItemUnlockedData.Clear();
        }

        /// <summary>
        /// Resetting _currentNumberPage forces the first page to draw. The locked tab opens
        /// whenever at least one locked item exists; otherwise the unlocked tab opens.
        /// </summary>
        private void OnShowArmoryShop()
        {
            _currentNumberPage = -1;
            if (GetAllItemLocked().Count > 0)
            {
                ShowItemLocked();
                _currentTypeItemList = TypeItemList.Lock;
            }
            else
            {
                ShowItemUnlocked();
                _currentTypeItemList = TypeItemList.Unlock;
            }
        }

        /// <summary>
        /// Hides the tooltip and unpins the highlight so nothing from the previous tab stays on
        /// screen. It then rewires the page buttons for the locked list and draws page 0.
        /// </summary>
        private void ShowItemLocked()
        {
            LockTooltip = false;
            GetTooltip().Hide();
            ArmoryShopGrid.ArmoryShopHighlighter.UnPin();

            SetupButtonPage();
            
            // Reset so that PresentArmoryShopLockedItem(0) redraws even if page 0 of the other tab
            // was the one shown.
            _currentNumberPage = -1;
            PresentArmoryShopLockedItem(0);
            _changeTypeItemList.UpdateSelectedButton(TypeItemList.Lock);
            _currentTypeItemList = TypeItemList.Lock;
            _soundPlayer.PlayUISound(GameSoundID.UI_Armory_Click_Tab);
            
        }

        /// <summary>
        /// With no unlocked items, the grid and the page controls are left as they are, and only
        /// the selected tab button, the type and the sound change.
        /// </summary>
        private void ShowItemUnlocked()
        {
            if (GetAllItemUnlocked().Count > 0)
            {
                LockTooltip = false;
                GetTooltip().Hide();
                ArmoryShopGrid.ArmoryShopHighlighter.UnPin();

                SetupButtonPage(false);
                _currentNumberPage = -1;
                PresentArmoryShopUnlockedItem(0);
            }

            _changeTypeItemList.UpdateSelectedButton(TypeItemList.Unlock);
            _currentTypeItemList = TypeItemList.Unlock;
            _soundPlayer.PlayUISound(GameSoundID.UI_Armory_Click_Tab);

        }

        /// <summary>
        /// Builds the locked pages on first use, then draws one page. The page count passed to the
        /// UI is at least 1, so an empty list still shows one page; with no pages, the grid is only
        /// cleared.
        /// </summary>
        private void PresentArmoryShopLockedItem(int numberPage)
        {
            if (_allPageItemLockedData.Count <= 0 && GetAllItemLocked().Count > 0)
            {
                CalculateItemLockedEachPage();
            }
            
            // Redrawing is skipped when the page is already shown. For example, pressing left on
            // page 0 clamps to 0 and changes nothing.
            if (_currentNumberPage == numberPage)
            {
                return;
            }
            
            _currentNumberPage = numberPage;
            _page.UpdateCurrentNumberPage(_currentNumberPage, _allPageItemLockedData.Count > 1 ? _allPageItemLockedData.Count : 1);

            armoryShopGrid.ClearGrid();
            _currentArmoryPlaceItems.Clear();
            
            if (_allPageItemLockedData.Count > 0)
            {
                for (int i = 0; i < _allPageItemLockedData[numberPage].page.Count; i++)
                {
                    armoryShopGrid.PlaceItem(_allPageItemLockedData[numberPage].page[i].armoryShopItemData,
                        _allPageItemLockedData[numberPage].page[i].instancedItem,
                        _allPageItemLockedData[numberPage].page[i].position,
                        _allPageItemLockedData[numberPage].page[i].dir);
                }
                
                _currentArmoryPlaceItems = armoryShopGrid.CurrentArmoryGridItem;
            }
        }
        /// <summary>
        /// Works like the locked version, but returns before touching the grid or the page UI when
        /// no unlocked item exists, and it passes the raw page count.
        /// </summary>
        private void PresentArmoryShopUnlockedItem(int numberPage)
        {
            if (_allPageItemUnlockedData.Count <= 0)
            {
                if (GetAllItemUnlocked().Count > 0)
                {
                    CalculateItemUnlockedEachPage();
                }
                else
                {
                    return;
                }
            }
            

            if (_currentNumberPage == numberPage)
            {
                return;
            }

            _currentNumberPage = numberPage;
            _page.UpdateCurrentNumberPage(_currentNumberPage, _allPageItemUnlockedData.Count);

            armoryShopGrid.ClearGrid();
            _currentArmoryPlaceItems.Clear();
            
            for (int i = 0; i < _allPageItemUnlockedData[numberPage].page.Count; i++)
            {
                armoryShopGrid.PlaceItem(_allPageItemUnlockedData[numberPage].page[i].armoryShopItemData,
                    _allPageItemUnlockedData[numberPage].page[i].instancedItem,
                    _allPageItemUnlockedData[numberPage].page[i].position,
                    _allPageItemUnlockedData[numberPage].page[i].dir);
            }
                
            _currentArmoryPlaceItems = armoryShopGrid.CurrentArmoryGridItem;
        }

        /// <summary>
        /// ES3 key for the stored locked-page layout. SaveDataPage writes only the locked pages,
        /// and LoadData replaces the cache with the stored list, or with an empty list when the key
        /// is absent.
        /// </summary>
        private const string saveKeyAllPage = "ArmoryRoomAllPageData";
        
        private void SaveDataPage()
        {
            ES3.Save(saveKeyAllPage, _allPageItemLockedData);
        }

        private void LoadData()
        {
            _allPageItemLockedData = ES3.Load(saveKeyAllPage, new List<DataEachPage>());
        }

        /// <summary>
        /// Packs every locked item into pages by placing each one on the scratch grid at a spot
        /// from FindInsertPosition. A page closes when the grid has no free cell and at the end of
        /// each pass. An item that fits nowhere at that moment stays in the list for the next pass,
        /// which starts on an emptied grid. Passes repeat until the list is empty or 100 passes
        /// have run. Example: five items in a grid that is full after three gives pages {4,3,2} and
        /// {1,0} in a single pass.
        /// </summary>
        private void CalculateItemLockedEachPage()
        {
            List<ArmoryShopItemData> itemDataList = GetAllItemLocked();
            if (itemDataList.Count > 0)
            {
                _allPageItemLockedData = new List<DataEachPage>();
                List<DataItem> datas = new List<DataItem>();

                armoryShopGrid.ClearGrid();

                var loop = 0;
                const int maxLoop = 100;
                
                do
                {
                    loop++;
                
                    // Walking backwards lets itemDataList.Remove drop the current entry without
                    // shifting the entries still to be visited.
                    for (int i = itemDataList.Count - 1; i >= 0; i--)
                    {
                        if (armoryShopGrid.HaveFreeGridPosition(out _))
                        {
                            InsertPosition insertPosition = FindInsertPosition(itemDataList[i].inventoryItemData);

                            if (insertPosition != null)
                            {
                                // The position is recorded in datas for the cached page. The grid
                                // itself is only scratch space and is cleared afterwards.
                                armoryShopGrid.PlaceItem(itemDataList[i].instancedItem, insertPosition.position, insertPosition.dir, false, false);
                                datas.Add(new DataItem
                                {
                                    pageNumber = _allPageItemLockedData.Count - 1,
                                    armoryShopItemData = itemDataList[i],
                                    itemID = itemDataList[i].itemID,
                                    instancedItem = itemDataList[i].instancedItem,
                                    dir = insertPosition.dir,
                                    position = insertPosition.position
                                });
                                
                                itemDataList.Remove(itemDataList[i]);
                            }
                        }
                        else
                        {
                            // No free cell is left, so the items placed so far become a finished
                            // page, copied into a new list. The grid is emptied, and the current
                            // item is tried again on the fresh page.
                            List<DataItem> allItem = new List<DataItem>();
                            allItem.AddRange(datas);
                            _allPageItemLockedData.Add(new DataEachPage
                            {
                                page = allItem
                            });
                        
                            armoryShopGrid.ClearGrid();
                            datas = new List<DataItem>();
                            
                            InsertPosition insertPosition = FindInsertPosition(itemDataList[i].inventoryItemData);

                            if (insertPosition != null)
                            {
                                armoryShopGrid.PlaceItem(itemDataList[i].instancedItem, insertPosition.position, insertPosition.dir, false, false);
                                datas.Add(new DataItem
                                {
                                    pageNumber = _allPageItemLockedData.Count - 1,
                                    armoryShopItemData = itemDataList[i],
                                    itemID = itemDataList[i].itemID,
                                    instancedItem = itemDataList[i].instancedItem,
                                    dir = insertPosition.dir,
                                    position = insertPosition.position
                                });
                                itemDataList.Remove(itemDataList[i]);
                            }
                        }

                        // The pass is over, so whatever was placed becomes a page. The next pass,
                        // if there is one, starts on an empty grid.
                        if (i == 0)
                        {
                            List<DataItem> allItem = new List<DataItem>();
                            allItem.AddRange(datas);
                            _allPageItemLockedData.Add(new DataEachPage
                            {
                                page = allItem
                            });

                            armoryShopGrid.ClearGrid();
                            datas = new List<DataItem>();
                        }
                    }
                } while (itemDataList.Count > 0 && loop < maxLoop);

                // Leaves the grid empty for the Present method, which then draws the chosen page
                // from the cache.
                armoryShopGrid.ClearGrid();
                
                SetupButtonPage();
            }
        }
        /// <summary>
        /// The same packing as CalculateItemLockedEachPage, applied to the unlocked list, with the
        /// page buttons wired for that list.
        /// </summary>
        private void CalculateItemUnlockedEachPage()
        {
            List<ArmoryShopItemData> itemDataList = GetAllItemUnlocked();
            if (itemDataList.Count > 0)
            {
                _allPageItemUnlockedData = new List<DataEachPage>();
                List<DataItem> datas = new List<DataItem>();

                armoryShopGrid.ClearGrid();

                var loop = 0;
                const int maxLoop = 100;

                do
                {
                    loop++;

                    for (int i = itemDataList.Count - 1; i >= 0; i--)
                    {
                        if (armoryShopGrid.HaveFreeGridPosition(out _))
                        {
                            InsertPosition insertPosition = FindInsertPosition(itemDataList[i].inventoryItemData);
                            
                            if (insertPosition != null)
                            {
                                armoryShopGrid.PlaceItem(itemDataList[i].instancedItem, insertPosition.position, insertPosition.dir, false, false);
                                datas.Add(new DataItem
                                {
                                    pageNumber = _allPageItemUnlockedData.Count - 1,
                                    armoryShopItemData = itemDataList[i],
                                    itemID = itemDataList[i].itemID,
                                    instancedItem = itemDataList[i].instancedItem,
                                    dir = insertPosition.dir,
                                    position = insertPosition.position
                                });
                                itemDataList.Remove(itemDataList[i]);
                            }
                        }
                        else
                        {
                            List<DataItem> allItem = new List<DataItem>();
                            allItem.AddRange(datas);
                            _allPageItemUnlockedData.Add(new DataEachPage
                            {
                                page = allItem
                            });

                            armoryShopGrid.ClearGrid();
                            datas = new List<DataItem>();

                            InsertPosition insertPosition = FindInsertPosition(itemDataList[i].inventoryItemData);

                            if (insertPosition != null)
                            {
                                armoryShopGrid.PlaceItem(itemDataList[i].instancedItem, insertPosition.position, insertPosition.dir, false, false);
                                datas.Add(new DataItem
                                {
                                    pageNumber = _allPageItemUnlockedData.Count - 1,
                                    armoryShopItemData = itemDataList[i],
                                    itemID = itemDataList[i].itemID,
                                    instancedItem = itemDataList[i].instancedItem,
                                    dir = insertPosition.dir,
                                    position = insertPosition.position
                                });
                                itemDataList.Remove(itemDataList[i]);
                            }
                        }

                        if (i == 0)
                        {
                            List<DataItem> allItem = new List<DataItem>();
                            allItem.AddRange(datas);
                            _allPageItemUnlockedData.Add(new DataEachPage
                            {
                                page = allItem
                            });

                            armoryShopGrid.ClearGrid();
                            datas = new List<DataItem>();
                        }
                    }
                } while (itemDataList.Count > 0 && loop < maxLoop);

                armoryShopGrid.ClearGrid();

                SetupButtonPage(false);
            }
        }

        /// <summary>
        /// Rebinds the left and right page buttons to the list chosen by isLockedItemList, which
        /// each lambda captures. Runtime listeners are removed first so that switching tabs never
        /// leaves two handlers. New listeners are added only when the button has no listeners set
        /// in the inspector.
        /// </summary>
        private void SetupButtonPage(bool isLockedItemList = true)
        {
            _page.BtnRight.onClick.RemoveAllListeners();
            _page.BtnLeft.onClick.RemoveAllListeners();

            if (_page.BtnLeft.onClick.GetPersistentEventCount() == 0)
            {
                _page.BtnLeft.onClick.AddListener(() =>
                {
                    // Clamped at 0: on page 0 the left button asks for page 0 again, which the
                    // Present method skips.
                    int numberPageUpdate = _currentNumberPage - 1;

                    if (numberPageUpdate < 0)
                    {
                        numberPageUpdate = 0;
                    }

                    if (isLockedItemList)
                    {
                        PresentArmoryShopLockedItem(numberPageUpdate);
                    }
                    else
                    {
                        PresentArmoryShopUnlockedItem(numberPageUpdate);
                    }
                    LockTooltip = false;
                    GetTooltip().Hide();
                    ArmoryShopGrid.ArmoryShopHighlighter.UnPin();
                });
            }

            if (_page.BtnRight.onClick.GetPersistentEventCount() == 0)
            {
                _page.BtnRight.onClick.AddListener(() =>
                {
                    int numberPageUpdate = _currentNumberPage + 1;

                    // Last valid index of the active list. With three pages, pressing right on
                    // page 2 asks for page 2 again.
                    int maxPageCount = isLockedItemList ? _allPageItemLockedData.Count - 1 : _allPageItemUnlockedData.Count - 1;
                    
                    if (numberPageUpdate > maxPageCount)
                    {
                        numberPageUpdate = maxPageCount;
                    }

                    if (isLockedItemList)
                    {
                        PresentArmoryShopLockedItem(numberPageUpdate);
                    }
                    else
                    {
                        PresentArmoryShopUnlockedItem(numberPageUpdate);
                    }
                    LockTooltip = false;
                    GetTooltip().Hide();
                    ArmoryShopGrid.ArmoryShopHighlighter.UnPin();
                });
            }

            // Locked lists report at least one page and unlocked lists report their real count,
            // matching what the Present methods pass.
            int pageLockedNumber = _allPageItemLockedData.Count > 1 ? _allPageItemLockedData.Count : 1;
            int pageUnlockedNumber = _allPageItemUnlockedData.Count;

            int page = isLockedItemList ? pageLockedNumber : pageUnlockedNumber;
            _page.SetupUI(_currentNumberPage, page);
        }
        
        /// <summary>
        /// Tries grid cells in the order RGUtility.RandomIterate yields them over the grid's width
        /// and height, using a new URandom on each call. For each cell it tries the rotations
        /// Right, Up, Left and Down in turn. It returns the first cell and rotation that
        /// IsItemPlaceable accepts, or null when none does.
        /// </summary>
        public InsertPosition FindInsertPosition(InventoryItemData itemData)
        {
            List<Dir> rotations = new List<Dir>();
            rotations.Add(Dir.Right);
            rotations.Add(Dir.Up);
            rotations.Add(Dir.Left);
            rotations.Add(Dir.Down);

            URandom random = new URandom();
            ArmoryShopGrid grid = armoryShopGrid;
            foreach (var gridPos in RGUtility.RandomIterate(0, 0, grid.Grid.Width, grid.Grid.Height, random))
            {
                foreach (var rotation in rotations)
                {
                    if (grid.IsItemPlaceable(itemData, gridPos, rotation))
                    {
                        return new InsertPosition { dir = rotation, position = gridPos };
                    }
                }
            }

            return null;
        }
        
        /// <summary>
        /// Starts from DataManager's unlocked IDs and keeps each one that exists in the manifest
        /// and passes the item filter. The status provider vetoes an item only when it reports the
        /// item locked and that answer came from save data; otherwise DataManager's list stands.
        /// </summary>
        private List<ArmoryShopItemData> GetAllItemUnlocked()
        {
            List<ArmoryShopItemData> allItemUnlocked = new List<ArmoryShopItemData>();
            ArmoryRoomItemManifest itemManifest = _gameStateProvider.GameConfig.ArmoryManifest;
            List<ItemID> allItemUnlock = DataManager.Instance.GetAllItemUnlock();
            
            foreach (var itemData in allItemUnlock)
            {
                InventoryItemData inventoryItemData = inventoryItemManifest.items.Find(item => item.ItemID == itemData);
                if (inventoryItemData == null)
                {
                    continue;
                }
                
                if (!DataManager.Instance.GameConfig.itemFilter.IsValid(inventoryItemData))
                {
                    continue;
                }
                
                if (!_unlockStatusProvider.IsItemUnlocked(inventoryItemData, out var isFromSave) && isFromSave)
                {
                    continue;
                }
                
                // Each entry is built fresh with Common rarity and the unlock requirement from the
                // armory manifest, and haveCondition is whatever GetConditionUnlock reports.
                InstancedItem instancedItem = new InstancedItem(inventoryItemData, ItemRarity.Common);
                Requirement requirement = itemManifest.GetConditionUnlock(inventoryItemData.ItemID, out var haveCondition);
                allItemUnlocked.Add(new ArmoryShopItemData
                {
                    itemID = inventoryItemData.ItemID,
                    inventoryItemData = inventoryItemData,
                    instancedItem = instancedItem,
                    haveCondition = haveCondition,
                    requirement = requirement,
                    lockMaterial = _lockMaterialInstance
                });
            }

            return allItemUnlocked;
        }

        /// <summary>
        /// Collects locked items from two sources: the armory manifest's lockItems and the status
        /// provider's LockedConditions.
        /// </summary>
        private List<ArmoryShopItemData> GetAllItemLocked()
        {
            List<ArmoryShopItemData> allItemLocked = new List<ArmoryShopItemData>();
            ArmoryRoomItemManifest itemManifest = _gameStateProvider.GameConfig.ArmoryManifest;

            List<ArmoryRoomItemData> allItem = itemManifest.lockItems;
            foreach (var itemData in allItem)
            {
                InventoryItemData inventoryItemData = inventoryItemManifest.items.Find(item => item.ItemID == itemData.itemID);
                if (inventoryItemData == null)
                {
                    continue;
                }
                
                // Same precedence as IsItemUnlocked: a provider answer that came from save data
                // decides, and without one, DataManager's unlock record decides.
                if (_unlockStatusProvider.IsItemUnlocked(inventoryItemData, out var isFromSave) && isFromSave)
                {
                    continue;
                }
                
                if (!isFromSave && DataManager.Instance.IsItemUnlocked(itemData.itemID))
                {
                    continue;
                }

                if (!DataManager.Instance.GameConfig.itemFilter.IsValid(inventoryItemData))
                {
                    continue;
                }
                
                InstancedItem instancedItem = new InstancedItem(inventoryItemData, ItemRarity.Common);
                var requirement = itemManifest.GetConditionUnlock(inventoryItemData.ItemID, out var haveCondition);
                
                allItemLocked.Add(new ArmoryShopItemData
                {
                    itemID = inventoryItemData.ItemID,
                    inventoryItemData = inventoryItemData,
                    instancedItem = instancedItem,
                    haveCondition = haveCondition,
                    requirement = requirement,
                    lockMaterial = _lockMaterialInstance
                });
            }
            
            // Second source: each locked condition whose reward is an InventoryItemData found in
            // the manifest becomes an entry with haveCondition true, no material cost and
            // ConditionUnlock.ImportUnlockCondition.
            var lockedConditions = _unlockStatusProvider.LockedConditions;
            foreach (var lockedCondition in lockedConditions)
            {
                if (lockedCondition.UnlockItem is not InventoryItemData rewarditem)
                {
                    continue;
                }
                
                InventoryItemData inventoryItemData = inventoryItemManifest.items.Find(item => item.ItemID == rewarditem.ItemID);
                if (inventoryItemData == null)
                {
                    continue;
                }

                InstancedItem instancedItem = new InstancedItem(inventoryItemData, ItemRarity.Common);
                
                string conditionMessage;
                Requirement requirement;

                // The description shows ??? until the condition's prerequisite passes. After that
                // it is the message UIInforQuest.Resolve produces for the condition, and the
                // resolved name is discarded.
                if (!_unlockStatusProvider.CheckPrerequisiteUnlockCondition(lockedCondition))
                {
                    conditionMessage = "???";
                }
                else
                {
                    string conditionName;
                    UIInforQuest.Resolve(lockedCondition.Condition, out conditionName, out conditionMessage);
                }

                // CheckConditionUnlock returns false for ImportUnlockCondition, so entries from
                // this source always fail the purchase check in CheckUnlockItem and get the error
                // feedback instead.
                requirement = new Requirement()
                {
                    material1 = 0,
                    material2 = 0,
                    conditionUnlockItem = new ConditionUnlockItem()
                    {
                        conditionUnlock = ConditionUnlock.ImportUnlockCondition,
                        description = conditionMessage,
                        itemTag = null,
                        number = 0
                    }
                };
                allItemLocked.Add(new ArmoryShopItemData
                {
                    itemID = inventoryItemData.ItemID,
                    inventoryItemData = inventoryItemData,
                    instancedItem = instancedItem,
                    haveCondition = true,
                    requirement = requirement,
                    lockMaterial = _lockMaterialInstance
                });
            }
            
            return allItemLocked;
        }

        /// <summary>
        /// A purchase needs a preview item and no chest animation in progress.
        /// </summary>
        private bool CanStartBuy => PreviewItem != null && !_isAnimationChest;
        
        /// <summary>
        /// Handles the round button. An item that is already unlocked, or a start that is blocked,
        /// returns silently. Otherwise a passing check unlocks the item at its material costs, and
        /// a failing check plays the error shake and sound.
        /// </summary>
        public void CheckUnlockItem()
        {
            if (IsItemUnlocked(CurrentItemData))
            {
                return;
            }

            if (!CanStartBuy)
            {
                return;
            }

            if (CheckConditionUnlockItem())
            {
                // Raised before UnlockItem starts the animation, so further clicks are refused
                // until a sequence callback clears it.
                _isAnimationChest = true;
                ArmoryShopItemData armoryShopItemData = CurrentItemData.ArmoryShopItemData; 
                UnlockItem(armoryShopItemData.itemID, armoryShopItemData.requirement.material1, armoryShopItemData.requirement.material2);
                _soundPlayer.PlayUISound(GameSoundID.UI_Armory_BuyItem);
            }
            else
            {
                PlayErrorFeedBack();
                _soundPlayer.PlayUISound(GameSoundID.UI_Armory_CantBuyItem);
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads as (provider says unlocked and the
        /// answer is from save) or (DataManager says unlocked and the answer is not from save).
        /// isFromSave is assigned by the first call before the right side reads it.
        /// </summary>
        private bool IsItemUnlocked(ArmoryPlaceItem shopItemData)
        {
            return _unlockStatusProvider.IsItemUnlocked(shopItemData.ItemData, out var isFromSave) && isFromSave || DataManager.Instance.IsItemUnlocked(shopItemData.ArmoryShopItemData.itemID) && !isFromSave;
        }

        /// <summary>
        /// Checks the current item: its unlock condition (skipped for NoUnlock), whether
        /// DataManager can cover both material costs, and whether it is still locked. Returns false
        /// when nothing is selected.
        /// </summary>
        public bool CheckConditionUnlockItem()
        {
            bool result = false;

            if (CurrentItemData != null)
            {
                ArmoryShopItemData armoryShopItemData = CurrentItemData.ArmoryShopItemData;
                
                bool conditionCheck = armoryShopItemData.requirement.conditionUnlockItem.conditionUnlock != ConditionUnlock.NoUnlock
                    ? CheckConditionUnlock(CurrentItemData.ItemData, armoryShopItemData.requirement.conditionUnlockItem)
                    : true;
                bool conditionCheckMaterial = DataManager.Instance.CheckConditionMaterial(armoryShopItemData.requirement.material1, armoryShopItemData.requirement.material2);
                // Despite its name, this is true when the item is still locked.
                bool isAlreadyUnlock = !IsItemUnlocked(CurrentItemData);

                result = conditionCheck && conditionCheckMaterial && isAlreadyUnlock;
            }

            return result;
        }
        
        /// <summary>
        /// The same check for a given item, except that an item with haveCondition false returns
        /// true at once, before materials and lock state are looked at.
        /// </summary>
        public bool CheckConditionUnlockItem(ArmoryPlaceItem currentItem)
        {
            bool result = false;

            if (currentItem != null)
            {
                ArmoryShopItemData armoryShopItemData = currentItem.ArmoryShopItemData;
                
                if (!armoryShopItemData.haveCondition)
                {
                    return true;
                }
                
                bool conditionCheck = armoryShopItemData.requirement.conditionUnlockItem.conditionUnlock != ConditionUnlock.NoUnlock
                    ? CheckConditionUnlock(currentItem.ItemData , armoryShopItemData.requirement.conditionUnlockItem)
                    : true;
                bool conditionCheckMaterial = DataManager.Instance.CheckConditionMaterial(armoryShopItemData.requirement.material1, armoryShopItemData.requirement.material2);
                bool isAlreadyUnlock = !IsItemUnlocked(currentItem);
                result = conditionCheck && conditionCheckMaterial && isAlreadyUnlock;
            }

            return result;
        }
        
        /// <summary>
        /// The unlock and the material cost are recorded first. The item is then removed from every
        /// cached locked page, the current page list and the grid, and the count label is
        /// refreshed. Only then does the flight start, while CurrentItemData still refers to the
        /// bought item.
        /// </summary>
        public void UnlockItem(ItemID itemID, int material1, int material2)
        {
            DataManager.Instance.UnlockItem(itemID);
            DataManager.Instance.SubMaterial(material1, material2);
            CurrentItemData.OnUnlockItem();
            armoryItemRoundButton.gameObject.SetActive(false);
            
            // Each page is walked backwards so that removal does not shift entries not yet
            // visited. The other items keep their positions, so the page keeps a gap where the
            // bought item was.
            foreach (DataEachPage pageData in _allPageItemLockedData)
            {
                for (int i = pageData.page.Count - 1; i >= 0; i--)
                {
                    if (pageData.page[i].itemID == itemID)
                    {
                        pageData.page.Remove(pageData.page[i]);
                    }
                }
            }
            
            _currentArmoryPlaceItems.Remove(CurrentItemData);
            armoryShopGrid.RemoveItem(CurrentItemData);
            
            SetCurrentNumberItemUnlocked();
            PlayAnimationItemPreviewMoveToChest();
            
            // The unlocked pages are rebuilt on the next visit so the new item appears there.
            _allPageItemUnlockedData.Clear();

            if (_hud)
            {
                _hud.ShowMetaCurrency(false);
            }

            LockTooltip = false;
            ArmoryShopGrid.ArmoryShopHighlighter.UnPin();
            // If the pointer is still over the item its tooltip is shown again; otherwise the
            // tooltip is hidden.
            if (MouseEnter)
            { 
                CurrentItemData.ShowTooltip(true);
            }
            else
            {
                GetTooltip().Hide();
            }
        }

        private bool _isAnimationChest;

        /// <summary>
        /// Swaps the live preview for a plain clone and flies the clone into the chest. Both a
        /// preview and a chest are needed; otherwise nothing happens.
        /// </summary>
        private void PlayAnimationItemPreviewMoveToChest()
        {
            if (PreviewItem != null && Chest != null)
            {
                ArmoryPreviewItem armoryPreviewItem = PreviewItem.GetComponent<ArmoryPreviewItem>();
                // Removed immediately rather than at the end of the frame, so the clone made next
                // does not copy the component.
                DestroyImmediate(armoryPreviewItem);

                GameObject itemPreview = Instantiate(PreviewItem, PreviewItem.transform.parent);
                itemPreview.transform.position = PreviewItem.transform.position;
                itemPreview.transform.rotation = PreviewItem.transform.rotation;
                itemPreview.transform.localScale = PreviewItem.transform.localScale;

                Transform particle = itemPreview.transform.FindDeepChild("ParticleSystem");
                if (particle != null)
                {
                    particle.gameObject.SetActive(false);
                }
                
                // The original preview is destroyed, and only the clone is animated.
                Destroy(PreviewItem);
                
                bool canScale = false;
                MeshRenderer[] previewItemRenderers = itemPreview.GetComponentsInChildren<MeshRenderer>();
                if (previewItemRenderers.Length > 0)
                {
                    // Only the first renderer's world bounds are measured. With thresholdCanScale
                    // (1, 1, 1) and bounds (0.4, 1.2, 0.3), the Y axis reaches 1, so the clone is
                    // shrunk in flight.
                    Vector3 sizePreviewItem = previewItemRenderers[0].bounds.size;
                    if (sizePreviewItem.x >= thresholdCanScale.x || sizePreviewItem.y >= thresholdCanScale.y || sizePreviewItem.z >= thresholdCanScale.z)
                    {
                        canScale = true;
                    }
                }

                TrailEffect trailEffect = itemPreview.GetComponentInChildren<TrailEffect>();
                if (trailEffect)
                {
                    trailEffect.enabled = true;
                }
                
                ChestAnimationData chestAnimationData = new ChestAnimationData()
                {
                    item = itemPreview,
                    canScale = canScale,
                };
                
                ChestAnimation(chestAnimationData);
            }
        }

        
        /// <summary>
        /// Builds two sequences that run together: the chest one (shake, then a jump with the lid
        /// opening, then the lid closing) and the item one (rise, Bezier flight with rotation and
        /// shrink, cleanup). The lambdas capture chestAnimationData as one shared variable, so the
        /// values the rise's OnComplete writes into it are the ones the flight tweens read.
        /// </summary>
        private void ChestAnimation(ChestAnimationData chestAnimationData)
        {
            if (_moveItemToChestSequence != null)
            {
                // Kill(true) jumps the old item sequence to its end state before killing it, while
                // the chest sequence is killed where it stands.
                _moveItemToChestSequence.Kill(true);
                _moveItemToChestSequence = null;
            }

            if (_chestAnimationSequence != null)
            {
                _chestAnimationSequence.Kill();
                _chestAnimationSequence = null;
            }

            _moveItemToChestSequence = DOTween.Sequence();
            _chestAnimationSequence = DOTween.Sequence();

            // Not joined to either sequence. DOTween sequences play on their own by default, so
            // this one just plays the open-chest sound 0.25 s in.
            Sequence itemOpenCloseChestSequence = DOTween.Sequence();

            itemOpenCloseChestSequence.AppendInterval(0.25f);
            itemOpenCloseChestSequence.AppendCallback(() => { _soundPlayer.PlayUISound(GameSoundID.UI_Armory_BuyItem_OpenChest); });
            
            _chestAnimationSequence.Append(Chest.transform.DOShakeRotation(durationShakeChest, strengthShakeChest, vibratoShakeChest, randomnessShakeChest, fadeOutShakeChest, modeShakeChest));
            _chestAnimationSequence.Append(Chest.transform.DOJump(Chest.transform.position, chestJumpPower, numberJump, durationJump));
            // Joined, so the lid starts opening together with the jump, and its OnStart turns the
            // chest VFX on.
            _chestAnimationSequence.Join(DOTween.To(() => 0f, value =>
            {
                
                float maxAngle = maxAngleOpenChest * value;
                _chestMaterialInstance.SetFloat("_LidRotation", maxAngle);
            }, 1f, durationOpenChest).OnStart(EnableVFXInChest).SetEase(easeOpenChest));
            // Appended after both, closing the lid from full open to 0 and turning the VFX off
            // when done.
            _chestAnimationSequence.Append(DOTween.To(() => 1f, value =>
            {
                float maxAngle = maxAngleOpenChest * value;
                _chestMaterialInstance.SetFloat("_LidRotation", maxAngle);
            }, 0f, durationCloseChest).OnComplete(DisableVFXInChest).SetEase(easeCloseChest));

            // The clone first rises 0.5 units, taking as long as the chest shake.
            float yHeightPos = chestAnimationData.item.transform.position.y + 0.5f;
            _moveItemToChestSequence.Append(chestAnimationData.item.transform.DOMoveY(yHeightPos, durationShakeChest).OnComplete(() =>
            {
                // The flight endpoints are captured here, after the rise, so the start is the
                // raised position. The target uses the chest's X and Z with Y set to
                // offsetYItemInChest. Example: start (0, 2, 0), target (4, 0.3, 0), ratios 0.25
                // and 0.75 and height 3 give p2 (1, 3, 0) and p3 (3, 3, 0).
                chestAnimationData.startPos = chestAnimationData.item.transform.position;
                chestAnimationData.targetPos = Chest.transform.position;
                chestAnimationData.startRotation = chestAnimationData.item.transform.rotation;
                chestAnimationData.targetRotation = Chest.transform.rotation * Quaternion.Euler(offsetRotationItem);
                chestAnimationData.startScale = chestAnimationData.item.transform.localScale;
                chestAnimationData.targetScale = chestAnimationData.item.transform.localScale * (1 - ratioReduceScaleWhenMoveToChest);
                chestAnimationData.targetPos.y = offsetYItemInChest;
                chestAnimationData.p2 = BezierLerp(ratioBezierP2Pos, chestAnimationData.startPos, chestAnimationData.targetPos);
                chestAnimationData.p3 = BezierLerp(ratioBezierP3Pos, chestAnimationData.startPos, chestAnimationData.targetPos);
            }));
     
            // Drives t from 0 to 1 over durationMoveItemToChest. With the example points, t = 0.5
            // puts the clone at (2, 2.5375, 0). The null check covers a clone that has already
            // been destroyed.
            _moveItemToChestSequence.Append(DOTween.To(() => 0f, value =>
            {
                if (chestAnimationData.item != null)
                {
                    Vector3 newPos = CalculateCubicBezierPoint(value, chestAnimationData.startPos, chestAnimationData.p2, chestAnimationData.p3, chestAnimationData.targetPos);
                    chestAnimationData.item.transform.position = newPos;
                }
            }, 1f, durationMoveItemToChest).OnComplete(() =>
            {
                Destroy(chestAnimationData.item);
            }));

            // Joined with the flight, so the rotation, and the scale when canScale is set, reach
            // their targets after durationOpenChest / 3, whatever the flight length.
            _moveItemToChestSequence.Join(DOTween.To(() => 0f, value =>
            {
                if (chestAnimationData.item != null)
                {
                    Quaternion newRotation = Quaternion.Lerp(chestAnimationData.startRotation, chestAnimationData.targetRotation, value);
                    chestAnimationData.item.transform.rotation = newRotation;

                    if (chestAnimationData.canScale)
                    {
                        Vector3 newScale = Vector3.Lerp(chestAnimationData.startScale, chestAnimationData.targetScale, value);
                    
                        chestAnimationData.item.transform.localScale = newScale;
                    }
                }
            }, 1f, durationOpenChest / 3f));

            // Final cleanup after the flight: destroys the clone if it is still there, clears the
            // purchase flag and drops the sequence reference.
            _moveItemToChestSequence.AppendCallback(() =>
            {
                if (chestAnimationData.item != null)
                {
                    Destroy(chestAnimationData.item);
                }
                
                if (_isAnimationChest)
                {
                    _isAnimationChest = false;
                }

                _moveItemToChestSequence = null;
            });
            
            // The chest sequence clears the flag too, so whichever sequence ends first allows the
            // next purchase.
            _chestAnimationSequence.AppendCallback(() =>
            {
                _chestAnimationSequence = null;
                
                if (_isAnimationChest)
                {
                    _isAnimationChest = false;
                }
            });
        }

        /// <summary>
        /// Activates the chest VFX object and plays every particle system under it.
        /// DisableVFXInChest stops them before deactivating it.
        /// </summary>
        private void EnableVFXInChest()
        {
            if (_chestVFX != null)
            {
                _chestVFX.SetActive(true);
                ParticleSystem[] particleSystems = _chestVFX.GetComponentsInChildren<ParticleSystem>();
                if (particleSystems.Length > 0)
                {
                    foreach (var particle in particleSystems)
                    {
                        particle.Play();
                    }
                }
            }
        }
            
        private void DisableVFXInChest()
        {
            if (_chestVFX != null)
            {
                ParticleSystem[] particleSystems = _chestVFX.GetComponentsInChildren<ParticleSystem>();
                if (particleSystems.Length > 0)
                {
                    foreach (var particle in particleSystems)
                    {
                        particle.Stop();
                    }
                }
                _chestVFX.SetActive(false);
            }
        }
            
        /// <summary>
        /// Bernstein form of a cubic Bezier: t = 0 gives p0, t = 1 gives p3, and t = 0.5 weights
        /// the four points 0.125, 0.375, 0.375 and 0.125. t is not clamped.
        /// </summary>
        public Vector3 CalculateCubicBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            float u = 1 - t;
            float tt = t * t;
            float uu = u * u;
            float uuu = uu * u;
            float ttt = tt * t;

            return uuu * p0 +               
                   3 * uu * t * p1 +        
                   3 * u * tt * p2 +        
                   ttt * p3;                
        }
            
        /// <summary>
        /// Not a Bezier evaluation: it blends the X and Z of p0 and p1 linearly by t and sets Y to
        /// the bezierYHeight field, ignoring the Y of both inputs.
        /// </summary>
        public Vector3 BezierLerp(float t, Vector3 p0, Vector3 p1)
        {
            return new Vector3
            {
                x = Mathf.Lerp(p0.x, p1.x, t),
                z = Mathf.Lerp(p0.z, p1.z, t),
                y = bezierYHeight,
            };
        }
        
        /// <summary>
        /// UnlockItemRequire passes when at least number items are unlocked overall, so number 5
        /// with 4 unlocked fails. UnlockItemRequireWithTag counts only items carrying itemTag.
        /// ImportUnlockCondition, and any value without a case, returns false.
        /// </summary>
        private bool CheckConditionUnlock(InventoryItemData inventoryItemData, ConditionUnlockItem conditionUnlockItem)
        {
            var result = false;
            switch (conditionUnlockItem.conditionUnlock)
            {
                case ConditionUnlock.NoUnlock:
                    result = true;
                    break;
                case ConditionUnlock.UnlockItemRequire:
                    result = DataManager.Instance.GetAllItemUnlock().Count >= conditionUnlockItem.number;
                    break;
                case ConditionUnlock.UnlockItemRequireWithTag:
                    result = DataManager.Instance.GetAllItemUnlock(conditionUnlockItem.itemTag).Count >= conditionUnlockItem.number;
                    break;
                case ConditionUnlock.ImportUnlockCondition:
                    break;
            }

            return result;
        }
        
        /// <summary>
        /// Kills any running shake first so that repeated failures restart it instead of stacking,
        /// then shakes the preview if there is one.
        /// </summary>
        public void PlayErrorFeedBack()
        {
            if (_previewItemShakeSequence != null)
            {
                _previewItemShakeSequence.Kill();
                _previewItemShakeSequence = null;
            }

            if (PreviewItem == null)
            {
                return;
            }

            _previewItemShakeSequence = DOTween.Sequence();
            _previewItemShakeSequence.Append(Shake());
            _previewItemShakeSequence.Play();

        }
        
        /// <summary>
        /// Shakes the preview's first child, so the preview must have at least one child. The shake
        /// uses randomness 90, no snapping and a fade-out.
        /// </summary>
        private Tween Shake()
        {
            return PreviewItem.transform.GetChild(0).DOShakePosition(shakeDuration, shakeStrength, shakeVibrato, 90, false, true);
        }

        /// <summary>
        /// Per-purchase animation state. Every field after item and canScale is filled by the
        /// rise's OnComplete in ChestAnimation.
        /// </summary>
        [Serializable]
        private struct ChestAnimationData
        {
            public GameObject item;
            public Vector3 startPos;
            /// <summary>
            /// Inner control points of the flight curve.
            /// </summary>
            public Vector3 p2;
            public Vector3 p3;
            public Vector3 targetPos;
            public bool canScale;
            public Vector3 startScale;
            public Vector3 targetScale;
            public Quaternion startRotation;
            public Quaternion targetRotation;
        }
    }
}
