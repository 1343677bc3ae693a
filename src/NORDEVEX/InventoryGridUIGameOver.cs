/*
 * Builds the inventory grid shown at game over and plays each cell's show animation when that cell
 * is unlocked. CreateGrid fills the grid and keeps a typed array of the game-end slot views.
 * OnCellUnlocked uses that array with the duration and SetupCellShow assigned beforehand through
 * the write-only properties. Placed items are set to zero scale and their shadows are turned off.
 */
using NORDEVEX.FSM;
using NORDEVEX.UI;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.Rendering;
using VContainer;

namespace NORDEVEX
{
  public class InventoryGridUIGameOver : SuperInventoryGrid
  {
    private float _durationShowCell;
    public float DurationShowCellTween
    {
      set => _durationShowCell = value;
    }
    private SetupCellShow _setupCellShow;
    public SetupCellShow SetupCellShow
    {
      set => _setupCellShow = value;
    }
    private GridSlotView3DGameEnd[,] _gridSlot;
    public override void Initialization()
    {
      if (_initialized) return;
      _initialized = true;
      _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
    }
    public void CreateGrid(int width, int height)
    {
      gridWidth = width;
      gridHeight = height;
      // The array is indexed [x, y] and must exist before OnCellUnlocked runs. If a slot's view is
      // not a GridSlotView3DGameEnd, the as cast stores null for it.
      _gridSlot = new GridSlotView3DGameEnd[width, height];
      _grid = new Grid<GridSlot>(gridWidth, gridHeight, (grid, x, y) =>
          {
            var slot = InstantiateSlotUI();
            // GetComponentsInChildren includes the slot's own transform, so the whole slot
            // hierarchy moves to the InventoryEndGameUI layer.
            foreach (var trans in slot.GetComponentsInChildren<Transform>())
            {
              trans.gameObject.layer = LayerMask.NameToLayer("InventoryEndGameUI");
            }
            var slotView = slot.GetComponent<GridSlotView3D>();
            slot.gameObject.name = $"Slot_{x}_{y}";
            var isTransparent = true;
            _gridSlot[x, y] =  slotView as GridSlotView3DGameEnd;
            return new GridSlot(grid, x, y, slotView, isTransparent, cellSize);
          });
    }

    /// <summary>
    /// This empty override turns off the base class's per-frame work.
    /// </summary>
    protected override void Update() { }
    protected override void OnCellUnlocked(Vector2Int gridPosition)
    {
      if (_gridSlot[gridPosition.x,gridPosition.y] != null)
      {
        _gridSlot[gridPosition.x,gridPosition.y].SetAnimShow(_durationShowCell, _setupCellShow);
      }
    }
    public override void SetUpPlacedItem(GridPlacedItem placedItem)
    {
      var giCtl = placedItem.GetComponentInChildren<GridItemController>();
      if (giCtl)
      {
        var obj = giCtl.OriginTransform;
        obj.localScale = Vector3.zero;
        var mrs = obj.GetComponentsInChildren<MeshRenderer>();
        if (mrs.Length > 0)
        {
          foreach (var mr in mrs)
            mr.shadowCastingMode = ShadowCastingMode.Off;
        }
      }
    }
  }
}
