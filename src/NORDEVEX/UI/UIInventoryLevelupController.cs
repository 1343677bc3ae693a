/*
 * Runs a level-up round in which the player spends points unlocking inventory grid cells.
 * BeginLevelUp stores the point count and target grid, shows the panel, raises OnBeginLevelUp and
 * plays the begin feedback. LevelUpAction then places a button over each of up to five cells
 * chosen by RiggedTake. Each click unlocks that cell, spends a point and rebuilds the choices
 * until the points run out, when the finish feedback plays. Clearing the buttons, hiding the panel
 * and raising OnFinishLevelUp happen separately, in CleanUpAndFinish.
 */
using System;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
    [Obsolete]
    public class UIInventoryLevelupController : MonoBehaviour,ILevelUpProvider
    {
        [SerializeField] TextMeshProUGUI txtLevelUpTitle;
        [SerializeField] TextMeshProUGUI txtLevelUpInfo;
        [SerializeField] Button btnReroll;
        [SerializeField] Transform expansionContainer;
        [SerializeField] UIInventoryExpansionButton expansionButtonPrefab;

        [Header("Feedbacks")] 
        [SerializeField] private MMF_Player feedbackBeginLevelUp;
        [SerializeField] private MMF_Player feedbackFinishLevelUp;
        
        List<UIInventoryExpansionButton> _expansionButtons = new List<UIInventoryExpansionButton>();
        /// <summary>
        /// Points left in the current round; decremented for each unlocked cell.
        /// </summary>
        private int _pointCount;
        private InventoryGrid inventoryGrid;
        private IGameStateProvider _gameStateProvider;

        public event Action OnBeginLevelUp;
        public event Action OnFinishLevelUp;
        
        public void Hide()
        {
            gameObject.SetActive(false);
        }

        void Show()
        {
            gameObject.SetActive(true);
        }

        void Start()
        {
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
        }
        
        void UpdateInfo(int pointCount)
        {
            string description = TranslationUtil.GetTermTranslationSafe("UI_Inventory_LevelUp_Description");
            txtLevelUpInfo.text =  description.Replace("{0}",pointCount.ToString());
        }

        public void BeginLevelUp(int points,InventoryGrid targetInventoryGrid)
        {
            // Zero points leaves the panel hidden and raises no events.
            if (points==0) return;
            
            _pointCount = points;
            inventoryGrid = targetInventoryGrid;
            Show();
            OnBeginLevelUp?.Invoke();
            feedbackBeginLevelUp.PlayFeedbacks();
            LevelUpAction();
        }

        private void EndLevelUp()
        {
            feedbackFinishLevelUp.PlayFeedbacks();
        }

        public void CleanUpAndFinish()
        {
            expansionContainer.ClearChildren();
            Hide();
            OnFinishLevelUp?.Invoke();
        }
        
        void LevelUpAction() {
            UpdateInfo(_pointCount);
            // The button list and container are rebuilt from scratch on each pick, because
            // unlocking a cell changes which cells can be expanded and their neighbour counts.
            _expansionButtons.Clear();
            RectTransform containerRect = expansionContainer.GetComponent<RectTransform>();
            expansionContainer.ClearChildren();

            List<GridPositionInfo> allExpandableLocs = inventoryGrid.AllExpandablesCells();
            List<GridPositionInfo> targetedPositions = RiggedTake(URandom.CreateSeeded(), allExpandableLocs, 5);

            // With nothing left to expand, the round ends even though points remain.
            if (targetedPositions.Count == 0)
            {
                Debug.LogWarning("No more expandable cells!");
                EndLevelUp();
                return;
            }

            foreach (GridPositionInfo positionInfo in targetedPositions)
            {
                Vector2Int targetedPoisition = positionInfo.position;
                Vector3[] corners = inventoryGrid.Grid[targetedPoisition].WorldCorners;
                // Corner index 2 of the cell is projected to screen space and then into the
                // container's local space, so the button lines up with that cell under the canvas
                // camera.
                Vector2 screenSpacePosition = RectTransformUtility.WorldToScreenPoint(inventoryGrid.CanvasCamera, corners[2]);
                RectTransformUtility.ScreenPointToLocalPointInRectangle(containerRect, screenSpacePosition, inventoryGrid.CanvasCamera, out Vector2 localPosition);

                UIInventoryExpansionButton button = Instantiate(expansionButtonPrefab, expansionContainer);
                button.ExpansionPosition = targetedPoisition;
                button.GetComponent<RectTransform>().anchoredPosition = localPosition;
                button.OnClick += HandleExpansionClick;
                _expansionButtons.Add(button);
            }
        }

        void Update()
        {
            // Debug shortcut: outside release builds, Space clicks a random offered cell.
            if (!_gameStateProvider.GameConfig.isReleaseBuild && Input.GetKeyDown(KeyCode.Space))
            {
                if (_expansionButtons.Count > 0)
                {
                    UIInventoryExpansionButton randomPick = _expansionButtons.Pick();
                    HandleExpansionClick(randomPick.ExpansionPosition);
                }
            }
        }

        void HandleExpansionClick(Vector2Int gridPosition)
        {
            inventoryGrid.UnlockCell(gridPosition);
            _pointCount--;
            // While points remain, a fresh set of choices is built against the updated grid.
            if (_pointCount > 0)
            {
                LevelUpAction();
            }
            else
            {
                EndLevelUp();
            }       
        }

        //pick a random cell from allExpandableLocs
        //must have count paramenets, except the count of cell has less cells
        public static List<GridPositionInfo> RiggedTake(URandom rand, List<GridPositionInfo> allExpandableLocs, int count)
        {
            // Works on a copy, so removals never touch the caller's list.
            List<GridPositionInfo> allExpandableLocsCopy = new List<GridPositionInfo>(allExpandableLocs);
            List<GridPositionInfo> expandableCellNeighbour3= allExpandableLocsCopy.FindAll(x => x.adjacentUnlockedCells >= 3);

            // Caps the neighbour-biased picks at two in total: one from cells with three or more
            // unlocked neighbours, then the rest from cells with two or more.
            int remainingCountToFind = 2;
            List<GridPositionInfo> targetedPositions = new List<GridPositionInfo>();
            if (expandableCellNeighbour3.Count > 0)
            {
                //foundin list. count to 3 that the most neighbour
                GridPositionInfo position = expandableCellNeighbour3.Pick(rand);
                targetedPositions.Add(position);
                //remove it to list for foundin random
                allExpandableLocsCopy.RemoveAll(x => x.position == position.position);
                remainingCountToFind--;
            }

            if (remainingCountToFind > 0)
            {
                List<GridPositionInfo> expandableCellNeighbour2 = allExpandableLocsCopy.FindAll(x => x.adjacentUnlockedCells >= 2);
                if (expandableCellNeighbour2.Count > 0)
                {
                    var list = expandableCellNeighbour2.RandomTake(remainingCountToFind, rand);
                    foreach (var position in list)
                    {                    
                        targetedPositions.Add(position);
                        allExpandableLocsCopy.RemoveAll(x => x.position == position.position);
                        remainingCountToFind--;
                    }                 
                }             
            }

            // Fills up to count from the remaining cells. Example with count 5: one cell with 3+
            // neighbours and one with 2+ are taken, leaving 3 to pick from the rest. If no cell
            // has 3+ neighbours, two come from the 2+ pool and 3 still remain.
            int cellNeightborToFind = count - targetedPositions.Count;
            List<GridPositionInfo> cellConners = allExpandableLocsCopy.RandomTake(cellNeightborToFind, rand);
            targetedPositions.AddRange(cellConners);

            return targetedPositions;
        }
    }
}
