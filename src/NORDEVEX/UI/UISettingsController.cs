/*
 * Drives keyboard and gamepad navigation of the settings screen. It tracks the active tab, the
 * selected row inside that tab and whether focus sits on the Back button. Each frame Update reads
 * Select and Back, then tab switching, then the navigation axis. The axis moves the selection
 * vertically or sends left and right to the selected row's toggle controller. The rows of the
 * current tab live in a static list, and the next selection index is static too, so hovered rows
 * can set it through SetNextIndexItemInTab. A change always reaches the screen through
 * UpdateItemInTab, which makes the next index current and redraws every row. While
 * isControlElement is set, an open dropdown owns input: Select and Back go to the dropdown events,
 * and tab switching and axis navigation stop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NORDEVEX.UI {
public class UISettingsController : MonoBehaviour, IUISettingsController
{
    [SerializeField] private List<UISettingsScreenTab> tabs;
    [SerializeField] private GameObject panelMain;
    
    // store the current tabs index
    private int currentTabIndex = -1;

    private UISettings uiSettingScreen;

    [Header("Scroll view")]
    [SerializeField] private UIScrollBarController _scrollBarController;
    
    // store the current selected item index
    private int currentSelectedItemIndex;

    /// <summary>
    /// Pending selection written by navigation and pointer hover; UpdateItemInTab copies it into
    /// currentSelectedItemIndex.
    /// </summary>
    private static int nextSelectedItemIndex;
    

    [SerializeField] private int maxNumberRow;

    [SerializeField] private float repeatDelay = 0.5f;
    
    [SerializeField] private float inputActionsPerSecond = 10f;
    
    [SerializeField] private float timeWaitHideHover = 0.2f;
    
    /// <summary>
    /// True while an option's dropdown is open; set by the screen mode row's Action and cleared by
    /// Select, Back or ExitSelectDropDown.
    /// </summary>
    private bool isControlElement;
    
    /// <summary>
    /// True while focus is on the Back button instead of a row.
    /// </summary>
    private bool isButtonBack;
    
    public bool IsControlElement
    {
        get => isControlElement;
        set => isControlElement = value;
    }
        
    /// <summary>
    /// Blocks axis navigation briefly after focus leaves the Back button.
    /// </summary>
    private bool isWait;

    /// <summary>
    /// Makes the next UpdateItemInTab change highlights at once instead of tweening them.
    /// </summary>
    private bool isSwitchTab;

    /// <summary>
    /// consecutiveMoveCount, lastMoveVector and prevActionTime drive the hold-to-repeat timing in
    /// HandleAxisController.
    /// </summary>
    private int consecutiveMoveCount;

    private Vector2 lastMoveVector;
    
    private float prevActionTime;

    public Action OnHideDropdown;

    public Action OnSelectDropdown;

    /// <summary>
    /// Selectable rows of the current tab in hierarchy order; this order is the navigation order.
    /// </summary>
    private static List<UISettingScreenSelectable> itemsInTab = new List<UISettingScreenSelectable>();

    #region MONOBEHAVIOUR
    private void Awake()
    {
        uiSettingScreen = GetComponent<UISettings>();
    }

    private void OnEnable()
    {
        // Each time the screen opens it starts on the first row of the GRAPHICS tab.
        currentSelectedItemIndex = nextSelectedItemIndex = 0;
        SwitchTab(UISettingScreenTabID.GRAPHICS, false);
    }

    private void OnDisable()
    {
        tabs[currentTabIndex].HideTab();
        currentSelectedItemIndex = nextSelectedItemIndex = 0;
        // Resetting to -1 makes the next OnEnable rebuild the GRAPHICS tab, even if it was the
        // last tab shown.
        currentTabIndex = -1;
    }
    #endregion
    
    /// <summary>
    /// Finds the child of panelMain named after the tab enum value and takes its selectable rows.
    /// GetComponentsInChildren skips inactive objects, so hidden rows are left out.
    /// </summary>
    private void GetListItemInTab(UISettingScreenTabID tabID)
    {
        itemsInTab = new List<UISettingScreenSelectable>(
            panelMain.transform.Find(tabID.ToString()).GetComponentsInChildren<UISettingScreenSelectable>());
    }

    /// <summary>
    /// An empty list is filled from the current tab first. The row equal to the next index is shown
    /// selected and every other row is hidden, with isSwitchTab deciding between instant and
    /// tweened highlights. Because isSwitchTab is then cleared, only the first redraw after a tab
    /// switch is instant.
    /// </summary>
    public void UpdateItemInTab()
    {
        if (itemsInTab.Count == 0)
        {
            GetListItemInTab((UISettingScreenTabID) currentTabIndex);
        }
        currentSelectedItemIndex = nextSelectedItemIndex;
        isButtonBack = false;
        uiSettingScreen.HoverButtonBack.HideHover();

        foreach (var t in itemsInTab)
        {
            if (t == itemsInTab[nextSelectedItemIndex])
            {
                t.ShowSelected(isSwitchTab);
            }
            else
            {
                t.HideSelected(isSwitchTab);
            }
        }

        isSwitchTab = false;
    }

    /// <summary>
    /// Hides every row at once, used when focus moves to the Back button.
    /// </summary>
    public void HideAllItenInTab()
    {
        if (itemsInTab.Count == 0)
        {
            GetListItemInTab((UISettingScreenTabID) currentTabIndex);
        }

        currentSelectedItemIndex = nextSelectedItemIndex;
        foreach (var t in itemsInTab)
        {
            t.HideSelected(true);
        }
    }

    /// <summary>
    /// Rebuilds the row list, needed after rows in the current tab are activated or deactivated,
    /// then redraws.
    /// </summary>
    public void UpdateCurrentItemsInTab()
    {
        GetListItemInTab((UISettingScreenTabID) currentTabIndex);
        UpdateItemInTab();
    }
    
    public void SwitchTab(UISettingScreenTabID tabID, bool useTween)
    {
        if ((int) tabID == currentTabIndex)
            return;

        currentSelectedItemIndex = nextSelectedItemIndex = 0;
        
        // Clearing the list makes UpdateItemInTab collect the new tab's rows.
        itemsInTab.Clear();
        
        if (currentTabIndex >= 0)
        {
            tabs[currentTabIndex].HideTabTween();
        }
            
        // set current tab index
        currentTabIndex = (int) tabID;

        tabs[currentTabIndex].ShowTab(useTween);
        isSwitchTab = true;
        // The select sound plays only when useTween is set, as in tab switches from input, not
        // when the screen opens.
        if (useTween)
        {
            SoundManager.Instance.PlayUISound(GameSoundID.StoreItemSelect);
        }
        UpdateItemInTab();

        if (itemsInTab.Count <= 0)
        {
            return;
        }
        
        var gridLayoutGroup = tabs[currentTabIndex].ContentRectTransform.GetComponent<GridLayoutGroup>();
        if (gridLayoutGroup == null)
            return;
        
        // Content height assumes one row per grid line: rows × (cell + spacing) + padding − one
        // trailing spacing. For example, cell 80, spacing 10, 5 rows and padding 20 top and bottom
        // gives 90 × 5 + 40 − 10 = 480.
        tabs[currentTabIndex].ContentRectTransform.sizeDelta = new Vector2(
            tabs[currentTabIndex].ContentRectTransform.sizeDelta.x,
            (gridLayoutGroup.cellSize.y + gridLayoutGroup.spacing.y) * itemsInTab.Count + gridLayoutGroup.padding.top + gridLayoutGroup.padding.bottom - gridLayoutGroup.spacing.y);
        
        // Up to maxNumberRow rows fit without scrolling. Beyond that, the scroll bar is set up
        // with rows 0 to maxNumberRow − 1 visible and a step of one row height.
        if (itemsInTab.Count <= maxNumberRow)
        {
            tabs[currentTabIndex].ScrollRect.vertical = false;
            _scrollBarController.IsSetup = false;
        }
        else
        {
            tabs[currentTabIndex].ScrollRect.vertical = true;
            _scrollBarController.SetupScrollBar(0, maxNumberRow - 1, itemsInTab.Count, maxNumberRow,
                tabs[currentTabIndex].ContentRectTransform, gridLayoutGroup.cellSize.y + gridLayoutGroup.spacing.y);
        }
    }
    
    private void Update()
    {
        // Select and Back run before the isControlElement check, so they still reach an open
        // dropdown. Tab switching and axis navigation are skipped while it is open, and axis
        // navigation is also skipped while the Back button has focus or during WaitHideHover.
        HandleAction();
        
        HandleBackButton();
        if (isControlElement)
        {
            return;
        }
        // controller tab
        HandleSwitchTab();
        
        if (isButtonBack || isWait)
        {
            return;
        }
        HandleAxisController();
    }

    private void HandleAxisController()
    {
        float now = Time.unscaledTime;
        var navVector = global::Utilities.GetNavigationVector();
        Vector2 inputVector = new Vector2(navVector.x, navVector.y);
        // Releasing the input resets the repeat counter, so the next press acts as soon as the
        // base throttle allows.
        if (Mathf.Approximately(inputVector.x, 0) && Mathf.Approximately(inputVector.y, 0))
        {
            consecutiveMoveCount = 0;
            return;
        }
        // Hold-to-repeat timing. A press in the same direction as the last one waits repeatDelay
        // after the first step, and every other step waits 1 / inputActionsPerSecond. Holding down
        // with the defaults moves at t = 0, again after 0.5 s, then every 0.1 s.
        var move = Vector2.Dot(inputVector, lastMoveVector) > 0;
        if (move && consecutiveMoveCount == 1)
        {
            if (now <= prevActionTime + repeatDelay)
                return;
        }
        else
        {
            if (now <= prevActionTime + (1f / inputActionsPerSecond))
                return;
        }

        if (inputVector != Vector2.zero)
        {
            // Vertical input wins when both axes are non-zero.
            if (inputVector.y != 0 )
                HandleVerticalNavigation(inputVector.y);
            else if (inputVector.x != 0)
                HandleHorizontalNavigation(inputVector.x);
            
            // A change of direction restarts the count at 1, so the next repeat in that direction
            // waits repeatDelay again.
            if (!move)
                consecutiveMoveCount = 0;
            consecutiveMoveCount++;
        
            prevActionTime = now;
            lastMoveVector = inputVector;
        }
        else
        {
            consecutiveMoveCount = 0;
        }
    }

    /// <summary>
    /// Left and right go to the selected row's toggle controller; rows without one ignore them.
    /// </summary>
    private void HandleHorizontalNavigation(float hor)
    {
        if (itemsInTab.Count == 0) return;
        var controller = itemsInTab[currentSelectedItemIndex].ToggleController;
        if (controller == null) return;
        if (hor > 0)
        {
            controller.Next();
        }
        else if (hor < 0)
        {
            controller.Previous();
        }
    }
    
    private void HandleVerticalNavigation(float ver)
    {
        if (itemsInTab.Count == 0) 
            return;
        
        if (isButtonBack == false)
        {
            uiSettingScreen.HoverButtonBack.HideHover();
        }
        
        if (ver > 0)
        {
            // Moving up stops at the first row.
            nextSelectedItemIndex = nextSelectedItemIndex > 0 ? nextSelectedItemIndex - 1 : 0;
            EventSystem.current.SetSelectedGameObject(null);
        }
        else if (ver < 0)
        {
            nextSelectedItemIndex = nextSelectedItemIndex + 1;
            // Moving down past the last row moves focus to the Back button and returns before the
            // redraw.
            if (nextSelectedItemIndex > itemsInTab.Count - 1)
            {
                OnHoverButtonBack();
                return;
            }
            
            EventSystem.current.SetSelectedGameObject(null);
        }

        uiSettingScreen.HoverButtonBack.HideHover();
        // Scrolls so the new row is visible before the highlight is redrawn.
        _scrollBarController.AutoScroll(nextSelectedItemIndex); 
        UpdateItemInTab();
    }

    private void HandleSwitchTab()
    {
        int? tabID = null;
        if (UIGetInputRewired.Instance.GetButtonDown("Switch Left"))
        {
            // Tab changes stop at the first and last tab without wrapping. If both buttons are
            // pressed in one frame, Switch Right wins because it is checked last.
            tabID = (currentTabIndex > 0) ? (currentTabIndex - 1) : 0;
        }
        
        if (UIGetInputRewired.Instance.GetButtonDown("Switch Right"))
        {
            int enumLength = Enum.GetValues(typeof(UISettingScreenTabID)).Length;
            tabID = (currentTabIndex < enumLength - 1) ? (currentTabIndex + 1) : enumLength - 1;
        }

        if (!tabID.HasValue || tabID == currentTabIndex)
        {
            return;
        }
        
        SwitchTab((UISettingScreenTabID) tabID, true);
    }

    private void HandleAction()
    {
        if (itemsInTab.Count == 0) return;
        // The row is picked by the pending index but Action receives currentSelectedItemIndex.
        // Rows without a toggle controller ignore Select.
        var controller = itemsInTab[nextSelectedItemIndex].ToggleController;
        
        if (controller == null) return;
        if (isButtonBack)
        {
            return;
        }
        
        if (UIGetInputRewired.Instance.GetButtonDown("Select"))
        {
            if (isControlElement)
            {
                // With a dropdown open, Select goes to OnSelectDropdown and ends dropdown mode
                // instead of activating the row again.
                OnSelectDropdown?.Invoke();
                isControlElement = false;
            }
            else if (isControlElement == false)
            {
                controller.Action(currentSelectedItemIndex);
            }
            
        }
        
    }

    private void HandleBackButton()
    {
        if (UIGetInputRewired.Instance.GetButtonDown("Back"))
        {
            // Back first closes an open dropdown; only with none open does it close the settings
            // screen.
            if (isControlElement)
            {
                EventSystem.current.SetSelectedGameObject(null);
                SoundManager.Instance.PlayThrottledUISound(GameSoundID.StoreItemHover);
                OnHideDropdown?.Invoke();
                isControlElement = false;
            }
            else if (isControlElement == false)
            {
                TAGameManager.Instance.HideUISettings();
                SoundManager.Instance.PlayUISound(GameSoundID.StoreItemSelect);
            }
        }
        
        if (isButtonBack)
        {   
            // While the Back button has focus, Select plays its feedback and closes settings, and
            // pushing up returns to the rows through WaitHideHover.
            if (isControlElement)
                return;
            if (UIGetInputRewired.Instance.GetButtonDown("Select"))
            {
                uiSettingScreen.HoverButtonBack.OnFeedback(() =>
                {
                    TAGameManager.Instance.HideUISettings();
                });
            }
            else if (global::Utilities.GetNavigationVector().y > 0)
            {
                StartCoroutine(WaitHideHover());
            }
        }
    }

    /// <summary>
    /// isControlElement is cleared after 0.05 s of unscaled time rather than at once, so for that
    /// short window Select still goes to OnSelectDropdown instead of a row's Action.
    /// </summary>
    public void ExitSelectDropDown()
    {
        SoundManager.Instance.PlayUISound(GameSoundID.StoreItemBack);
        DOTween.Sequence().AppendInterval(0.05f).AppendCallback(ActiveSubmitEvent).SetUpdate(true);
    }

    private void ActiveSubmitEvent()
    {
        isControlElement = false;
    }
    
    public void OnHoverButtonBack()
    {
        HideAllItenInTab();
        uiSettingScreen.HoverButtonBack.ShowHover();
        isButtonBack = true;
        // Setting the pending index to the last row makes moving back up land on the last row.
        nextSelectedItemIndex = itemsInTab.Count - 1;
    }

    /// <summary>
    /// Called by hovered rows. Nothing happens while the list is empty.
    /// </summary>
    public static void SetNextIndexItemInTab(UISettingScreenSelectable item)
    {
        if (itemsInTab.Count == 0)
        {
            return;
        }

        nextSelectedItemIndex = itemsInTab.IndexOf(item);
    }
    
    /// <summary>
    /// UpdateItemInTab highlights the last row again and clears isButtonBack. isWait then blocks
    /// axis navigation for timeWaitHideHover of real time, so the same up input does not also move
    /// the selection.
    /// </summary>
    private IEnumerator WaitHideHover()
    {
        isWait = true;
        UpdateItemInTab();
        yield return new WaitForSecondsRealtime(timeWaitHideHover);
        isWait = false;
    }
}
}
