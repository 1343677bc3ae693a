/*
 * Runs the inventory level-up step. BeginLevelUp stores a point count and target grid, shows the
 * panel and calls LevelUpAction, which spawns expansion buttons over expandable cells. Each click
 * unlocks one cell, spends a point, then either spawns a fresh set of choices or plays the finish
 * feedback. Reroll spends gold to redraw the choices. Update lets a controller move a highlighted
 * selection between buttons by grid position or onto the reroll button, keeping focus in
 * btnSelected and _selectedRoll. Initialization must have run before BeginLevelUp, because every
 * service used afterwards is resolved there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX.Collector;
using NORDEVEX.UI;
using DG.Tweening;
using MoreMountains.Feedbacks;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX
{
    public class InventoryLevelUpController : MonoBehaviour, ILevelUpProvider, IInitialization
    {
        /// <summary>
        /// Raised from BeginLevelUp after the panel is shown and before the begin feedback plays.
        /// </summary>
        public event Action OnBeginLevelUp;
        /// <summary>
        /// Raised only from CleanUpAndFinish, after the buttons are destroyed and the panel hidden.
        /// </summary>
        public event Action OnFinishLevelUp;
        
        [SerializeField]
        LevelUpButtonController buttonPrefab;
        [SerializeField] 
        TextMeshProUGUI txtLevelUpTitle;
        [SerializeField] 
        TextMeshProUGUI txtLevelUpInfo;
        [SerializeField]
        UberButton btnReroll;
        /// <summary>
        /// Points still to spend; it is set by BeginLevelUp and decremented once per completed
        /// unlock.
        /// </summary>
        int _pointCount = 0;
        private InventoryGrid inventoryGrid;
        
        private IGameStateProvider _gameStateProvider;
        private IInventoryManager _inventoryManager;
        private ICursorManager _cursorManager;
        private ICharacterStatProvider _characterStatProvider;
        private ICharacterActor _characterActor;
        private IInventoryMovement _inventoryMovement;
        private bool _initialized;
        List<LevelUpButtonController> _expansionButtons = new List<LevelUpButtonController>();
        private LevelUpButtonController btnSelected;
        /// <summary>
        /// True while the reroll button holds controller focus instead of an expansion button;
        /// horizontal moves and the Select press branch on it.
        /// </summary>
        private bool _selectedRoll = false;
        /// <summary>
        /// Throttle flag set by DelayMove so a held direction moves the selection once per delay
        /// instead of every frame.
        /// </summary>
        private bool isMoving;
        private IShopItem3DProvider _shopItem3DProvider;
        private IInventoryTemporary _inventoryTemporary;
        private IUnlockStatusProvider _unlockStatusProvider;

        [Header("Feedbacks")]
        [SerializeField]
        MMF_Player feedbackBeginLevelUp;
        [SerializeField]
        MMF_Player feedbackFinishLevelUp;
        
        [Header("Atoms")]
        [SerializeField]
        VoidEvent EventLanguageChange;

        public void Initialization()
        {
            // The guard lets both Start and outside IInitialization callers invoke this, while
            // services are resolved and the reroll listener is added only once.
            if (_initialized)
            {
                return;
            }

            _initialized = true;

            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();

            _inventoryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryMovement>();
            _shopItem3DProvider = CoreLifetimeScope.SharedContainer.Resolve<IShopItem3DProvider>();
            _inventoryTemporary = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporary>();
            _unlockStatusProvider = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
            
            feedbackBeginLevelUp.Initialization();
            feedbackFinishLevelUp.Initialization();
            
            btnReroll.Button.onClick.AddListener(Reroll);
        }

        // Start is called before the first frame update
        void Start()
        {
            // Covers the case where nothing called Initialization earlier.
            Initialization();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            
            // Unregistered while hidden, so language changes only rewrite the text of a visible
            // panel.
            EventLanguageChange.Unregister(OnChangeLanguage);
        }

        void Show()
        {
            gameObject.SetActive(true);
            
            EventLanguageChange.Register(OnChangeLanguage);
        }

        public void BeginLevelUp(int points, InventoryGrid targetInventoryGrid)
        {
            // Zero points leaves the panel hidden and raises no event.
            if (points == 0)
            {
                return;
            }

            _pointCount = points;
            inventoryGrid = targetInventoryGrid;

            // Refreshes the gold cost and interactable state before the panel becomes visible.
            UpdateRollButtonState();

            Show();

            OnBeginLevelUp?.Invoke();
            
            feedbackBeginLevelUp.PlayFeedbacks();

            LevelUpAction();
        }

        void UpdateInfo(int pointCount)
        {
            if (txtLevelUpInfo)
            {
                // The translated text holds a "{0}" placeholder; with 3 points left it becomes
                // that text with "3" in its place.
                var localizeProcess = TranslationUtil.GetTermTranslationSafe("UI_Inventory_LevelUp_Description");
                txtLevelUpInfo.text = localizeProcess.Replace("{0}" ,pointCount.ToString());
            }
            
            UpdateRollButtonState();
        }

        void OnChangeLanguage()
        {
            // Nothing is pending when no points are left, so the description is not rewritten.
            if (_pointCount == 0)
            {
                return;
            }
            UpdateInfo(_pointCount);
        }

        void Clear()
        {
            // Destroys every spawned button and nulls btnSelected, so Update picks a new selection
            // from the next set.
            _expansionButtons.ForEach(x =>
            {
                x.DestroySelf();
            });
            _expansionButtons.Clear();
            btnSelected = null;
        }

        void UpdateRollButtonState()
        {
            var cost = RerollCost();
            var color = "#eec903";
            var massage = TranslationUtil.GetTermTranslationSafe("UI_Inventory_Button_Reroll");
            btnReroll.Text.text = $"<color=\"white\">{massage}" + $" -<color={color}>{cost}g";
            // Strictly greater: with a cost of 10, gold of 10 leaves the button disabled, while 11
            // enables it.
            btnReroll.IsInteractable = _characterStatProvider.Gold > cost;
        }

        void Reroll()
        {
            var cost = RerollCost();
            // Gold equal to the cost is accepted here; only less than the cost returns without
            // spending.
            if (_characterStatProvider.Gold < cost)
            {
                return;
            }
            _characterActor.RemoveGold(cost, false);
            // Redraws the choices without spending a level-up point.
            LevelUpAction();
        }

        public int RerollCost()
        {
            return 10; 
        }

        void LevelUpAction()
        {
            // Rewrites the remaining-point text and reroll state on every draw, including after
            // each unlock and reroll.
            UpdateInfo(_pointCount);

            Clear();  
            
            var expandableCells = inventoryGrid.AllExpandablesCells();
            // Asks for 5 of the grid's expandable cells; the returned count decides whether any
            // buttons are spawned.
            var rigged = UIInventoryLevelupController.RiggedTake(global::URandom.CreateSeeded(), expandableCells, 5);

            if (rigged.Count == 0)
            {
                Debug.LogWarning("No more expandable cells!");
                // With no cell left to offer, this ends the level-up even if points remain; it
                // plays the finish feedback without spawning buttons.
                EndLevelUp();
                return;
            }
            
            foreach(var t in rigged)
            {
                var gridPosition = t.position;
                LevelUpButtonController button = Instantiate(buttonPrefab, inventoryGrid.UIContainerTransform);

                // Buttons are parented to the grid's UI container and placed at the cell's local
                // position, so each overlays the cell it unlocks.
                button.transform.localPosition = inventoryGrid.LocalPositionForCell(gridPosition);
                button.ExpansionPosition = gridPosition;
                // The button reports its stored grid position, which HandleExpansionClick uses to
                // find it again and unlock that cell.
                button.OnClick += HandleExpansionClick;

                _expansionButtons.Add(button);
            }
            
            // Appear animations start only after every button exists.
            _expansionButtons.ForEach(x =>
            {
                x.PlayAppearAnimation();
            });
        }

        /// <summary>
        /// Handles cell expansion from the level-up pop-up.
        /// </summary>
        /// <param name="gridPosition"></param>
        void HandleExpansionClick(UnityEngine.Vector2Int gridPosition)
        {
            // Finds the clicked button by position; a miss (for example a position with no button)
            // still goes on to unlock the cell.
            var button = _expansionButtons.Find(b => b.ExpansionPosition == gridPosition);

            if (button)
            {
                // Disabled at once so the same cell cannot be requested again while the unlock is
                // in progress.
                button.Interactable = false;
            }

            inventoryGrid.UnlockCell(gridPosition,
                () =>
                {
                    // Everything in this callback waits for the grid to report the unlock
                    // finished; the point is spent only then.
                    _pointCount--;
                    _shopItem3DProvider.HandleOnExpansion();
                    _inventoryTemporary.HandleOnExpansion();

                    if (_characterActor.RebuildStatEachTimeLevelUp)
                    {
                        _characterActor.RebuildStat();
                    }

                    // With 2 points at the start, the first unlock leaves 1 and draws new choices,
                    // and the second leaves 0 and ends the level-up.
                    if (_pointCount > 0)
                    {
                        LevelUpAction();
                    }
                    else
                    {
                        EndLevelUp();
                    }
                });
            
            // Sits right after the unlock request, outside the callback, and reports the
            // unlocked-cell total from the inventory manager as an InventoryLevelCap event.
            ProcessInventoryExpander();
        }

        /// <summary>
        /// Public teardown: destroys the buttons, hides the panel, removes the language listener
        /// and raises OnFinishLevelUp.
        /// </summary>
        public void CleanUpAndFinish()
        {
            Clear();
            
            Hide();

            OnFinishLevelUp?.Invoke();
        }

        void EndLevelUp()
        {
            // Only plays the finish feedback; the buttons and panel stay until CleanUpAndFinish
            // runs.
            feedbackFinishLevelUp.PlayFeedbacks();
        }

        void ProcessInventoryExpander()
        {
            var levelPoint = _inventoryManager.AllCellUnLockInventory();
            _unlockStatusProvider.ProcessEvent(new CollectorEvent()
            {
                eventType = CollectorEventType.InventoryLevelCap,
                value = levelPoint
            });
        }
        
        void Update()
        {
            // Controller input is handled only while the inventory is in the LevelUp state.
            if (_inventoryManager.InventoryState != InventoryState.LevelUp)
            {
                return;
            }
            
            // Outside release builds, Space takes a button from the list and clicks it, then skips
            // the rest of this frame's input.
            if (_gameStateProvider.GameConfig.isReleaseBuild == false && Input.GetKeyDown(KeyCode.Space))
            {
                if (_expansionButtons.Count > 0)
                {
                    var button = _expansionButtons.Pick();
                    
                    HandleExpansionClick(button.ExpansionPosition);
                    return;
                }
            }
            // When control is in the GameUI state, any controller highlight and reroll focus are
            // dropped, so the next switch back starts with a fresh selection.
            if (_cursorManager.GameControlState == ControlState.GameUI)
            {
                if (btnSelected)
                {
                    btnSelected.UnHighlightButtonLevelup();
                    SetRegionReRoll(false);

                    btnSelected = null;
                }
                return;
            }

            // With no selection yet, SelectButton tries to make one; if the list is empty, input
            // waits for a later frame.
            if (btnSelected == null)
            {
                SelectButton();
                
                if (btnSelected == null)
                {
                    return;
                }
            }

            if (Utilities.GetNavigationVector() != Vector2Int.zero)
            {
                if (isMoving)
                {
                    return;
                }

                Vector2Int position = Utilities.GetNavigationVector();
                MoveMouseLevelup(position);
                // Each move starts its own delay coroutine; isMoving blocks further moves until
                // that delay has passed.
                StartCoroutine(DelayMove(_inventoryMovement.TimeDelayMovement));
            }

            // Select either clicks the highlighted expansion button or, when the reroll button has
            // focus, rerolls; both clear the move throttle.
            if (UIGetInputRewired.Instance.GetButtonDown("Select") && !_selectedRoll)
            {
                isMoving = false;
                btnSelected.EmitOnclick();
            }
           
            if (UIGetInputRewired.Instance.GetButtonDown("Select") && _selectedRoll)
            {
                isMoving = false;

                Reroll();
            }
        }

        IEnumerator DelayMove(float timeDelay)
        {
            // Holds isMoving true for timeDelay seconds, unless a Select press clears it sooner.
            isMoving = true;
            yield return new WaitForSeconds(timeDelay);
            isMoving = false;
        }

        /// <summary>
        /// Choosing button level up position 
        /// </summary>
        /// <param name="pos"></param>
        public void MoveMouseLevelup(Vector2Int pos)
        {
            var endPositionX = pos.x;
            var endPositionY = pos.y;
            
            // Clears the old highlight first; the new target is highlighted at the end unless
            // focus moved onto the reroll button.
            btnSelected.UnHighlightButtonLevelup();
            
            // Horizontal input is ignored while the reroll button has focus.
            if (endPositionX != 0 && !_selectedRoll)
            {
                LevelUpButtonController tmpBtn = GetNextButtonLevelup(btnSelected, DirectionAxis.Horizontal, pos.x);
                btnSelected = tmpBtn;
            }

            if (endPositionY != 0)
            {
                // Pressing down from the row with the lowest y moves focus to the reroll button,
                // but only if it is interactable; the selection object stays as it was.
                if (btnSelected.ExpansionPosition.y == MinButtonLevelup().ExpansionPosition.y && endPositionY < 0 && btnReroll.IsInteractable)
                {
                    SetRegionReRoll(true);
                    return;
                }

                // Pressing up from the reroll button returns to the bottom-left button, the one
                // MinButtonLevelup finds.
                if (_selectedRoll && endPositionY > 0)
                {
                    SetRegionReRoll(false);

                    var btnTmp = MinButtonLevelup();

                    btnSelected = btnTmp;
                }
                else
                {
                    LevelUpButtonController tmpBtn = GetNextButtonLevelup(btnSelected, DirectionAxis.Vertical, pos.y);
                    btnSelected = tmpBtn;
                }
            }

            if (!_selectedRoll)
            {
                btnSelected.OnHighlightButtonLevelup();
            }
        }

        /// <summary>
        /// Get next button level up
        /// </summary>
        /// <param name="btnCurrentSelected"></param>
        /// <param name="dir"></param>
        private LevelUpButtonController GetNextButtonLevelup(LevelUpButtonController btnCurrentSelected,DirectionAxis dir,int value)
        {
            // min tracks the smallest off-axis distance found so far; when no button lies in the
            // pressed direction, the current button is returned unchanged.
            int min = int.MaxValue;
            LevelUpButtonController tmpBtn = btnCurrentSelected;
            foreach (var btnExpansionButton in _expansionButtons)
            {
                if (btnExpansionButton != btnCurrentSelected)
                {
                    if (dir == DirectionAxis.Horizontal)
                    {
                        HandlerSelectButtonLevelupHor(btnExpansionButton, ref tmpBtn, ref min,value);
                    }
                    if (dir == DirectionAxis.Vertical)
                    {
                        HandlerSelectButtonLevelupVer(btnExpansionButton, ref tmpBtn, ref min,value);
                    }
                }
            }
            return tmpBtn;
        }
        
        /// <summary>
        /// Selects a level up button 
        /// </summary>
        void SelectButton()
        {
            if (!_selectedRoll)
            {
                RandomPositionCursorLevelup();
            }
            else
            {
                if (_expansionButtons.Count>0)
                {
                    btnSelected = MinButtonLevelup();
                }
            }
        }

        /// <summary>
        /// Picks the lowest y, then the lowest x within that row: for buttons at (3,1), (1,1) and
        /// (2,4) it returns (1,1). LINQ Min throws on an empty list, so at least one button must
        /// exist.
        /// </summary>
        LevelUpButtonController MinButtonLevelup()
        {
            int minY = _expansionButtons.Min(btn => btn.ExpansionPosition.y);
            List<LevelUpButtonController> newList = new List<LevelUpButtonController>();
            _expansionButtons.ForEach(x =>
            {
                if (x.ExpansionPosition.y == minY)
                {
                    newList.Add(x);
                }
            });
            int minX = newList.Min(btn => btn.ExpansionPosition.x);
            var btn = _expansionButtons.Find(x => x.ExpansionPosition == new UnityEngine.Vector2Int(minX, minY));
           return btn;
        }

        private void HandlerSelectButtonLevelupVer(LevelUpButtonController _btnExpansionButton, ref LevelUpButtonController _tmpBtn,ref int _min,int y)
        {
            // Multiplying by the sign of y keeps only buttons strictly ahead in the pressed
            // direction. From (2,3) pressing up (y=1), (4,5) qualifies and so does (2,4); (2,4)
            // wins because its x distance is 0 against 2.
            if ((y * btnSelected.ExpansionPosition.y) < y * _btnExpansionButton.ExpansionPosition.y)
            {
                var distance = Math.Abs(btnSelected.ExpansionPosition.x - _btnExpansionButton.ExpansionPosition.x);
                // On a tie in x distance, the button closer along y wins. Because min starts at
                // int.MaxValue, the first candidate always goes through the less-than branch
                // below.
                if (distance == _min)
                {
                    if ((y * _btnExpansionButton.ExpansionPosition.y) < y * _tmpBtn.ExpansionPosition.y)
                    {
                        _tmpBtn = _btnExpansionButton;
                    }
                }
                if (distance < _min)
                {
                    _min = distance;
                    _tmpBtn = _btnExpansionButton;
                }
            }
        }
        private void HandlerSelectButtonLevelupHor(LevelUpButtonController _btnExpansionButton, ref LevelUpButtonController _tmpBtn,ref int _min,int x)
        {
            // Same rule on the other axis. From (2,3) pressing right (x=1), (4,3) at y distance 0
            // beats (3,5) at distance 2; pressing left (x=-1) keeps only buttons with x below 2.
            if ((x * btnSelected.ExpansionPosition.x) < x * _btnExpansionButton.ExpansionPosition.x)
            {
                var distance = Math.Abs(btnSelected.ExpansionPosition.y - _btnExpansionButton.ExpansionPosition.y);
                if (distance == _min)
                {
                    if ((x * _btnExpansionButton.ExpansionPosition.x) < x * _tmpBtn.ExpansionPosition.x)
                    {
                        _tmpBtn = _btnExpansionButton;
                    }
                }
                if (distance < _min)
                {
                    _min = distance;
                    _tmpBtn = _btnExpansionButton;
                }
            }
        }

        /// <summary>
        /// The highlight and the focus flag change together, so Update's Select handling matches
        /// what is shown.
        /// </summary>
        void SetRegionReRoll(bool isRegionReroll)
        {
            HighlightButtonRoll(isRegionReroll);
            _selectedRoll = isRegionReroll;
        }
        
        public void HighlightButtonRerollStateTransition(bool isHighlight)
        {
            // Looks up the CustomHighlight component on each call, through a different method from
            // HighlightButtonRoll.
            btnReroll.GetComponent<CustomHighlight>().UpdateHighlight(isHighlight);
        }
        
        
        void HighlightButtonRoll(bool isHighlight)
        {
            btnReroll.GetComponent<CustomHighlight>().UpdateHighlightController(isHighlight);
        }
        
        public void RandomPositionCursorLevelup()
        {
            // An empty list leaves btnSelected null, so Update returns and tries again next frame.
            if (_expansionButtons.Count <= 0)
            {
                return;
            }
            // Range with int arguments excludes the upper bound, so any index in the list can be
            // chosen; every other button is then unhighlighted, leaving one lit.
            LevelUpButtonController btnRandom = _expansionButtons[UnityEngine.Random.Range(0, _expansionButtons.Count)];
            btnSelected = btnRandom;
            foreach (var _levelUpButton in _expansionButtons)
            {
                _levelUpButton.UnHighlightButtonLevelup();
            }
            btnRandom.OnHighlightButtonLevelup();
        }
    }
}
