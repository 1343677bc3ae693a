/*
 * Gamepad navigation for the stat panel. It acts only while an item description is open, the stat
 * menu region is current and the manager allows panel movement. Each frame it handles Back, then
 * the switch buttons, then the axis; Back and switch set flags that make the axis handler skip
 * that same frame. Vertical input steps the manager's current stat index: moving up past the first
 * row opens the class perk info, and moving down from there returns to row 0. Repeats are paced by
 * unscaled time: repeatDelay before the first repeat in one direction, otherwise 1 /
 * inputActionsPerSecond.
 */
using NORDEVEX;
using NORDEVEX.UI;
using UnityEngine;



public class UIStatPanelMovement : MonoBehaviour
{
    [SerializeField] private float repeatDelay = 0.5f;
    /// <summary>
    /// At the default of 10, moves other than the first repeat must be more than 0.1 s apart.
    /// </summary>
    [SerializeField] private float inputActionsPerSecond = 10.0f;
    private UIDescriptionStatManager _descriptionStatManager;
    private IInventoryMovement _inventoryMovement;
    private IInventoryManager _inventoryManager;


    /// <summary>
    /// Repeat state carried between frames: how many moves in a row went the same way, the last
    /// move's vector and its unscaled time.
    /// </summary>
    private int consecutiveMoveCount;
    private Vector2 lastMoveVector;
    private float prevActionTime;

    private bool isButtonBack;
    private bool isButtonSwitch;

    private void Start()
    {
        _descriptionStatManager = GetComponent<UIDescriptionStatManager>();
        _inventoryMovement = VContainer.IObjectResolverExtensions.Resolve<IInventoryMovement>(CoreLifetimeScope.SharedContainer);
        _inventoryManager = VContainer.IObjectResolverExtensions.Resolve<IInventoryManager>(CoreLifetimeScope.SharedContainer);
    }
    // Update is called once per frame
    void Update()
    {
        if (_inventoryManager.InventoryState != InventoryState.ShowDescriptionItem) return;
        if (_inventoryMovement.CurrentRegion != Region.StatMenu) return;
        if (!_descriptionStatManager.IsMoveStatPanel) return;
        HandleButtonBack();
        HandleSwitchButton();
        HandleAxisController();

    }

    private void HandleSwitchButton()
    {
        if (UIGetInputRewired.Instance.GetButtonDown("Switch Left"))
        {
            isButtonSwitch = true;
            _inventoryMovement.IsHaveHighlightCellObject = true;
            // Switch Left returns focus to the inventory grid at half of GridSize and lights the
            // highlighted cell.
            _inventoryMovement.SetCurrentRegionInventory(_inventoryMovement.GridSize / 2);
        }
        else if (UIGetInputRewired.Instance.GetButtonDown("Switch Right"))
        {
            isButtonSwitch = true;
            // Switch Right leaves the panel and moves focus to the next-level button region.
            _descriptionStatManager.OutStatPanel();
            _inventoryManager.HighlightBtnNextLevel(true);
            _inventoryMovement.CurrentRegion = Region.OtherButtons;
        }

        // Either switch also closes the perk info if it was open.
        if (isButtonSwitch && _descriptionStatManager.IsRegionInforPerk)
        {
            _descriptionStatManager.IsRegionInforPerk = false;
            _descriptionStatManager.EmitHideCharacterClassInforPerk();
        }
    }
    private void HandleAxisController()
    {
        // A flag set earlier this frame is consumed here, so the axis is ignored on the frame Back
        // or a switch fired.
        if (isButtonBack)
        {
            isButtonBack = false;
            return;
        }

        if (isButtonSwitch)
        {
            isButtonSwitch = false;
            return;
        }

        float time = Time.unscaledTime;
        Vector2 navigationVector = (Vector2)Utilities.GetNavigationVector();

        // Between movements, reset count and return
        if (Mathf.Approximately(navigationVector.x, 0f) && Mathf.Approximately(navigationVector.y, 0f))
        {
            consecutiveMoveCount = 0;
            return;
        }

        // Check if this movement is the same direction as the prior movement
        bool sameDirection = Vector2.Dot(navigationVector, lastMoveVector) > 0f;

        // If there were prior movements in the same direction, check for either the "1st repeat" or the "subsequent repeats" delay.
        if (sameDirection && consecutiveMoveCount == 1)
        {
            // Require the "1st repeat" delay
            if (time <= prevActionTime + repeatDelay) return;
        }
        else
        {
            // Require the "subsequent repeats" delay
            if (time <= prevActionTime + 1f / inputActionsPerSecond) return;
        }

        if (navigationVector != Vector2.zero)
        {
            // Only the vertical component moves the selection, but horizontal input still counts
            // as an action for timing and repeat state.
            if (navigationVector.y != 0)
            {
                if (_descriptionStatManager.IsRegionInforPerk)
                {
                    HandleAxisControllerInforPerk();
                }
                else
                {
                    HandleVerticalNavigation(navigationVector.y);
                }
            }

            // Different movements in a row can reset count
            if (!sameDirection) consecutiveMoveCount = 0;

            // Increment count and store the time and move vector for the next movement
            consecutiveMoveCount++;
            prevActionTime = time;
            lastMoveVector = navigationVector;
        }
        else
        {
            consecutiveMoveCount = 0;
        }
    }

    private void HandleButtonBack()
    {
        if (UIGetInputRewired.Instance.GetButtonDown("Back"))
        {
            isButtonBack = true;
            // Back sends focus to the inventory's first cell, leaves the panel and closes the perk
            // info.
            _inventoryMovement.SetCurrentRegionInventory(Vector2Int.zero);
            _descriptionStatManager.OutStatPanel();
            _descriptionStatManager.IsRegionInforPerk = false;
            _descriptionStatManager.EmitHideCharacterClassInforPerk();
        }

    }
    private void HandleVerticalNavigation(float ver)
    {
        // Up selects the previous row; from row 0 it leaves the rows, keeps panel movement enabled
        // and opens the perk info region.
        if (ver > 0)
        {
            int index = _descriptionStatManager.CurrentIndex - 1;
            if (index < 0)
            {
                _descriptionStatManager.OutStatPanel();
                _descriptionStatManager.IsMoveStatPanel = true;
                _descriptionStatManager.EmitOnShowCharacterClassInforPerk();
                _descriptionStatManager.IsRegionInforPerk = true;

                return;
            }
            _descriptionStatManager.UpdateCurrentStat(index);
        }
        else if (ver < 0)
        {
            int index = _descriptionStatManager.CurrentIndex + 1;
            // Down stops at the last row; with 5 rows, index 4 stays at 4.
            if (index > _descriptionStatManager.StatValues.Count - 1)
                index = _descriptionStatManager.StatValues.Count - 1;
            _descriptionStatManager.UpdateCurrentStat(index);
        }
    }

    private void HandleAxisControllerInforPerk()
    {
        if (!_descriptionStatManager.IsRegionInforPerk)
            return;

        // The navigation vector is read again here; only a downward press leaves the perk info,
        // selecting row 0, and upward input does nothing.
        if (Utilities.GetNavigationVector().y < 0)
        {
            _descriptionStatManager.UpdateCurrentStat(0);
            _descriptionStatManager.EmitHideCharacterClassInforPerk();
            _descriptionStatManager.IsRegionInforPerk = false;
        }
    }
}
