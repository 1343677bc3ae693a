/*
 * Runs the passive upgrade panel. Initialization, called from Awake and guarded by _initialized,
 * resolves services from CoreLifetimeScope.SharedContainer, finds DataManager, wires the Back and
 * Refund buttons, configures the scroll view and spawns one UIPassiveItem per passive entry.
 * ShowAnimated and HideAnimated fade the root in and out and toggle canMove and the cursor
 * manager's UI mode. UIUpgradeCharacterController on the same object reads CanMove, ItemList and
 * CurrentItem to drive gamepad navigation, and this class calls back into it. DataManager events
 * keep item levels and the refund button current while the object is enabled.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIUpgradeCharacter : MonoBehaviour
    {
        private bool _initialized;
        #region Elements

        [Header("Elements")]
        [SerializeField] private Transform _rootTransform;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private RectTransform container;
        [SerializeField] private UIPassiveItem passiveItemPrefab;
        [SerializeField] private RectTransform contentContainer;
        [SerializeField] private Button buttonBack;
        [SerializeField] private Button buttonRefund;
        [SerializeField] private TextMeshProUGUI textPrice;
        [SerializeField] private Image iconPrice;
        #endregion

        #region Data

        [Header("Data")]
        [SerializeField] private PassiveDataManifest _passiveDataManifest;

        #endregion

        #region Tween

        [Header("Tween")]
        [SerializeField] private float tweenHideDuration = 0.2f;

        [SerializeField] private Ease tweenHideEase = Ease.OutQuad;
        [SerializeField] private float tweenSlideDuration = 0.2f;

        [SerializeField] private Ease tweenSlideEase = Ease.OutQuad;

        #endregion



        #region Feedbacks

        [Header("Feedbacks")]
        [SerializeField] private MMFeedbacks feedbacksRefundButton;

        #endregion

        #region Scroll view

        [SerializeField] private GridLayoutGroup _gridContent;

        [Header("Scroll view")] [SerializeField] private int maxRow = 5;
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private UIScrollBarController _scrollBarController;

        #endregion




        private ISoundPlayer _soundPlayer;
        private ICursorManager _cursorManager;
        private DataManager dataManager;
        private UIUpgradeCharacterController _controller;

        private bool canMove;
        public bool CanMove => canMove;
        /// <summary>
        /// Filled in creation order, which matches the sibling order in contentContainer. The
        /// controller navigates by list index.
        /// </summary>
        private List<UIPassiveItem> itemList = new List<UIPassiveItem>();

        public UIPassiveItem CurrentItem => currentItem;
        /// <summary>
        /// Null means no passive item is highlighted, either because Back or Refund has focus or
        /// because nothing does.
        /// </summary>
        private UIPassiveItem currentItem;
        public List<UIPassiveItem> ItemList => itemList;
        private UIHandlePointer handlePointerButtonBack;
        private UIHandlePointer handlePointerButtonRefund;
        private bool canRefund;
        public Action OnHideUIUpgradeCharacter;
        public Button ButtonBack => buttonBack;
        public Button ButtonRefund => buttonRefund;
        /// <summary>
        /// Read once from GameConfig and truncated to int, so 2.9 becomes 2.
        /// </summary>
        private int priceRefund;

        private void Awake()
        {
            Initialization();
        }

        private void Initialization()
        {
            if (_initialized) return;
            _initialized = true;
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            dataManager = FindObjectOfType<DataManager>();
            handlePointerButtonBack = buttonBack.GetComponent<UIHandlePointer>();
            handlePointerButtonRefund = buttonRefund.GetComponent<UIHandlePointer>();
            _controller = GetComponent<UIUpgradeCharacterController>();
            priceRefund = (int)dataManager.GameConfig.pricePassiveRefund;
            textPrice.text = priceRefund.ToString();
            // Price label and icon are hidden when the refund costs nothing, that is, 0 or less.
            textPrice.gameObject.SetActive(priceRefund > 0);
            iconPrice.gameObject.SetActive(priceRefund > 0);
            
            // Pointer hover on Back or Refund clears any passive highlight.
            if (handlePointerButtonBack)
            {
                handlePointerButtonBack.OnEnter += () =>
                {
                    HoverPassiveItem(null);
                    _soundPlayer.PlayUISound(NORDEVEX.GameSoundID.ShowNotice);
                };
            }
            
            if (handlePointerButtonRefund)
            {
                handlePointerButtonRefund.OnEnter += () =>
                {
                    HoverPassiveItem(null);
                    _soundPlayer.PlayUISound(NORDEVEX.GameSoundID.ShowNotice);
                };
            }

            // The panel starts invisible and inactive. ShowAnimated is required to display it.
            canvasGroup.alpha = 0f;

            _rootTransform.gameObject.SetActive(false);

            buttonBack.onClick.AddListener(() =>
            {
                OnHideUIUpgradeCharacter?.Invoke();
                _soundPlayer.PlayUISound(NORDEVEX.GameSoundID.ClickNormal);
            });
            // With no upgrades bought, refund only plays an error sound. Otherwise it refunds,
            // charges priceRefund from material index 0 when the price is positive, then
            // re-evaluates the button state.
            buttonRefund.onClick.AddListener(() =>
            {
                if (dataManager.PassiveUpgrades.Count == 0)
                {
                    _soundPlayer.PlayUISound(NORDEVEX.GameSoundID.UpgradeErrorMaterial);
                    return;
                }

                dataManager.RefundUpgradePassive();

                if (priceRefund > 0)
                {
                    dataManager.SubMaterial(0,priceRefund);
                }

                _soundPlayer.PlayUISound(NORDEVEX.GameSoundID.UpgradeRefundPass);

                if (feedbacksRefundButton)
                {
                    feedbacksRefundButton.PlayFeedbacks();
                }

                UpdateButtonRefund();
            });

            SetupScrollView();
            InitPassiveDatas();
        }

        private void InitPassiveDatas()
        {
            List<PassiveData> passiveDatas = _passiveDataManifest.CreatePassiveListForPowerUps();


            // Existing children of the container are cleared before spawning. itemList itself is
            // not cleared, which relies on Initialization running only once.
            contentContainer.ClearChildren(true);
            foreach (var passiveData in passiveDatas)
            {
                UIPassiveItem obj = Instantiate(passiveItemPrefab, contentContainer);
                int level = dataManager.GetCurrentUpgradeLevel(passiveData.passiveID);
                UIHandlePointer handlePointer = obj.GetComponent<UIHandlePointer>();
                if (handlePointer != null)
                {
                    // Each lambda captures its own obj, so hovering an item highlights that item.
                    handlePointer.OnEnter += () => { HoverPassiveItem(obj); };
                }

                obj.SetupPassive(passiveData, level);
                obj.HandlePointer.IsHover = false;
                itemList.Add(obj);
            }
        }

        private void SetupScrollView()
        {
            List<PassiveData> passiveDatas = _passiveDataManifest.CreatePassiveListForPowerUps();
            // Scrolling is only enabled when there are more passives than maxRow. For example,
            // with maxRow 5 and 7 passives it turns on, and with a cell height of 100 and spacing
            // of 10 each row is 110 units.
            bool activeScroll = passiveDatas.Count > maxRow;
            float rowHeight = _gridContent.cellSize.y + _gridContent.spacing.y;
            scrollRect.vertical = activeScroll;
            if (activeScroll)
            {
                _scrollBarController.SetupScrollBar(0, maxRow-1, passiveDatas.Count, maxRow, contentContainer, rowHeight);
            }
        }

        public void ShowAnimated(bool useAnimation)
        {
            // Showing an already active panel is a no-op, so the tween and sound are not
            // restarted.
            if (_rootTransform.gameObject.activeSelf) return;
            _rootTransform.gameObject.SetActive(true);
            _soundPlayer.PlayUISound(NORDEVEX.GameSoundID.ClickPause);

            if (useAnimation)
            {

                Sequence sequence = DOTween.Sequence();
                // HandleShow runs when the fade completes, so navigation input is only enabled
                // once fully visible. Join slides the container from x = -1500 to 0 in parallel
                // with the fade.
                sequence.Append(canvasGroup.DOFade(1, tweenHideDuration).SetEase(tweenHideEase).OnComplete(HandleShow));
                container.anchoredPosition = new Vector2(-1500f, container.anchoredPosition.y);
                sequence.Join(container.DOAnchorPosX(0, tweenSlideDuration).SetEase(tweenSlideEase));
            }
            else
            {
                canvasGroup.alpha = 1;
                HandleShow();
            }

        }

        public void HideAnimated(Action callback = null)
        {
            if (!_rootTransform.gameObject.activeSelf) return;
            // Input is turned off immediately, so the controller stops acting during the fade-out.
            // Cleanup waits for OnComplete.
            canMove = false;
            canvasGroup.DOFade(0, tweenHideDuration).SetEase(tweenHideEase).OnComplete(() =>
            {
                _rootTransform.gameObject.SetActive(false);
                _cursorManager.UseUIGame = false;
                if (_controller)
                {
                    _controller.OutButtonBack();
                    _controller.OutButtonRefund();
                }
                HoverPassiveItem(null);
                _scrollBarController.ResetValue();
                callback?.Invoke();
            });
        }

        public void HandleShow()
        {
            canMove = true;
            _cursorManager.UseUIGame = true;
        }

        private void OnEnable()
        {
            // Awake runs before OnEnable on the same component, so dataManager is already set
            // here. The subscriptions are mirrored in OnDisable.
            UpdateButtonRefund();
            dataManager.OnChangeMaterialValue += UpdateButtonRefund;
            dataManager.eventPassiveUpdated += HandleEventPassiveUpdated;
        }

        private void OnDisable()
        {
            dataManager.OnChangeMaterialValue -= UpdateButtonRefund;
            dataManager.eventPassiveUpdated -= HandleEventPassiveUpdated;
        }

        private void HandleEventPassiveUpdated(PassiveID pid)
        {
            // Matches the updated passive by ID. Items without data are skipped, and an unknown ID
            // changes nothing.
            UIPassiveItem uiPassive = itemList.Find(x => x.PassiveData != null && x.PassiveData.passiveID == pid);
            if (uiPassive)
            {
                int level = dataManager.GetCurrentUpgradeLevel(uiPassive.PassiveData.passiveID);
                uiPassive.UpdateData(level);
            }
        }

        //call Event Pointer Enter UI Button Back && Button Refund
        public void HoverPassiveItem(UIPassiveItem passiveItem)
        {
            // Passing null, or an item not in the list, clears every highlight. A match highlights
            // that item, plays the change sound, drops Back and Refund focus and scrolls to the
            // item's sibling index. currentItem is always set to the argument, except when the
            // list is empty.
            if (itemList.Count <= 0) return;
            foreach (UIPassiveItem passive in itemList)
            {
                if (passive == passiveItem)
                {
                    passive.HandlePointer.IsHover = true;
                    _soundPlayer.PlayUISound(NORDEVEX.GameSoundID.HighlightChangeUpgrade);
                    
                    //off highlight button  back and button refund
                    if (handlePointerButtonBack && handlePointerButtonBack.IsHover) handlePointerButtonBack.IsHover = false;
                    
                    
                    if(_controller)
                    {
                        _controller.OutButtonBack();
                        _controller.OutButtonRefund();
                    }
                    _scrollBarController.AutoScroll(passive.transform.GetSiblingIndex());
                }
                else
                {
                    passive.HandlePointer.IsHover = false;
                }
            }
            currentItem = passiveItem;
        }

        private void UpdateButtonRefund()
        {
            // && binds tighter than ||. Refund is disabled when no upgrades exist, or when the
            // price is positive and material2 is below it. For example, a price of 50 with
            // material2 at 30 disables it, and a price of 0 leaves only the upgrade count
            // relevant.
            if (dataManager.PassiveUpgrades.Count == 0 || dataManager.GlobalGameData.material2 < priceRefund && priceRefund > 0)
            {
                canRefund = false;
                // A disabled refund also loses its hover highlight.
                handlePointerButtonRefund.IsHover = canRefund;
            }
            else
            {
                canRefund = true;
            }
            buttonRefund.interactable = canRefund;
            handlePointerButtonRefund.IsActive = canRefund;
        }
    }
}
