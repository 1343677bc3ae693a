/*
 * Draws one cell of a 3D inventory grid as a quad whose shader inputs are set through a
 * MaterialPropertyBlock. These inputs are the state colours and background texture, an inner-shape
 * toggle, and a four-way link flag that tells the shader which neighbours belong to the same item.
 * Setup places the cell from its slot coordinates and calls GetData, which creates the block,
 * finds the renderer and resolves services. SetState, ConnectGrid, OnClearPlacedItem and the
 * highlight tweens all need GetData to have run first. Mouse callbacks raise
 * eventUpdateHighlightCell with the cell coordinates or eventUnHighlightCell, and they also drive
 * the temporary-position highlight for cells flagged IsTempItem.
 */
using NORDEVEX.UI;
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class GridSlotView3D : MonoBehaviour, IGridSlotView
    {
        [Header("Styles")]
        [SerializeField] protected Color colorFree;
        [SerializeField] protected Color colorLocked;
        [SerializeField] protected Color colorUsed;
        [SerializeField] protected Color colorInner;
        [SerializeField] protected Texture2D textureBackgroundNormal;
        [SerializeField] protected Texture2D textureBackgroundLocked;
        [SerializeField] protected Color colorTemporaryHighlight;


        [Header("Transform")]
        [SerializeField] protected Transform backgroundTransform;

        protected MaterialPropertyBlock _mpb;
        protected MeshRenderer _meshRenderer;
        protected GridSlot _gridSlot;
        protected float _cellSize;
        private InventoryDragDropManager _inventoryDragDropManager;
        private IInventoryManager _inventoryManager;
        protected ICursorManager _cursorManager;
        private IInventoryTemporary _inventoryTemporary;
        private IInventoryMovement _inventoryMovement;

        /// <summary>
        /// Cached shader property IDs shared by every cell. LinkFlagID and EnableInnerShapeID are
        /// public, so other code can write the same properties.
        /// </summary>
        protected static readonly int ColorID = Shader.PropertyToID("_Color");
        protected static readonly int ColorInnerID = Shader.PropertyToID("_InnerColor");
        protected static readonly int BackgroundTexID = Shader.PropertyToID("_BackgroundTex");
        public static readonly int LinkFlagID = Shader.PropertyToID("_LinkFlag");
        public static readonly int EnableInnerShapeID = Shader.PropertyToID("_EnableInnerShape");


        /// <summary>
        /// Directions and masks share one index order: down, right, up, left. A neighbour found at
        /// Directions4_DRUL[i] switches on component i of the link vector, so x is down, y is
        /// right, z is up and w is left.
        /// </summary>
        public static Vector2Int[] Directions4_DRUL = new Vector2Int[] { Vector2Int.down, Vector2Int.right, Vector2Int.up, Vector2Int.left };
        public static Vector4[] Mask_DRUL = new Vector4[] { new Vector4(1f, 0f, 0f, 0f), new Vector4(0f, 1f, 0f, 0f), new Vector4(0f, 0f, 1f, 0f), new Vector4(0f, 0f, 0f, 1f) };



        /// <summary>
        /// When set, hovering also reports _inventoryIndex as the current temporary position.
        /// </summary>
        private bool _isTempItem;
        private int _inventoryIndex;


        public event Action<Vector2Int> eventUpdateHighlightCell;
        public event Action eventUnHighlightCell;
        public bool IsTempItem { get => _isTempItem; set => _isTempItem = value; }
        public int InventoryIndex { get => _inventoryIndex; set => _inventoryIndex = value; }

        /// <summary>
        /// These only change the stored colours. The cell shows them on the next
        /// SetState(SlotState.Used).
        /// </summary>
        public void SetUsedColors(Color color, Color innerColor)
        {
            this.colorUsed = color;
            this.colorInner = innerColor;
        }

        public void SetTierColor(TierScheme.TierColor tierColor)
        {
            this.colorUsed = tierColor.colorPrimary;
            this.colorInner = tierColor.colorBackground;
        }

        public void Dispose()
        {
            Destroy(this.gameObject);
        }

        public virtual void Setup(GridSlot gridSlot, float cellSize)
        {
            _gridSlot = gridSlot;
            _cellSize = cellSize;

            // The background quad is offset by half a cell so it sits in the middle of the cell.
            // The cell itself is placed at its slot coordinates times cellSize: with cellSize 0.5,
            // slot (2, 3) lands at (1, 0, 1.5).
            this.backgroundTransform.localPosition = new Vector3(cellSize / 2, 0, cellSize / 2);
            this.transform.localPosition = new Vector3(cellSize * gridSlot.X, 0, cellSize * gridSlot.Y);

            GetData();
        }

        public void GetData()
        {
            this._mpb = new MaterialPropertyBlock();
            this._meshRenderer = this.backgroundTransform.GetComponent<MeshRenderer>();

            _inventoryDragDropManager = CoreLifetimeScope.SharedContainer.Resolve<InventoryDragDropManager>();
            this._inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            this._cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            this._inventoryTemporary = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporary>();
            this._inventoryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryMovement>();
        }

        public void RefreshTransform()
        {
            this.backgroundTransform.localPosition = new Vector3(_cellSize / 2, 0, _cellSize / 2);
            this.transform.localPosition = new Vector3(_cellSize * _gridSlot.X, 0, _cellSize * _gridSlot.Y);
        }

        /// <summary>
        /// Every case writes into the same block, so values set by ConnectGrid, such as the link
        /// flag, stay in it across state changes. Only the TemporaryHighlight case tolerates a
        /// missing renderer.
        /// </summary>
        public virtual void SetState(SlotState state)
        {
            switch (state)
            {
                case SlotState.Free:
                    this._mpb.SetColor(ColorID, this.colorFree);
                    this._mpb.SetTexture(BackgroundTexID, this.textureBackgroundNormal);
                    this._mpb.SetFloat(EnableInnerShapeID, 0);
                    this._meshRenderer.SetPropertyBlock(this._mpb);
                    break;
                case SlotState.Locked:
                    this._mpb.SetColor(ColorID, this.colorLocked);
                    this._mpb.SetTexture(BackgroundTexID, this.textureBackgroundLocked);
                    this._mpb.SetFloat(EnableInnerShapeID, 0);
                    this._meshRenderer.SetPropertyBlock(this._mpb);
                    break;
                // Used is the only state that turns on the inner shape and sets the inner colour.
                case SlotState.Used:
                    this._mpb.SetColor(ColorID, this.colorUsed);
                    this._mpb.SetColor(ColorInnerID, this.colorInner);
                    this._mpb.SetTexture(BackgroundTexID, this.textureBackgroundNormal);
                    this._mpb.SetFloat(EnableInnerShapeID, 1);
                    this._meshRenderer.SetPropertyBlock(this._mpb);
                    break;
                case SlotState.TemporaryHighlight:
                    this._mpb.SetColor(ColorID, this.colorTemporaryHighlight);
                    this._mpb.SetTexture(BackgroundTexID, this.textureBackgroundNormal);
                    this._mpb.SetFloat(EnableInnerShapeID, 0);
                    if (this._meshRenderer)
                    {
                        this._meshRenderer.SetPropertyBlock(this._mpb);
                    }
                    break;
            }
        }

        Tween _tween;
        [SerializeField] float targetHighlightValue;
        [SerializeField] float durationTween;


        /// <summary>
        /// Any running tween is killed first, so the new fade starts from the alpha currently in
        /// the block.
        /// </summary>
        public void Highlight()
        {
            if (_tween != null)
            {
                _tween.Kill();
                _tween = null;
            }
            _tween = SetHighlight(targetHighlightValue, durationTween);
            _tween.Play();
        }

        public void Unhighlight()
        {
            if (_tween != null)
            {
                _tween.Kill();
                _tween = null;
            }

            _tween = SetHighlight(0, durationTween);
            _tween.Play();
        }

        Tween SetHighlight(float targetValue, float duration)
        {
            // The start alpha is read once when the tween is built, so the getter always returns
            // it. The setter rewrites only the alpha of _Color at each step and pushes the whole
            // block. Example: fading from 0 to a targetHighlightValue of 0.6 over durationTween
            // seconds sets alpha values between 0 and 0.6.
            var color = _mpb.GetColor(ColorID);
            var startValue = color.a;

            return DOTween.To(() => startValue, (value) =>
            {
                var color = _mpb.GetColor(ColorID);
                color.a = value;
                _mpb.SetColor(ColorID, color);

                if (this._meshRenderer)
                {
                    this._meshRenderer.SetPropertyBlock(this._mpb);
                }
            }, targetValue, duration);
        }

        public Vector3[] WorldCorners { get; }
        public void OnClearPlacedItem()
        {
            // Clears the links and hides the inner shape, but leaves the colour and texture in
            // place.
            this._mpb.SetVector(LinkFlagID, Vector4.zero);
            this._mpb.SetFloat(EnableInnerShapeID, 0);
            this._meshRenderer.SetPropertyBlock(this._mpb);
        }

        /// <summary>
        /// Example: for slot (2, 3) with (2, 2) and (1, 3) in the list, the down and left
        /// neighbours match, which gives the link (1, 0, 0, 1). The list is searched once per
        /// direction, so a list of n positions costs about four passes over n.
        /// </summary>
        public virtual void ConnectGrid(List<Vector2Int> gridPositionList)
        {

            var basePosition = new Vector2Int(_gridSlot.X, _gridSlot.Y);
            Vector4 link = Vector4.zero;

            for (int dir = 0; dir < 4; dir++)
            {
                var neighborPos = basePosition + Directions4_DRUL[dir];

                if (gridPositionList.Contains(neighborPos))
                {
                    link += Mask_DRUL[dir];
                }
            }

            this._mpb.SetVector(LinkFlagID, link);
            this._mpb.SetFloat(EnableInnerShapeID, 1);
            this._meshRenderer.SetPropertyBlock(this._mpb);
        }

        /// <summary>
        /// Performs the same calculation as ConnectGrid for any position, without touching a
        /// renderer.
        /// </summary>
        public static Vector4 GetLinkFlagVector(List<Vector2Int> gridPositionList, Vector2Int gridPosition)
        {
            var link = Vector4.zero;

            for (int dir = 0; dir < 4; dir++)
            {
                var neighborPos = gridPosition + Directions4_DRUL[dir];

                if (gridPositionList.Contains(neighborPos))
                {
                    link += Mask_DRUL[dir];
                }
            }

            return link;
        }

        public void CountAdjacentGrid(List<Vector2Int> gridPositionList)
        {
        }

        public InventoryHighlight GetHighlightFrame()
        {
            return null;
        }

        protected virtual void OnMouseEnter()
        {
            // Hover is ignored outside gameplay control and while the movement region is
            // Inventory. Enter and over also skip the Return state and active drags.
            if (_cursorManager.GameControlState != ControlState.Gameplay || _inventoryMovement.CurrentRegion == Region.Inventory)
                return;

            if (_inventoryManager.InventoryState == InventoryState.Return)
            {
                return;
            }


            if (_inventoryDragDropManager.IsDragging)
                return;

            // A temporary cell reports its index and asks the temporary inventory to raise its
            // highlight before the cell event is sent.
            if (this._isTempItem)
            {
                this._inventoryTemporary.CurrentTemporaryPosition = this._inventoryIndex;
                this._inventoryTemporary.EmitEnableHighlight();
            }


            // The cell coordinates come from the slot, so they match for any cell size. A waiting
            // slot's cell has no slot.
            if (_gridSlot != null)
            {
                EmitEventUpdateHighlightCell(new Vector2Int(_gridSlot.X, _gridSlot.Y));
            }
        }

        protected void EmitEventUpdateHighlightCell(Vector2Int gridPosition)
        {
            eventUpdateHighlightCell?.Invoke(gridPosition);
        }

        protected virtual void OnMouseExit()
        {
            if (_cursorManager.GameControlState != ControlState.Gameplay || _inventoryMovement.CurrentRegion == Region.Inventory)
                return;

            // Exit only checks control and region, so an exit during a drag or in Return state
            // still raises the disable and unhighlight events.
            if (this._isTempItem)
            {
                this._inventoryTemporary.EmitDisableHighlight();
            }

            EmitEventUnhighlightCell();
        }

        protected void EmitEventUnhighlightCell()
        {
            eventUnHighlightCell?.Invoke();
        }

        /// <summary>
        /// Repeats the enter logic on every frame the pointer stays over the collider, so listeners
        /// receive the cell position again on each frame.
        /// </summary>
        protected virtual void OnMouseOver()
        {
            if (_cursorManager.GameControlState != ControlState.Gameplay || _inventoryMovement.CurrentRegion == Region.Inventory)
                return;

            if (_inventoryManager.InventoryState == InventoryState.Return)
            {
                return;
            }


            if (_inventoryDragDropManager.IsDragging)
                return;

            if (this._isTempItem)
            {
                this._inventoryTemporary.CurrentTemporaryPosition = this._inventoryIndex;
                this._inventoryTemporary.EmitEnableHighlight();
            }


            if (_gridSlot != null)
            {
                EmitEventUpdateHighlightCell(new Vector2Int(_gridSlot.X, _gridSlot.Y));
            }
        }
    }
}
