/*
 * Draws the hover outline for items in an inventory grid. It renders each item's cell shape into
 * render textures and shows them on highlight objects placed over the grid. Input enters through
 * the UpdateHighlight overloads and UpdateHighlightCell. These either highlight a placed item,
 * through Highlight, CreateHighlight, CreateTexture and optionally RenderBlurTexture, or show a
 * single-cell marker coloured by lock state. Items whose combination rules use adjacency also get
 * a second, lower highlight covering them and their matching neighbours, and a pinned item keeps
 * its own highlight object and textures. The _lockHighlight flag freezes most of this while a
 * context menu is open, and the item in _highlightPlacedItem drives tooltips, drag start and
 * combine clicks raised by the movement service.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using NORDEVEX.UI;
using UnityEngine;
using UnityEngine.Rendering;
using VContainer;

namespace NORDEVEX
{
    public class InventoryHighlighter : MonoBehaviour, IInventoryHighlighter
    {
        /// <summary>
        /// One entry in an adjacency highlight: its facing, its data and its origin measured
        /// relative to the highlighted item's origin, so the first entry built by
        /// HighlightAdjacentRule sits at zero.
        /// </summary>
        [Serializable]
        public struct GridPlaceItemData
        {
            public Dir dir;
            public InventoryItemData itemData;
            public Vector2Int gridOrigin;
        }

        /// <summary>
        /// Holds the pair of render textures one highlight samples: the cropped shape mask, bound
        /// as _MainTex, and the cropped blur, bound as _BlurTex. Each CreateTexture call replaces
        /// them.
        /// </summary>
        public class OutputTextures
        {
            public RenderTexture outputShapeMaskRT;
            public RenderTexture outputBlurRT;

            /// <summary>
            /// Releases and nulls each texture that exists, so a second call finds nothing left to
            /// release.
            /// </summary>
            public void Release()
            {
                if (outputBlurRT)
                {
                    outputBlurRT.Release();
                    outputBlurRT = null;
                }

                if (outputShapeMaskRT)
                {
                    outputShapeMaskRT.Release();
                    outputShapeMaskRT = null;
                }
            }
        }

        /// <summary>
        /// All highlight objects are created under this grid's item container, and the cell
        /// marker's local x and z are whole grid coordinates.
        /// </summary>
        [SerializeField] protected InventoryGrid targetInventory;
        [SerializeField] private GameObject highlightPrefab;
        [SerializeField] private GameObject highlightCellPrefab;
        /// <summary>
        /// Target that receives the shape mask or blur result when the matching blit flag below is
        /// set.
        /// </summary>
        [SerializeField] private RenderTexture renderTexture;
        /// <summary>
        /// Height of the item and pin highlights above the grid; the adjacency highlight uses
        /// adjacentHighlightYPos, which is lower by default.
        /// </summary>
        [SerializeField] protected float highlightYPos = 0.1f;
        [SerializeField] private float adjacentHighlightYPos = 0.05f;

        [Header("Style Config")] [SerializeField]
        private bool useCustomHighlightColor;

        [ColorUsage(true, true)] [SerializeField]
        protected Color customHighlightColor;

        [ColorUsage(true, true)] [SerializeField]
        private Color adjacentHighlightColor;

        [SerializeField] private Vector3 eulerRotation;

        /// <summary>
        /// The render camera sits at viewTranslation + lookVector, rotated by eulerRotation, and
        /// views the item cells laid out around the origin.
        /// </summary>
        [Header("Render Matrix")] [SerializeField]
        private Vector3 viewTranslation = Vector3.zero;

        [SerializeField] private Vector3 lookVector = new Vector3(0, 1, 0);
        [SerializeField] private Vector3 objectTranslation = Vector3.zero;
        [SerializeField] private float clipNear = 0.01f;
        [SerializeField] private float clipFar = 100.0f;
        /// <summary>
        /// Pixel size of one grid cell in the rendered textures; at 128, a 2x3 item plus its
        /// one-cell padding renders into a 512x640 target.
        /// </summary>
        [SerializeField] private int cellSize = 128;
        [SerializeField] private float objectScale = 1f;

        [Header("Renders")] [SerializeField] private bool enableBlurRendering;
        [SerializeField] private bool enableShapeMaskRendering;
        [SerializeField] private bool blitShapeMaskToRenderTexture;
        [SerializeField] private bool blitBlurToRenderTexture;
        /// <summary>
        /// Blur iteration count. The loop in RenderBlurTexture runs while i &lt; pass + 1, so 1
        /// gives one blur pass and 0 leaves only the invert blit.
        /// </summary>
        [SerializeField] private float pass = 1;
        /// <summary>
        /// Added per pass to a base offset of 0.5; with 0.25, the passes use 0.75, 1.0, 1.25 and so
        /// on.
        /// </summary>
        [SerializeField] private float blurStep = 0.25f;
        [SerializeField] private Material renderMaterial;
        [SerializeField] private Material blurMaterial;
        [SerializeField] private Material invertMaterial;
        [SerializeField] private Mesh renderMesh;

        [Header("Color Cell")] [SerializeField]
        protected Color unLockCell;

        [SerializeField] protected Color lockCell;

        public GridPlacedItem CurrentHighlightedItem { get { return _highlightPlacedItem; } }

        public bool UseCustomHighlightColor
        {
            get { return useCustomHighlightColor; }
            set { useCustomHighlightColor = value; }
        }

        public GameObject HighlightCellObject { get { return _highlightCellObject; } }

        /// <summary>
        /// Command buffer reused for shape rendering. Start creates it, and every method that may
        /// run first creates it when it is still null.
        /// </summary>
        private CommandBuffer cmd;

        private OutputTextures _outputTextures;
        private OutputTextures _outputAdjacentTextures;
        private GameObject _highlightObject = default;
        private Material _highlightMaterial = default;
        private MeshRenderer _highlightRenderer = null;
        private MaterialPropertyBlock _highlightMPB = default;
        protected GameObject _highlightCellObject = default;
        protected Renderer _highlightCellRenderer = default;
        protected Vector2Int _highlightCellPosition = default;
        private GameObject _highlightAdjacentObject = default;
        private MeshRenderer _highlightAdjacentRenderer = null;
        private MaterialPropertyBlock _highlightAdjacentMPB = default;
        /// <summary>
        /// _highlightPlacedItem, _highlightPosition and _highlightDirection record what the main
        /// highlight shows, so the update methods can skip rebuilding textures when nothing moved
        /// or rotated.
        /// </summary>
        protected GridPlacedItem _highlightPlacedItem;
        protected Vector2Int _highlightPosition;
        private Dir _highlightDirection;
        /// <summary>
        /// While true, the update, highlight and unhighlight entry points return early, so the
        /// highlight shown when the lock was set stays visible.
        /// </summary>
        private bool _lockHighlight;


        /// <summary>
        /// A pinned item has its own highlight object and textures, separate from the hover
        /// highlight, and Highlight ignores hovers over it.
        /// </summary>
        private GridPlacedItem _pinnedPlacedItem = null;
        private OutputTextures _pinnedOutputTextures = null;
        private GameObject _pinnedHighlightObject = null;

        protected IInventoryMovement _inventoryMovement;
        protected IInventoryManager _inventoryManager;
        private ICursorManager _cursorManager;
        private IInventoryActionManager _inventoryActionManager;
        protected ISoundPlayer _soundPlayer;
        private IInventoryTemporary _inventoryTemporary;
        private IInventoryTemporaryMovement _inventoryTemporaryMovement;
        private ITooltip _tooltip;

        bool isShowingTooltip = false;
        bool _initialized;
        /// <summary>
        /// Last item instance that played the highlight sound. The sound plays once per item rather
        /// than once per update.
        /// </summary>
        protected InstancedItem _lastHighlightItem;

        private void Awake()
        {
            Initialization();
        }

        /// <summary>
        /// Resolves services from the shared container, subscribes to the movement events and
        /// creates the three highlight objects. The _initialized guard lets Awake and outside
        /// callers both call it without doubling the subscriptions or the objects.
        /// </summary>
        public virtual void Initialization()
        {
            if (_initialized) return;
            _initialized = true;

            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _inventoryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryMovement>();
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            _inventoryActionManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryActionManager>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _inventoryTemporary = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporary>();
            _inventoryTemporaryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporaryMovement>();
            _tooltip = CoreLifetimeScope.SharedContainer.Resolve<ITooltip>();

            _inventoryMovement.eventCheckEventCombine += CheckEventCombine;
            _inventoryMovement.eventStartDrag += OnStartDrag;

            _outputTextures = new OutputTextures();
            _outputAdjacentTextures = new OutputTextures();
            InitHighlightObject();
            InitHighlightAdjacentObject();
            InitHighlightCellObject();
        }

        private void Start()
        {
            // CreateTexture and HighlightCell also create this buffer when it is null, since they
            // can run before Start.
            cmd = new CommandBuffer();
        }

        /// <summary>
        /// The cell marker starts hidden; HighlightCell colours it and shows it.
        /// </summary>
        private void InitHighlightCellObject()
        {
            _highlightCellObject = Instantiate(highlightCellPrefab, targetInventory.ItemContainerTransform);
            _highlightCellRenderer = _highlightCellObject.GetComponent<Renderer>();
            _highlightCellObject.SetActive(false);
        }

        private void InitHighlightObject()
        {
            _highlightObject = Instantiate(highlightPrefab, targetInventory.ItemContainerTransform);
            _highlightRenderer = _highlightObject.GetComponent<MeshRenderer>();
            _highlightObject.SetActive(false);

            // Property blocks let each highlight object carry its own textures and colour without
            // changing the shared material.
            _highlightMPB = new MaterialPropertyBlock();
        }

        private void InitHighlightAdjacentObject()
        {
            // Second instance of the same prefab. It is drawn for adjacency-based combination
            // rules at the lower adjacentHighlightYPos.
            _highlightAdjacentObject = Instantiate(highlightPrefab, targetInventory.ItemContainerTransform);
            _highlightAdjacentObject.name = "Adjacent Highlight";
            _highlightAdjacentRenderer = _highlightAdjacentObject.GetComponent<MeshRenderer>();
            _highlightAdjacentObject.SetActive(false);

            _highlightAdjacentMPB = new MaterialPropertyBlock();
        }

        /// <summary>
        /// Maps a screen point onto the grid. A point off the grid clears the item highlight but
        /// does not touch the cell marker.
        /// </summary>
        public void UpdateHighlight(Vector2 screenPoint)
        {
            if (_lockHighlight) return;

            var gridPosition = Vector2Int.zero;
            if (targetInventory.ConvertScreenPointToGridPosition(screenPoint, out gridPosition))
            {
                UpdateHighlightCell(gridPosition);
            }
            else
            {
                Unhighlight();
            }
        }

        public void UpdateHighlight(Vector2Int gridPosition)
        {
            if (_lockHighlight) return;
            UpdateHighlightCell(gridPosition);
        }

        public void UpdateHighlight(GridPlacedItem placedItem)
        {
            // If placedItem is null, the cell marker is left where it is.
            if (placedItem != null && placedItem == _highlightPlacedItem && _highlightPosition == placedItem.GridOrigin)
                return;
            // The cell marker follows the item's origin before the item is highlighted, as in
            // UpdateHighlightCell.
            if (placedItem != null) UpdateTransform(placedItem.GridOrigin);

            if (placedItem != null)
            {
                UnhighlightCell();
                // HideToolTip reads _highlightPlacedItem, so calling it before Highlight replaces
                // that field hides the previous item's tooltip.
                if (placedItem != _highlightPlacedItem)
                {
                    HideToolTip(false);
                }

                Highlight(placedItem);
                if (placedItem.InstancedItem != _lastHighlightItem)
                {
                    _lastHighlightItem = placedItem.InstancedItem;
                    _soundPlayer.PlayUISound(GameSoundID.KS_UI_InventoryHighlight);
                }
            }
        }

        /// <summary>
        /// Decides what a grid cell shows: the item covering it, or an empty-cell marker when the
        /// cell lies inside the grid. Nothing changes during a weapon combination or while the
        /// cursor is in the combination region.
        /// </summary>
        public virtual void UpdateHighlightCell(Vector2Int gridPos)
        {
            if (_inventoryManager.InventoryState == InventoryState.CombinationWeapon) return;
            if (_inventoryMovement.CurrentRegion == Region.Combination) return;

            var placedItem = targetInventory.FirstItemAtPosition(gridPos);
            // Hovering another cell of the item already highlighted at the same origin changes
            // nothing, not even the marker position.
            if (placedItem != null && placedItem == _highlightPlacedItem && _highlightPosition == placedItem.GridOrigin)
                return;

            // The marker position is recorded even when an item is found, so OnHighlightCell and
            // ActiveHideTooltip can re-run this method for the same cell.
            UpdateTransform(gridPos);

            if (placedItem != null)
            {
                UnhighlightCell();
                // As in UpdateHighlight, the old item's tooltip is hidden before Highlight
                // overwrites _highlightPlacedItem.
                if (placedItem != _highlightPlacedItem)
                {
                    HideToolTip(false);
                }

                Highlight(placedItem);
                // The sound plays only when the hovered instance differs from the last one.
                // Passing over an empty cell resets _lastHighlightItem, so moving back onto the
                // same item plays it again.
                if (placedItem.InstancedItem != _lastHighlightItem)
                {
                    _lastHighlightItem = placedItem.InstancedItem;
                    _soundPlayer.PlayUISound(GameSoundID.KS_UI_InventoryHighlight);
                }
            }
            else
            {
                Unhighlight();
                _lastHighlightItem = null;
                // A position outside the grid hides the marker instead of showing it.
                if (targetInventory.Grid.Contains(gridPos))
                {
                    HighlightCell(gridPos);
                }
                else UnhighlightCell();
            }
        }

        /// <summary>
        /// Puts the cell marker at the cell's grid coordinates in the container's local space and
        /// records that cell for later refreshes.
        /// </summary>
        protected virtual void UpdateTransform(Vector2Int gridPos)
        {
            _highlightCellObject.transform.localPosition = new Vector3(gridPos.x, highlightYPos, gridPos.y);
            _highlightCellObject.transform.localScale = new Vector3(1, 1, 1);
            _highlightCellPosition = gridPos;
        }

        /// <summary>
        /// Colours the cell marker by the cell under it. Locked cells get lockCell first, the
        /// combination state gets customHighlightColor next, and any other cell gets unLockCell.
        /// The cell is found by flooring the marker's local x and z, which UpdateTransform set to
        /// whole grid coordinates. Renderer.material gives this renderer its own material instance,
        /// so the prefab's shared material is not changed.
        /// </summary>
        protected virtual void UpdateMaterialCell()
        {
            var pos = _highlightCellObject.transform.localPosition;
            var gridPos = Vector2Int.FloorToInt(new Vector2(pos.x, pos.z));
            if (targetInventory.Grid[gridPos].IsLocked)
            {
                _highlightCellRenderer.material.SetColor("_Color", lockCell);
                return;
            }

            if (_inventoryManager.InventoryState == InventoryState.Combination)
            {
                _highlightCellRenderer.material.SetColor("_Color", customHighlightColor);
                return;
            }

            _highlightCellRenderer.material.SetColor("_Color", unLockCell);
        }

        /// <summary>
        /// Hides the item and adjacency highlights and their tooltip. The tooltip is hidden before
        /// _highlightPlacedItem is cleared because HideToolTip needs the item. The cell marker is
        /// left as it is.
        /// </summary>
        public void Unhighlight()
        {
            if (_lockHighlight) return;

            if (_highlightObject) _highlightObject.SetActive(false);
            if (_highlightAdjacentObject) _highlightAdjacentObject.SetActive(false);

            HideToolTip(false);

            _highlightPlacedItem = null;
        }

        public void UnhighlightCell()
        {
            if (_lockHighlight) return;

            if (_highlightCellObject) _highlightCellObject.SetActive(false);
        }

        /// <summary>
        /// Without a custom colour the block is cleared so the material's own _Color applies. The
        /// textures are set after Clear so they survive it. Pinned highlights pass forceCustomColor
        /// and so always use customHighlightColor.
        /// </summary>
        private void ConfigPropertyBlock(MaterialPropertyBlock mpb, OutputTextures outputTextures, bool forceCustomColor)
        {
            if (useCustomHighlightColor | forceCustomColor)
                mpb.SetColor("_Color", customHighlightColor);
            else mpb.Clear();

            mpb.SetTexture("_MainTex", outputTextures.outputShapeMaskRT);
            mpb.SetTexture("_BlurTex", outputTextures.outputBlurRT);
        }

        /// <summary>
        /// Adjacency highlights always use adjacentHighlightColor.
        /// </summary>
        private void ConfigAdjacentPropertyBlock(MaterialPropertyBlock mpb, OutputTextures outputTextures)
        {
            mpb.SetColor("_Color", adjacentHighlightColor);
            mpb.SetTexture("_MainTex", outputTextures.outputShapeMaskRT);
            mpb.SetTexture("_BlurTex", outputTextures.outputBlurRT);
        }

        /// <summary>
        /// Re-applies colours to the visible highlights, for example after UseCustomHighlightColor
        /// or the inventory state changes. It reuses the existing textures and does not re-render
        /// any shapes.
        /// </summary>
        public void RefreshHighlight()
        {
            if (_highlightObject.activeSelf && _highlightMPB != null)
            {
                ConfigPropertyBlock(_highlightMPB, _outputTextures, false);
                _highlightRenderer.SetPropertyBlock(_highlightMPB);
            }

            if (_highlightCellObject.activeSelf)
            {
                UpdateMaterialCell();
            }

            if (_highlightAdjacentObject.activeSelf && _highlightAdjacentMPB != null)
            {
                ConfigAdjacentPropertyBlock(_highlightAdjacentMPB, _outputAdjacentTextures);
                _highlightAdjacentRenderer.SetPropertyBlock(_highlightAdjacentMPB);
            }
        }

        /// <summary>
        /// Shows the given item, or hides the item highlights when it is null, and then locks.
        /// Highlight runs before the flag is set because Highlight returns at once while locked; if
        /// a lock is already on, a non-null item is not redrawn.
        /// </summary>
        public void LockHighlight(GridPlacedItem placedItem)
        {
            if (placedItem != null)
            {
                Highlight(placedItem);
            }
            else
            {
                if (_highlightObject) _highlightObject.SetActive(false);
                if (_highlightAdjacentObject) _highlightAdjacentObject.SetActive(false);
                _highlightPlacedItem = null;
            }

            _lockHighlight = true;
        }

        /// <summary>
        /// Sets or clears the lock directly, without the pointer refresh that UnlockHighlight does.
        /// </summary>
        public void LockHighlight(bool lockHighlight)
        {
            _lockHighlight = lockHighlight;
        }

        /// <summary>
        /// Reports only the main item highlight, not the cell marker or the adjacency highlight.
        /// </summary>
        public bool IsHighlighting()
        {
            return _highlightObject.gameObject.activeSelf;
        }

        /// <summary>
        /// Clearing the lock re-runs the screen-point update at the current mouse position. It does
        /// this only when an item highlight is visible and control is in gameplay mode, so a
        /// highlight left from the menu then matches what is under the pointer.
        /// </summary>
        public void UnlockHighlight()
        {
            if (_lockHighlight)
            {
                _lockHighlight = false;
                if (IsHighlighting() && _cursorManager.GameControlState == ControlState.Gameplay)
                    UpdateHighlight(Input.mousePosition);
            }
        }

        /// <summary>
        /// Builds the main highlight for an item. It also builds the adjacency highlight when one
        /// of the item's combination rules has an adjacency mask without negation. For the same
        /// item at the same origin and direction, it only re-raises the tooltip event, unless
        /// isTempItem forces a rebuild. The tooltip event is raised only when control is not in
        /// gameplay mode.
        /// </summary>
        public void Highlight(GridPlacedItem placedItem, Vector3? scale = null, bool isTempItem = false)
        {
            if (_lockHighlight) return;
            // The pinned item already has its own highlight, so hovering over it draws nothing
            // extra.
            if (_pinnedPlacedItem != null && _pinnedPlacedItem == placedItem)
                return;

            if (_highlightObject == null)
                InitHighlightObject();

            if (_highlightPlacedItem == placedItem && _highlightDirection == placedItem.Direction &&
                _highlightPosition == placedItem.GridOrigin && !isTempItem)
            {
                placedItem.EmitOnShowTooltip();
                return;
            }

            _highlightPlacedItem = placedItem;
            var findSelfJointItemIndex =
                placedItem.ItemData.combinationData.rules.FindIndex(x => x.mask.adjacent && !x.negate);
            if (findSelfJointItemIndex != -1)
            {
                if (_highlightAdjacentObject == null)
                    InitHighlightAdjacentObject();

                HighlightAdjacentRule(placedItem);
            }
            else
            {
                // An item without such a rule hides any adjacency highlight left by the previous
                // item.
                if (_highlightAdjacentObject.activeSelf)
                    _highlightAdjacentObject.SetActive(false);
            }

            // Scale defaults to one, giving a highlight that exactly covers the item's rotated
            // cells.
            CreateHighlight(placedItem.Direction, placedItem.GridOrigin, placedItem.ItemData, Vector3.zero,
                scale ?? Vector3.one);

            if (_cursorManager.GameControlState == ControlState.Gameplay) return;
            _highlightPlacedItem.EmitOnShowTooltip();
        }

        /// <summary>
        /// Collects the highlighted item and each touching neighbour that satisfies one of its
        /// joint-bonus rules, then draws them together as one adjacency highlight. Origins are
        /// stored relative to the item's own origin.
        /// </summary>
        private void HighlightAdjacentRule(GridPlacedItem placedItem)
        {
            var gridItemPlaced = new BitGrid(placedItem.ItemData.width, placedItem.ItemData.height);
            // Each position next to an occupied cell, but not occupied itself, becomes a
            // candidate; a single-cell item yields its four orthogonal neighbours. A position
            // touching two cells is listed twice, and checkedGridPlacedItem stops the same
            // neighbour from being added again.
            var gridPosFast = placedItem.GetGridPositionListFast();
            var adjacentDirections = new List<Vector2Int>();
            foreach (var v in gridPosFast)
            {
                foreach (var dir in RGUtility.Directions4)
                {
                    var addPos = v + dir;
                    if (!gridPosFast.Contains(addPos))
                        adjacentDirections.Add(addPos);
                }
            }

            var adjacentData = new List<GridPlaceItemData>();
            var checkedGridPlacedItem = new List<GridPlacedItem>();
            adjacentData.Add(new GridPlaceItemData
            {
                dir = placedItem.Direction,
                itemData = placedItem.ItemData,
                gridOrigin = Vector2Int.zero
            });
            var gridOrigin = placedItem.GridOrigin;
            // Only rules that take or give a joint bonus decide whether a neighbour joins the
            // highlight.
            var rules = placedItem.ItemData.combinationData.rules.FindAll(rule =>
                rule.effectType == CombinationEffectType.WillTakeJointBonus ||
                rule.effectType == CombinationEffectType.WillGiveJointBonus);

            if (adjacentDirections.Count > 0)
            {
                foreach (var pos in adjacentDirections)
                {
                    var item = targetInventory.FirstItemAtPosition(pos);

                    if (item != null && !checkedGridPlacedItem.Contains(item))
                    {
                        var isValid = false;
                        foreach (var rule in rules)
                        {
                            if (rule.Match(item.InstancedItem))
                            {
                                isValid = true;
                                break;
                            }
                        }

                        if (isValid)
                        {
                            // A neighbour whose origin is two cells to the left of the item gets
                            // (-2, 0); CreateTexture later shifts it back into the texture.
                            adjacentData.Add(new GridPlaceItemData
                            {
                                dir = item.Direction,
                                itemData = item.ItemData,
                                gridOrigin = item.GridOrigin - gridOrigin
                            });
                            checkedGridPlacedItem.Add(item);
                        }
                    }
                }

                // The first entry is the item itself, so more than one entry means at least one
                // neighbour matched.
                if (adjacentData.Count > 1)
                {
                    CreateHighlightAdjacent(placedItem.GridOrigin, adjacentData, Vector3.zero);
                }
                else
                {
                    _highlightAdjacentObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Places and scales the main highlight over the item's rotated footprint, renders its
        /// textures into _outputTextures and shows it. For a temporary item, the world x and z come
        /// from position instead of the grid cell, and the height from the grid placement is kept.
        /// </summary>
        public void CreateHighlight(Dir dir, Vector2Int gridOrigin, InventoryItemData itemData, Vector3 position,
            Vector3 scale, bool isTempItem = false)
        {
            _highlightDirection = dir;
            _highlightPosition = gridOrigin;

            var placedGridSize = itemData.GetGridSize(dir);
            _highlightObject.transform.localPosition = targetInventory.LocalPositionForCell(gridOrigin) +
                                                       new Vector3(0f, highlightYPos, 0f);
            // scale.x and scale.z multiply the footprint in cell units: a 2x3 footprint at scale
            // one becomes 2 by 3, and y stays 1.
            _highlightObject.transform.localScale = new Vector3(placedGridSize.x * scale.x, 1f,
                placedGridSize.y * scale.z);

            if (isTempItem)
            {
                var predModelPos = _highlightObject.transform.position;
                _highlightObject.transform.position = new Vector3(position.x, predModelPos.y, position.z);
            }

            CreateTexture(itemData, dir, _outputTextures);

            ConfigPropertyBlock(_highlightMPB, _outputTextures, false);
            _highlightRenderer.SetPropertyBlock(_highlightMPB);
            _highlightObject.SetActive(true);
        }

        /// <summary>
        /// Sizes the adjacency highlight from the grid sizes of all entries added together. Its
        /// position is set before CreateTexture because that method shifts the object further when
        /// neighbours lie to the left of or below the item.
        /// </summary>
        public void CreateHighlightAdjacent(Vector2Int gridOrigin, List<GridPlaceItemData> itemData, Vector3 position)
        {
            _highlightDirection = itemData[0].dir;
            _highlightPosition = gridOrigin;
            var totalSize = Vector2Int.zero;
            foreach (var item in itemData)
            {
                // Sizes are added on both axes: a 2x1 item with a 1x2 neighbour gives 3x3.
                totalSize += item.itemData.GetGridSize(item.dir);
            }

            _highlightAdjacentObject.transform.localPosition = targetInventory.LocalPositionForCell(gridOrigin) +
                                                               new Vector3(0f, adjacentHighlightYPos, 0f);
            _highlightAdjacentObject.transform.localScale = new Vector3(totalSize.x, 1f, totalSize.y);
            CreateTexture(gridOrigin, itemData, _outputAdjacentTextures);
            ConfigAdjacentPropertyBlock(_highlightAdjacentMPB, _outputAdjacentTextures);
            _highlightAdjacentRenderer.SetPropertyBlock(_highlightAdjacentMPB);
            _highlightAdjacentObject.SetActive(true);
        }

        /// <summary>
        /// Highlights an item, or only moves the existing highlight when the item is null, and then
        /// sets the highlight's world position. It passes isTempItem as true, so the rebuild is not
        /// skipped for an unchanged item.
        /// </summary>
        public void Highlight(GridPlacedItem placedItem, Vector3 position, Vector3 scale, bool isTempItem)
        {
            if (placedItem != null)
            {
                _highlightPlacedItem = placedItem;
                Highlight(placedItem, scale, true);
            }

            _highlightObject.transform.position = position;
        }

        /// <summary>
        /// Colours and shows the cell marker wherever UpdateTransform last placed it, creating the
        /// command buffer and the marker if they are missing.
        /// </summary>
        public void HighlightCell(Vector2Int gridPosition)
        {
            if (_lockHighlight) return;
            if (cmd == null) cmd = new CommandBuffer();

            if (_highlightCellObject == null)
                InitHighlightCellObject();

            UpdateMaterialCell();
            _highlightCellObject.SetActive(true);
        }

        /// <summary>
        /// Gives an item a persistent highlight with its own object and textures, always drawn in
        /// customHighlightColor. Any earlier pin is released first, so only one item is pinned at a
        /// time.
        /// </summary>
        public void Pin(GridPlacedItem placedItem)
        {
            if (_pinnedOutputTextures != null)
            {
                _pinnedOutputTextures.Release();
                _pinnedOutputTextures = null;
            }

            if (_pinnedHighlightObject != null)
            {
                Destroy(_pinnedHighlightObject);
                _pinnedHighlightObject = null;
            }

            _pinnedOutputTextures = new OutputTextures();
            _pinnedPlacedItem = placedItem;
            _pinnedHighlightObject = Instantiate(highlightPrefab, targetInventory.ItemContainerTransform);

            var placedGridSize = placedItem.ItemData.GetGridSize(placedItem.Direction);
            _pinnedHighlightObject.transform.localPosition = targetInventory.LocalPositionForCell(placedItem.GridOrigin) +
                                                             new Vector3(0f, highlightYPos, 0f);
            _pinnedHighlightObject.transform.localScale = new Vector3(placedGridSize.x, 1f, placedGridSize.y);
            CreateTexture(placedItem.ItemData, placedItem.Direction, _pinnedOutputTextures);
            var mpb = new MaterialPropertyBlock();
            ConfigPropertyBlock(mpb, _pinnedOutputTextures, forceCustomColor: true);
            _pinnedHighlightObject.GetComponent<MeshRenderer>().SetPropertyBlock(mpb);
            _pinnedHighlightObject.SetActive(true);
        }

        /// <summary>
        /// Destroys the pinned object, releases its textures and forgets the item, so hovering over
        /// it highlights normally again.
        /// </summary>
        public void UnPin()
        {
            if (_pinnedHighlightObject != null)
            {
                Destroy(_pinnedHighlightObject);
                _pinnedHighlightObject = null;
            }

            if (_pinnedOutputTextures != null)
            {
                _pinnedOutputTextures.Release();
                _pinnedOutputTextures = null;
            }

            _pinnedPlacedItem = null;
        }

        private void RenderTest(InventoryItemData itemData, Dir direction)
        {
            CreateTexture(itemData, direction, _outputTextures);
        }

        /// <summary>
        /// Renders an item's cell shape into targetOutputTextures. Each cell of the rotated
        /// footprint is drawn with renderMesh into a temporary target padded by one empty cell on
        /// every side. The shape mask and blur are then cropped back to the footprint, replacing
        /// any textures already there.
        /// </summary>
        public void CreateTexture(InventoryItemData itemData, Dir direction, OutputTextures targetOutputTextures)
        {
            var gridPosList = itemData.GetGridPositionList(Vector2Int.zero, direction);
            var placedItemSizeRotated = itemData.GetGridSize(direction);
            var padding = 1;
            var addPosSize = padding;
            // Worked example: a 2x3 footprint with padding 1 gives a 4x5-cell texture, which is
            // 512x640 pixels at a cellSize of 128.
            var textureSize = placedItemSizeRotated + new Vector2Int(addPosSize * 2, addPosSize * 2);
            var actualTextureSize = new Vector2Int(textureSize.x * cellSize, textureSize.y * cellSize);
            // Centres the padded grid on the origin: for 4x5 this is (-1.5, 0, -2), the same 4x5
            // cells as the orthographic box of ±2 by ±2.5 built below.
            var objectTranslation = new Vector3((textureSize.x - 1) * .5f, 0f, (textureSize.y - 1) * .5f) * -1f;

            var colourRT = RenderTexture.GetTemporary(actualTextureSize.x, actualTextureSize.y, 0,
                RenderTextureFormat.ARGB32);
            if (cmd == null) cmd = new CommandBuffer();

            cmd.Clear();
            cmd.SetRenderTarget(colourRT);
            cmd.ClearRenderTarget(true, true, Color.clear);

            float orthoX = textureSize.x * 0.5f;
            float orthoY = textureSize.y * 0.5f;
            var view = Matrix4x4.TRS(viewTranslation + lookVector, Quaternion.identity * Quaternion.Euler(eulerRotation),
                Vector3.one);
            var proj = Matrix4x4.Ortho(-orthoX, orthoX, -orthoY, orthoY, clipNear, clipFar);
            // Flipping z turns the camera transform into Unity's view-space convention, where the
            // camera looks down negative z.
            var scale = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 1, -1));
            var p = scale * (view.inverse);

            cmd.SetViewProjectionMatrices(p, proj);

            // The colour goes on the material itself, while per-cell data goes through the
            // property block.
            renderMaterial.SetColor("_Color", Color.white);

            var mpb = new MaterialPropertyBlock();
            foreach (var pos in gridPosList)
            {
                // In the 2x3 example, the cell at (0,0) lands at (1 - 1.5, 0, 1 - 2) = (-0.5, 0,
                // -1) before the serialized objectTranslation is added.
                var tr = Matrix4x4.TRS(new Vector3((addPosSize + pos.x), 0, (addPosSize + pos.y)) + objectTranslation +
                                       this.objectTranslation,
                    Quaternion.identity, Vector3.one * objectScale);
                // Each cell gets a link vector computed from the whole cell list and passed to the
                // shader under GridSlotView3D.LinkFlagID.
                var linkFlagVector = GridSlotView3D.GetLinkFlagVector(gridPosList, pos);
                mpb.SetVector(GridSlotView3D.LinkFlagID, linkFlagVector);
                cmd.DrawMesh(renderMesh, tr, renderMaterial, 0, 0, mpb);
            }

            // Footprint size in pixels, 256x384 in the example. The copies start at (cellSize,
            // cellSize) so they skip the padding.
            var actualSizeItems = placedItemSizeRotated * cellSize;
            if (enableShapeMaskRendering)
            {
                if (targetOutputTextures.outputShapeMaskRT != null)
                {
                    targetOutputTextures.outputShapeMaskRT.Release();
                    targetOutputTextures.outputShapeMaskRT = null;
                }

                targetOutputTextures.outputShapeMaskRT = new RenderTexture(actualSizeItems.x, actualSizeItems.y, 0,
                    RenderTextureFormat.ARGB32);
                cmd.CopyTexture(colourRT, 0, 0, cellSize, cellSize, actualSizeItems.x, actualSizeItems.y,
                    targetOutputTextures.outputShapeMaskRT, 0, 0, 0, 0);

                if (blitShapeMaskToRenderTexture)
                    cmd.Blit(targetOutputTextures.outputShapeMaskRT, renderTexture);
            }

            // The drawing and the mask copy run here, before the blur, which reads colourRT
            // directly.
            Graphics.ExecuteCommandBuffer(cmd);
            cmd.Clear();
            if (enableBlurRendering)
                RenderBlurTexture(colourRT, actualSizeItems, targetOutputTextures);
            // colourRT comes from GetTemporary, so it is returned with ReleaseTemporary.
            RenderTexture.ReleaseTemporary(colourRT);
        }

        /// <summary>
        /// Same rendering as the single-item overload, but for the item plus its matching
        /// neighbours laid out by their relative origins. It also moves _highlightAdjacentObject,
        /// which is why CreateHighlightAdjacent positions the object before calling it.
        /// </summary>
        public void CreateTexture(Vector2Int gridOrigin, List<GridPlaceItemData> itemData,
            OutputTextures targetOutputTextures)
        {
            var placedItemSizeRotated = Vector2Int.zero;
            List<Vector2Int> gridPosList = new List<Vector2Int>();
            var padding = 1;
            var offsetPosition = Vector2Int.zero;
            foreach (var item in itemData)
            {
                gridPosList.AddRange(item.itemData.GetGridPositionList(item.gridOrigin, item.dir));
                offsetPosition += item.itemData.GetGridSize(item.dir);
                placedItemSizeRotated = offsetPosition;
            }

            // Both minimums start at zero, so only cells to the left of or below the item's origin
            // lower them; the result is zero or negative.
            int minGrigPosX = 0;
            int minGrigPosY = 0;
            foreach (var pos in gridPosList)
            {
                if (minGrigPosX > pos.x)
                    minGrigPosX = pos.x;
                if (minGrigPosY > pos.y)
                    minGrigPosY = pos.y;
            }

            var addPosSize = padding;
            // One cell of padding is added on each side of the summed size, as in the single-item
            // case.
            placedItemSizeRotated += new Vector2Int(addPosSize * 2, addPosSize * 2);
            var textureSize = placedItemSizeRotated;
            var actualTextureSize = new Vector2Int(textureSize.x * cellSize, textureSize.y * cellSize);
            var objectTranslation = new Vector3((textureSize.x - 1) * .5f, 0f, (textureSize.y - 1) * .5f) * -1f;
            // Neighbour cells at negative positions are pushed into the texture by the same amount
            // the adjacency object is moved back, so the drawn shape stays aligned with the grid.
            // For a neighbour starting at x = -2, the cells move by +2 and the object by -2.
            objectTranslation += new Vector3(Mathf.Abs(minGrigPosX), 0f, Mathf.Abs(minGrigPosY));
            _highlightAdjacentObject.transform.localPosition -= new Vector3(Mathf.Abs(minGrigPosX), 0f, Mathf.Abs(minGrigPosY));
            var colourRT = RenderTexture.GetTemporary(actualTextureSize.x, actualTextureSize.y, 0,
                RenderTextureFormat.ARGB32);
            if (cmd == null) cmd = new CommandBuffer();

            cmd.Clear();
            cmd.SetRenderTarget(colourRT);
            cmd.ClearRenderTarget(true, true, Color.clear);

            float orthoX = textureSize.x * 0.5f;
            float orthoY = textureSize.y * 0.5f;
            var view = Matrix4x4.TRS(viewTranslation + lookVector, Quaternion.identity * Quaternion.Euler(eulerRotation),
                Vector3.one);
            var proj = Matrix4x4.Ortho(-orthoX, orthoX, -orthoY, orthoY, clipNear, clipFar);
            var scale = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 1, -1));
            var p = scale * (view.inverse);

            cmd.SetViewProjectionMatrices(p, proj);

            renderMaterial.SetColor("_Color", Color.white);

            var mpb = new MaterialPropertyBlock();
            foreach (var pos in gridPosList)
            {
                var tr = Matrix4x4.TRS(new Vector3((addPosSize + pos.x), 0, (addPosSize + pos.y)) + objectTranslation +
                                       this.objectTranslation,
                    Quaternion.identity, Vector3.one * objectScale);
                var linkFlagVector = GridSlotView3D.GetLinkFlagVector(gridPosList, pos);
                mpb.SetVector(GridSlotView3D.LinkFlagID, linkFlagVector);
                cmd.DrawMesh(renderMesh, tr, renderMaterial, 0, 0, mpb);
            }

            // The crop size is the summed size without padding.
            var actualSizeItems = offsetPosition * cellSize;
            
            if (enableShapeMaskRendering)
            {
                if (targetOutputTextures.outputShapeMaskRT != null)
                {
                    targetOutputTextures.outputShapeMaskRT.Release();
                    targetOutputTextures.outputShapeMaskRT = null;
                }

                targetOutputTextures.outputShapeMaskRT = new RenderTexture(actualSizeItems.x, actualSizeItems.y, 0,
                    RenderTextureFormat.ARGB32);
                cmd.CopyTexture(colourRT, 0, 0, cellSize, cellSize, actualSizeItems.x, actualSizeItems.y,
                    targetOutputTextures.outputShapeMaskRT, 0, 0, 0, 0);

                if (blitShapeMaskToRenderTexture)
                    cmd.Blit(targetOutputTextures.outputShapeMaskRT, renderTexture);
            }

            Graphics.ExecuteCommandBuffer(cmd);
            cmd.Clear();
            if (enableBlurRendering)
                RenderBlurTexture(colourRT, actualSizeItems, targetOutputTextures);
            RenderTexture.ReleaseTemporary(colourRT);
        }

        /// <summary>
        /// Blurs the rendered shape. invertMaterial is applied first, then blurMaterial runs pass
        /// times, ping-ponging between two temporary targets with a widening _offset. The result is
        /// cropped with the same cellSize offset as the mask, so the padding gives the blur empty
        /// pixels to sample around the footprint's edges.
        /// </summary>
        private void RenderBlurTexture(RenderTexture customRenderTexture, Vector2Int actualTextureSize,
            OutputTextures targetOutputTextures)
        {
            var cmdBlur = CommandBufferPool.Get("Bliz");

            var blurRT = Shader.PropertyToID("tmpBlurRT1");
            var blurRT2 = Shader.PropertyToID("tmpBlurRT2");
            cmdBlur.GetTemporaryRT(blurRT, customRenderTexture.width, customRenderTexture.height, 0, FilterMode.Bilinear,
                RenderTextureFormat.ARGB32);
            cmdBlur.GetTemporaryRT(blurRT2, customRenderTexture.width, customRenderTexture.height, 0, FilterMode.Bilinear,
                RenderTextureFormat.ARGB32);

            RenderTargetIdentifier rt = new RenderTargetIdentifier(blurRT);
            RenderTargetIdentifier rt2 = new RenderTargetIdentifier(blurRT2);

            cmdBlur.Blit(customRenderTexture, rt, invertMaterial);
            for (int i = 1; i < pass + 1f; i++)
            {
                cmdBlur.SetGlobalFloat("_offset", 0.5f + i * blurStep);
                cmdBlur.Blit(rt, rt2, blurMaterial);
                // After each pass rt holds the newest result, so the copy below reads the last
                // pass.
                var tmpFreeRT = rt;
                rt = rt2;
                rt2 = tmpFreeRT;
            }

            // Replaces any earlier blur texture in the target set.
            if (targetOutputTextures.outputBlurRT != null)
            {
                targetOutputTextures.outputBlurRT.Release();
                targetOutputTextures.outputBlurRT = null;
            }

            targetOutputTextures.outputBlurRT = new RenderTexture(actualTextureSize.x, actualTextureSize.y, 0,
                RenderTextureFormat.ARGB32);
            cmdBlur.CopyTexture(rt, 0, 0, cellSize, cellSize, actualTextureSize.x, actualTextureSize.y,
                targetOutputTextures.outputBlurRT, 0, 0, 0, 0);

            if (blitBlurToRenderTexture)
                cmdBlur.Blit(targetOutputTextures.outputBlurRT, renderTexture);

            Graphics.ExecuteCommandBuffer(cmdBlur);
            cmdBlur.Clear();
            CommandBufferPool.Release(cmdBlur);
        }

        #region Control

        /// <summary>
        /// Runs when the movement service starts a drag, handing the highlighted item to the drag
        /// manager; it does nothing when no item is highlighted.
        /// </summary>
        private void OnStartDrag()
        {
            if (_highlightPlacedItem == null) return;

            _inventoryMovement.IsMouseStartDrag = false;
            InventoryDragDropManager.Instance.StartedDragging(_highlightPlacedItem.InventoryGrid, _highlightPlacedItem,
                null);
            // The tooltip is hidden, with a lock passed to the tooltip manager, before Unhighlight
            // clears the _highlightPlacedItem that HideToolTip needs.
            HideToolTip(true);
            Unhighlight();
        }

        /// <summary>
        /// Handles the movement service's combine event by passing the highlighted item to the
        /// action manager as a click.
        /// </summary>
        private void CheckEventCombine()
        {
            if (_highlightPlacedItem == null) return;

            _inventoryActionManager.HandlePlacedItemClick(_highlightPlacedItem);
        }

        #endregion

        #region Cell

        /// <summary>
        /// Re-applies cell highlighting for the current region. In the inventory it re-evaluates
        /// the last marked cell. In the temporary area it enables and locks that grid's highlight,
        /// but only while a temporary weapon is present.
        /// </summary>
        public virtual void OnHighlightCell()
        {
            if (_inventoryMovement.CurrentRegion == Region.Inventory)
            {
                UpdateHighlightCell(_highlightCellPosition);
            }
            else if (_inventoryMovement.CurrentRegion == Region.Temporary)
            {
                if (!_inventoryTemporary.HaveTemporaryWeapon) return;

                _inventoryTemporary.EnableGridCell();
                _inventoryTemporary.LockHighlight = true;
                _inventoryTemporary.EmitEnableHighlight();
            }
        }

        /// <summary>
        /// Hides the item's tooltip, then re-evaluates the last marked cell.
        /// </summary>
        public void ActiveHideTooltip(GridPlacedItem placedItem)
        {
            placedItem.EmitOnHideTooltip();
            UpdateHighlightCell(_highlightCellPosition);
        }

        #endregion

        /// <summary>
        /// Opens or closes the context menu of the current tooltip. Opening locks the highlight and
        /// the tooltip on the current item. Closing unlocks both and, when the menu came from the
        /// temporary inventory, hands control back to that region.
        /// </summary>
        public void ActiveContextMenu(bool isActive)
        {
            // Temporary inventory tooltips can open the menu with no grid item highlighted. In
            // that case _highlightPlacedItem is null.
            if (_highlightPlacedItem == null && !_inventoryTemporary.IsShowingTooltip) return;
            var inventoryTooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>();
            // Any tooltip lock already in place is cleared before the tooltip is resolved.
            inventoryTooltipManager.LockTooltip(_highlightPlacedItem, false);
            // The temporary inventory's item takes precedence while its tooltip is showing.
            var currentIndexTooltip = inventoryTooltipManager.ResolveTooltip(_inventoryTemporary.IsShowingTooltip ? _inventoryTemporary.ItemData : (_highlightPlacedItem.ItemData));
            // When no tooltip exists for that item, the menu is neither opened nor closed.
            if (currentIndexTooltip == null) return;

            if(isActive)
            {
                if (_highlightPlacedItem != null) _highlightPlacedItem.ShowTooltip(true);
                currentIndexTooltip.EnabledContextMenu();
                LockHighlight(_highlightPlacedItem);
                inventoryTooltipManager.LockTooltip(_highlightPlacedItem, isActive);
                CoreLifetimeScope.SharedContainer.Resolve<ICursorSetterManager>().SetCursorDefault();
                return;
            }
            
            inventoryTooltipManager.LockTooltip(_highlightPlacedItem, isActive);
            currentIndexTooltip.DisableContextMenu();
            UnlockHighlight();
            // Closing from the temporary inventory restores its highlight in gameplay mode, or
            // hides the tooltip and that highlight otherwise. Either way, the cursor region moves
            // back to Temporary.
            if (_inventoryTemporary.IsShowingTooltip)
            {
                _inventoryTemporary.IsShowingTooltip = false;
                if (_cursorManager.GameControlState == ControlState.Gameplay)
                {
                    _inventoryTemporary.EmitEnableHighlight();
                    _inventoryTemporary.LockHighlight = true;
                }
                else
                {
                    _tooltip.Hide(true);
                    _inventoryTemporary.LockHighlight = false;
                    _inventoryTemporary.EmitDisableHighlight();
                }

                _inventoryMovement.CurrentRegion = Region.Temporary;
                _inventoryTemporaryMovement.HighlightItemSelected();
            }
        }


        /// <summary>
        /// Raises the hide-tooltip event on the current item and hides its tooltip; when isLock is
        /// set, it also passes a lock for that item to the tooltip manager.
        /// </summary>
        protected void HideToolTip(bool isLock)
        {
            if (_highlightPlacedItem == null) return;
            var inventoryTooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>();
            _highlightPlacedItem.EmitOnHideTooltip();
            _highlightPlacedItem.ShowTooltip(false);
            if (isLock)
                inventoryTooltipManager.LockTooltip(_highlightPlacedItem, isLock);
        }

        /// <summary>
        /// Clears both the item highlight and the cell marker; each step respects the lock.
        /// </summary>
        public void UnHighlightObject()
        {
            Unhighlight();
            UnhighlightCell();
        }

        /// <summary>
        /// Releases the textures this component created for the hover, pin and adjacency
        /// highlights.
        /// </summary>
        private void OnDestroy()
        {
            if (_outputTextures != null) _outputTextures.Release();

            if (_pinnedOutputTextures != null)
                _pinnedOutputTextures.Release();

            if (_outputAdjacentTextures != null)
                _outputAdjacentTextures.Release();
        }
    }
}
