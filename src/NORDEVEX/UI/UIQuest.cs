/*
 * Builds and runs the quest grid panel. On first activation it spawns one cell per ConditionData
 * from CollectorManager, then adds empty cells until the minimum grid is full. After that it shows
 * only the cells that match the selected category tab. Each filter pass renumbers the shown cells,
 * resizes the grid content, reconfigures the sibling UIScrollBarController and updates the
 * completion percentage. UIQuestController on the same object reads Items, NumberRowQuest and
 * CanMove to drive gamepad and keyboard navigation, and it calls ShowDetail and HideDetail.
 * ShowAnimated and HideAnimated fade the panel in and out, and navigation is accepted only from
 * HandleShow until a hide starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX.Collector;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIQuest : MonoBehaviour
    {
        #region Variables

        /// <summary>
        /// Guards Initialization so the cells are spawned only once.
        /// </summary>
        private bool _initialized;

        [Header("Elements")] [SerializeField] private Transform _rootTransform;

        [SerializeField] private CanvasGroup canvasGroup;

        [SerializeField] private UIQuestItem questItemPrefab;

        [SerializeField] private UIInforQuest uiInforQuest;

        [SerializeField] private Transform contentTransform;

        [SerializeField] private ScrollRect scrollRect;

        [SerializeField] private UIListQuestCategoryTab listQuestCategoryTab;

        /// <summary>
        /// Minimum number of rows in the grid; multiplied by the cells per row, it sets how many
        /// cells are spawned, empty ones included.
        /// </summary>
        [SerializeField] private int numberRowQuest;

        /// <summary>
        /// Row count above which the content scrolls; it is also passed to the scroll bar as the
        /// number of visible rows.
        /// </summary>
        [SerializeField] private int numberMaxRowQuest;

        [SerializeField] private Button btnBack;

        [SerializeField] private TextMeshProUGUI completionScheduleValue;

        [SerializeField] private RectTransform container;

        [SerializeField] private GameObject bgOverlay;

        /// <summary>
        /// Shared list from CollectorManager, assigned once in Initialization before InitQuest
        /// reads it.
        /// </summary>
        private List<ConditionData> conditionDatas = new List<ConditionData>();

        private ISoundPlayer _soundPlayer;

        private ICursorManager _cursorManager;

        private UIQuestController _controller;

        private UIScrollBarController _scrollBarController;

        /// <summary>
        /// Cells that pass the current filter, in display order; each cell's Id is its index in
        /// this list.
        /// </summary>
        private List<UIQuestItem> items = new List<UIQuestItem>();

        /// <summary>
        /// Every spawned cell, empty padding cells included, in spawn order; it is filled once by
        /// InitQuest and only filtered afterwards.
        /// </summary>
        private List<UIQuestItem> originalItems = new List<UIQuestItem>();

        /// <summary>
        /// True from HandleShow until a hide starts; the controller ignores input while it is
        /// false.
        /// </summary>
        private bool canMove;

        [Header("Tween")] [SerializeField] private float tweenHideDuration = 0.2f;

        [SerializeField] private Ease tweenHideEase = Ease.OutQuad;

        [SerializeField] private float tweenSildeDuration = 0.2f;

        [SerializeField] private Ease tweenSildeEase = Ease.OutQuad;

        public System.Action OnHideUIQuest;

        public Button ButtonBack => btnBack;

        public List<UIQuestItem> Items => items;

        public List<UIQuestItem> OriginalItems => originalItems;

        public bool CanMove => canMove;

        public UIInforQuest InforQuest => uiInforQuest;
        public int NumberRowQuest => numberRowQuest;

        #endregion

        #region Unity Method

        private void Awake()
        {
            Initialization();
        }

        private void Start()
        {
            // Characters is the tab applied when the panel starts.
            OnQuestCategoryTabChanged(UIQuestCategory.Characters);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called from Awake. It resolves services, hides the panel, wires the back button and the
        /// tab events, and spawns the cells, in that order, because InitQuest needs the controller
        /// and the condition list already assigned.
        /// </summary>
        private void Initialization()
        {
            if (_initialized) return;

            _initialized = true;
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _controller = GetComponent<UIQuestController>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _scrollBarController = GetComponent<UIScrollBarController>();
            conditionDatas = CollectorManager.Instance.ConditionProgress;

            _rootTransform.gameObject.SetActive(false);
            canvasGroup.alpha = 0;

            // This handler is subscribed here, so it runs before any handler added to
            // OnHideUIQuest later; the back button only raises the event.
            OnHideUIQuest += () => { _soundPlayer.PlayUISound(GameSoundID.UI_Menu_BACK); };

            btnBack.onClick.AddListener(() => { OnHideUIQuest?.Invoke(); });

            listQuestCategoryTab.Focused = true;
            listQuestCategoryTab.OnActiveTabChanged += (UIQuestCategory cat) => { OnQuestCategoryTabChanged(cat); };
            // Hovering any tab clears the quest hover, which also hides the detail panel.
            listQuestCategoryTab.OnTabHovered += (UIQuestCategory _) =>
            {
                _controller.UpdateHoverQuestItem(null);
            };

            InitQuest();
        }

        /// <summary>
        /// Maps a tab to a predicate over ConditionData. The Characters, Artifacts and General
        /// predicates split the data so that each entry matches exactly one of them, and All passes
        /// null to show every cell.
        /// </summary>
        private void OnQuestCategoryTabChanged(UIQuestCategory category)
        {
            switch (category)
            {
                case UIQuestCategory.All:
                    FilterQuest(null);
                    break;
                case UIQuestCategory.Characters:
                    FilterQuest(condData => condData.unlockItem is CharacterData);
                    break;
                case UIQuestCategory.Artifacts:
                    FilterQuest(condData => condData.unlockItem is InventoryItemData && condData.condition.parameters.requireCharacter);
                    break;
                case UIQuestCategory.General:
                    // General is the complement of Characters and Artifacts: anything that unlocks
                    // neither a character nor an inventory item requiring a character.
                    FilterQuest(condData => !((condData.unlockItem is CharacterData) ||
                        ((condData.unlockItem is InventoryItemData) && condData.condition.parameters.requireCharacter &&
                         condData.unlockItem != null))
                    );
                    break;
            }

            // With a gamepad or keyboard, focus jumps to the first visible item after a tab
            // change, or to none if the filter leaves nothing.
            if (_cursorManager.GameControlState != ControlState.NotControl)
            {
                _controller.CurrentID = 0;
                _controller.UpdateHoverQuestItem(items.Count > 0 ? items[0] : null);
            }
        }

        /// <summary>
        /// Shows each cell the predicate accepts and hides the rest, keeping spawn order. For
        /// example, if cells 0, 2 and 5 pass, they get Ids 0, 1 and 2, which the controller's
        /// index-based navigation and each cell's pointer handlers rely on.
        /// </summary>
        private void FilterQuest(Func<ConditionData, bool> predicate)
        {
            var orgQuestCount = 0;
            var unlockedCount = 0;
            items.Clear();
            foreach (var quest in originalItems)
            {
                if (predicate == null || predicate(quest.Data))
                {
                    quest.gameObject.SetActive(true);
                    quest.Id = items.Count;

                    orgQuestCount++;
                    // The completion figure counts only the cells that pass the filter.
                    unlockedCount += quest.Data.isUnlocked ? 1 : 0;

                    items.Add(quest);
                }
                else
                {
                    quest.gameObject.SetActive(false);
                }
            }

            // The grid is resized to the filtered count, so a short list shrinks it back to the
            // minimum rows.
            RecalculateQuestViewbox(orgQuestCount, out var onPanelQuestItemSlotCount);
            UpdateOverallCompletionProgressText(unlockedCount, orgQuestCount);
        }

        /// <summary>
        /// Sizes the content for at least numberRowQuest full rows, or more if the count needs
        /// them, and enables scrolling past numberMaxRowQuest rows. Example: 5 per row and 3
        /// minimum rows give 15 slots, and 17 quests raise this to 17. That is 3.4 rows, rounded up
        /// to 4, so with numberMaxRowQuest at 3 the content scrolls and is 4 × (cell height +
        /// spacing) + bottom padding tall.
        /// </summary>
        private void RecalculateQuestViewbox(int orgQuestCount, out int onPanelQuestItemSlotCount)
        {
            var numberInRow = GetNumberInRow();
            var maxQuestDisplay = numberInRow * numberRowQuest;
            onPanelQuestItemSlotCount = 0;

            // With zero cells per row, scrolling is off and zero slots are reported, so InitQuest
            // spawns nothing.
            if (maxQuestDisplay == 0)
            {
                scrollRect.vertical = false;
                return;
            }

            if (orgQuestCount > maxQuestDisplay)
            {
                maxQuestDisplay = orgQuestCount;
            }

            onPanelQuestItemSlotCount = maxQuestDisplay;


            var gLayout = contentTransform.GetComponent<GridLayoutGroup>();
            var rectTransform = contentTransform.GetComponent<RectTransform>();

            var numberRow = maxQuestDisplay * 1f / numberInRow;
            var totalRow = Mathf.FloorToInt(numberRow);
            // Rounds the row count up, so a partly filled last row still gets its height.
            totalRow = numberRow - totalRow > 0 ? totalRow + 1 : totalRow;
            var isScroll = totalRow > numberMaxRowQuest;

            var heightItem = gLayout.cellSize.y + gLayout.spacing.y;

            scrollRect.vertical = isScroll;
            rectTransform.sizeDelta =
                new Vector2(rectTransform.rect.width, totalRow * heightItem + gLayout.padding.bottom);

            // ResetValue acts only once a scroll bar was set up by an earlier call, so on the very
            // first call it does nothing.
            _scrollBarController.ResetValue();
            if (isScroll)
                _scrollBarController.SetupScrollBar(0, numberMaxRowQuest - 1, totalRow, numberMaxRowQuest,
                    rectTransform, heightItem);
        }

        /// <summary>
        /// lockedCount receives the number of shown cells, not a locked count.
        /// </summary>
        private void UpdateOverallCompletionProgressText(int unlockedCount, int lockedCount)
        {
            // Floors, so 2 of 3 shows 66%. Zero quests shows 0%.
            var percent = lockedCount > 0 ? Mathf.FloorToInt(unlockedCount * 1f / lockedCount * 100) : 0;
            completionScheduleValue.text = $"{percent}%";
        }

        /// <summary>
        /// Spawns onPanelQuestItemSlotCount cells. If there are fewer conditions than the grid's
        /// minimum slots, the extra cells get null data and appear empty.
        /// </summary>
        private void InitQuest()
        {
            var numberQuest = conditionDatas.Count;
            RecalculateQuestViewbox(numberQuest, out var onPanelQuestItemSlotCount);
            // OrderByDescending on a bool puts entries whose prerequisites are met first, and LINQ
            // ordering is stable, so each group keeps the collector's order.
            var posibleQuests = conditionDatas
                .OrderByDescending(condData => CollectorManager.Instance.CheckPrerequisiteUnlockCondition(condData))
                .ToList();

            for (var i = 0; i < onPanelQuestItemSlotCount; i++)
            {
                var item = Instantiate(questItemPrefab, contentTransform);
                if (i < posibleQuests.Count)
                {
                    item.SetData(posibleQuests[i], _controller);
                }
                else
                {
                    item.SetData(null, _controller);
                }

                originalItems.Add(item);
            }
        }

        /// <summary>
        /// Does nothing if the panel is already open. With animation, the fade and the slide run
        /// together and HandleShow waits for the fade to finish, so input stays off during the
        /// tween; without animation, input starts at once.
        /// </summary>
        public void ShowAnimated(bool useAnimation)
        {
            if (_rootTransform.gameObject.activeSelf) return;

            _rootTransform.gameObject.SetActive(true);
            _soundPlayer.PlayUISound(GameSoundID.UI_Screen_OPEN);

            bgOverlay.SetActive(true);
            if (useAnimation)
            {
                //Fade
                var seq = DOTween.Sequence();
                seq.Append((canvasGroup.DOFade(1, tweenHideDuration))
                    .SetEase(tweenHideEase).OnComplete(HandleShow));

                //Slide Panel
                container.anchoredPosition = new Vector2(-1500f, container.anchoredPosition.y);
                // Joined to the fade: the panel starts 1500 units to the left and slides to x = 0.
                seq.Join(container.DOAnchorPosX(0, tweenSildeDuration)
                    .SetEase(tweenSildeEase));
            }
            else
            {
                canvasGroup.alpha = 1;
                HandleShow();
            }

            DataManager.Instance.ActivateMonolith();
        }

        /// <summary>
        /// Returns without calling callback if the panel is already hidden. canMove drops at once
        /// so no navigation happens during the fade, while deactivation, cursor release, scroll and
        /// hover reset and the callback all wait for the fade to end.
        /// </summary>
        public void HideAnimated(Action callback)
        {
            if (!_rootTransform.gameObject.activeSelf) return;

            canMove = false;
            (canvasGroup.DOFade(0, tweenHideDuration)).SetEase(tweenHideEase).OnComplete(() =>
            {
                //Fade
                _rootTransform.gameObject.SetActive(false);
                bgOverlay.SetActive(false);

                _cursorManager.UseUIGame = false;

                _scrollBarController.ResetValue();
                _controller.CurrentID = 0;
                _controller.UpdateHoverQuestItem(null);
                callback?.Invoke();
            });
        }

        /// <summary>
        /// Enables input, hands the cursor to the UI and, under gamepad or keyboard control,
        /// selects the first shown cell. It then refreshes every cell's icons, so lock and
        /// completion state are current each time the panel opens.
        /// </summary>
        public void HandleShow()
        {
            canMove = true;
            _cursorManager.UseUIGame = true;
            if (_cursorManager.GameControlState != ControlState.NotControl)
            {
                _controller.CurrentID = 0;
                _controller.UpdateHoverQuestItem(items.Count > 0 ? items[0] : null);
            }

            if (originalItems != null && originalItems.Count > 0)
            {
                foreach (UIQuestItem item in originalItems) item.UpdateIconQuest();
            }
        }

        public void ShowDetail(bool useAnimation, UIQuestItem item)
        {
            uiInforQuest.Show(true, item.Data, item.IsLock);
        }

        public void HideDetail()
        {
            uiInforQuest.HideInfor();
        }

        /// <summary>
        /// Number of cells that fit across the content width, floored; for example, width 1000 with
        /// 180-wide cells and 20 spacing gives 5. Returns 0 if the grid layout or RectTransform is
        /// missing.
        /// </summary>
        public int GetNumberInRow()
        {
            var gLayout = contentTransform.GetComponent<GridLayoutGroup>();
            var rectTransform = contentTransform.GetComponent<RectTransform>();

            if (gLayout != null && rectTransform)
            {
                var numberInRow = Mathf.FloorToInt(rectTransform.rect.width / (gLayout.cellSize.x + gLayout.spacing.x));
                return numberInRow;
            }

            return 0;
        }

        #endregion
    }
}
