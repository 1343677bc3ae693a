/*
 * Draws a hover outline over whichever item or empty cell a screen point or grid position lands on
 * in an inventory grid, plus an optional pinned outline that stays put. The UpdateHighlight
 * overloads resolve a grid cell. They then either outline the item through Highlight and
 * CreateHighlight, or show a single-cell marker through HighlightCell. The outline's look comes
 * from CreateTexture, which renders the item's cell shape into a mask and optionally a blurred
 * copy, then binds both to the outline renderer through a property block. A lock flag freezes what
 * is shown, and many public methods return early while it is set.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using VContainer;

namespace NORDEVEX
{
    public class ArmoryShopHighlighter : MonoBehaviour, IArmoryShopHighlighter
    {
        [SerializeField]
        protected float highlightYPos = 0.1f;

        /// <summary>
        /// Offscreen camera for CreateTexture: viewTranslation plus lookVector is the camera
        /// position and eulerRotation its orientation, while clipNear and clipFar bound the
        /// orthographic depth range.
        /// </summary>
        [HeaderAttribute("Render Matrix")]
        [SerializeField]
        private Vector3 viewTranslation = Vector3.zero;
        [SerializeField]
        private Vector3 lookVector = new Vector3(0, 1, 0);
        [SerializeField]
        private Vector3 objectTranslation = Vector3.zero;

        [SerializeField]
        private float clipNear = 0.01f;
        [SerializeField]
        private float clipFar = 100f;

        /// <summary>
        /// Pixels per grid cell in the rendered masks; each texture side is this value times a cell
        /// count.
        /// </summary>
        [SerializeField]
        private int cellSize = 128;

        [SerializeField]
        private float objectScale = 1f;

        /// <summary>
        /// Number of blur iterations in RenderBlurTexture; blurStep is the extra sample offset
        /// added on each iteration.
        /// </summary>
        [SerializeField]
        private float pass = 1f;

        [SerializeField]
        private float blurStep = 0.25f;

        /// <summary>
        /// Grid that parents every highlight object and maps screen points and grid positions to
        /// cells.
        /// </summary>
        [SerializeField]
        protected NORDEVEX.UI.InventoryGrid targetInventory;

        //Highlight Render
        [SerializeField]
        private GameObject highlightPrefab;

        [SerializeField]
        private GameObject highlightCellPrefab;

        /// <summary>
        /// Extra target that receives a copy of the mask or the blur when the matching blit flag is
        /// set.
        /// </summary>
        [SerializeField]
        private RenderTexture renderTexture;

        [HeaderAttribute("Style Config")]
        [SerializeField]
        private bool useCustomHighlightColor;
        public bool UseCustomHighlightColor { get => useCustomHighlightColor; set => useCustomHighlightColor = value; }

        /// <summary>
        /// HDR color applied to the hover outline when useCustomHighlightColor is on, and always to
        /// the pinned outline.
        /// </summary>
        [ColorUsageAttribute(true, true)]
        [SerializeField]
        protected Color customHighlightColor;

        [SerializeField]
        private Vector3 eulerRotation;

        [HeaderAttribute("Renders")]
        [SerializeField]
        private bool enableBlurRendering;

        [SerializeField]
        private bool enableShapeMaskRendering;

        [SerializeField]
        private bool blitShapeMaskToRenderTexture;

        [SerializeField]
        private bool blitBlurToRenderTexture;

        [SerializeField]
        private Material renderMaterial;

        [SerializeField]
        private Material blurMaterial;

        [SerializeField]
        private Material invertMaterial;

        [SerializeField]
        private Mesh renderMesh;

        [HeaderAttribute("Color Cell")]
        [SerializeField]
        protected Color unLockCell;
        [SerializeField]
        protected Color lockCell;

        /// <summary>
        /// Reused for every shape-mask render; it is created in Start, or by HighlightCell if it is
        /// still null.
        /// </summary>
        private CommandBuffer cmd;

        /// <summary>
        /// Pair of textures owned by one outline; Release frees both and nulls the fields, so a
        /// second call does nothing.
        /// </summary>
        public class OutputTextures
        {
            public RenderTexture outputShapeMaskRT;
            public RenderTexture outputBlurRT;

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
        /// Textures for the hover outline; the pinned outline keeps its own set, so re-rendering
        /// one leaves the other intact.
        /// </summary>
        private OutputTextures _outputTextures;

        private GameObject _highlightObject;
        private Material _highlightMaterial;
        private MeshRenderer _highlightRenderer;
        private MaterialPropertyBlock _highlightMPB;

        protected GameObject _highlightCellObject;
        protected Renderer _highlightCellRenderer;
        /// <summary>
        /// Last grid position given to UpdateTransform; OnHighlightCell and ActiveHideTooltip rerun
        /// the hover update from it.
        /// </summary>
        protected Vector2Int _highlightCellPosition;

        protected UI.GridPlacedItem _highlightPlacedItem;
        protected Vector2Int _highlightPosition;
        private Dir _highlightDirection;

        /// <summary>
        /// While true, hover updates and the highlight and unhighlight calls are ignored.
        /// </summary>
        private bool _lockHighlight;

        public UI.GridPlacedItem CurrentHighlightedItem
        {
            get { return _highlightPlacedItem; }
        }

        /// <summary>
        /// Item outlined by Pin; Highlight skips it so the same item is not outlined twice.
        /// </summary>
        private UI.GridPlacedItem _pinnedPlacedItem;
        private OutputTextures _pinnedOutputTextures;

        [SerializeField]
        private GameObject _pinnedHighlightObject;

        private UI.IArmoryRoomTooltipManager _armoryRoomTooltipManager;
        private ICursorManager _cursorManager;
        protected ISoundPlayer _soundPlayer;
        private UI.ITooltip _tooltip;

        private void Awake()
        {
            Initialization();
        }

        public GameObject HighlightCellObject => _highlightCellObject;

        private bool isShowingTooltip = false;

        private bool _initialized;

        /// <summary>
        /// The _initialized guard means Awake and any earlier external call resolve the services
        /// and create the highlight objects only once. Both objects start hidden under the grid's
        /// item container.
        /// </summary>
        public void Initialization()
        {
            if (_initialized) return;
            _initialized = true;
            _armoryRoomTooltipManager = CoreLifetimeScope.SharedContainer.Resolve<UI.IArmoryRoomTooltipManager>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _tooltip = CoreLifetimeScope.SharedContainer.Resolve<UI.ITooltip>();

            _outputTextures = new OutputTextures();

            InitHighlightObject();
            InitHighlightCellObject();
        }

        private void Start()
        {
            cmd = new CommandBuffer();
        }

        private void InitHighlightCellObject()
        {
            _highlightCellObject = GameObject.Instantiate(highlightCellPrefab, targetInventory.ItemContainerTransform);
            _highlightCellRenderer = _highlightCellObject.GetComponent<Renderer>();
            _highlightCellObject.SetActive(false);
        }

        private void InitHighlightObject()
        {
            _highlightObject = GameObject.Instantiate(highlightPrefab, targetInventory.ItemContainerTransform);
            _highlightRenderer = _highlightObject.GetComponent<MeshRenderer>();
            _highlightObject.SetActive(false);

            _highlightMPB = new MaterialPropertyBlock();
        }

        public void UpdateHighlight(Vector2 screenPoint)
        {
            // While locked, moving the pointer changes nothing on screen.
            if (_lockHighlight)
                return;

            // A point outside the grid clears the item outline but leaves the cell marker as it
            // was.
            if (targetInventory.ConvertScreenPointToGridPosition(screenPoint, out Vector2Int gridPos))
            {
                UpdateHighlightCell(gridPos);
            }
            else
            {
                Unhighlight();
            }
        }

        public void UpdateHighlight(Vector2Int gridPosition)
        {
            if (_lockHighlight)
                return;

            UpdateHighlightCell(gridPosition);
        }

        /// <summary>
        /// Same flow as UpdateHighlightCell, but for a known item: it skips when that item is
        /// already outlined at its current origin, moves the marker to the origin, and plays the
        /// haptic sound only when the item's instance differs from the last one.
        /// </summary>
        public void UpdateHighlight(UI.GridPlacedItem placedItem)
        {
            if (_lockHighlight)
                return;

            if (placedItem != null && placedItem == _highlightPlacedItem && _highlightPosition == placedItem.GridOrigin)
                return;

            UpdateTransform(placedItem.GridOrigin);

            if (placedItem != null)
            {
                UnhighlightCell();

                if (placedItem != _highlightPlacedItem)
                    HideToolTip(false);

                Highlight(placedItem);

                if (placedItem.InstancedItem != _lastHighlightItem)
                {
                    _lastHighlightItem = placedItem.InstancedItem;
                    _soundPlayer.PlayUISound(GameSoundID.UI_ARMORY_GRID_HAPTIC);
                }
            }
        }

        protected InstancedItem _lastHighlightItem;
        /// <summary>
        /// Core hover step. Example: moving from an item onto an empty locked cell inside the grid
        /// clears the outline and resets _lastHighlightItem, so returning to the same item plays
        /// the sound again; it also shows the marker in the locked color.
        /// </summary>
        public void UpdateHighlightCell(Vector2Int gridPos)
        {
            var placedItem = targetInventory.FirstItemAtPosition(gridPos);

            // Skips all work while the pointer stays over the same item at the same origin, so the
            // outline texture is not rebuilt every frame.
            if (placedItem != null && placedItem == _highlightPlacedItem && _highlightPosition == placedItem.GridOrigin)
                return;

            // The marker is moved even over an item, so UpdateMaterialCell and OnHighlightCell
            // always read the current cell.
            UpdateTransform(gridPos);

            if (placedItem != null)
            {
                var itemSimura = placedItem as ArmoryPlaceItem;
                if (itemSimura != null)
                {
                    // The tooltip data follows the hover only while the tooltip manager is not
                    // locked.
                    if (!_armoryRoomTooltipManager.LockTooltip)
                        _armoryRoomTooltipManager.CurrentItemData = itemSimura;
                }

                UnhighlightCell();

                // HideToolTip acts on _highlightPlacedItem, so it must run before Highlight
                // replaces that field with the new item.
                if (placedItem != _highlightPlacedItem)
                    HideToolTip(false);

                Highlight(placedItem);

                if (placedItem.InstancedItem != _lastHighlightItem)
                {
                    _lastHighlightItem = placedItem.InstancedItem;
                    _soundPlayer.PlayUISound(GameSoundID.UI_ARMORY_GRID_HAPTIC);
                }
            }
            else
            {
                Unhighlight();
                _lastHighlightItem = null;

                // Positions outside the grid get no marker.
                if (targetInventory.Grid.Contains(gridPos))
                {
                    HighlightCell(gridPos);
                }
                else
                {
                    UnhighlightCell();
                }
            }
        }

        protected virtual void UpdateTransform(Vector2Int gridPos)
        {
            // Grid x and y map to local x and z, and the marker always keeps unit scale.
            _highlightCellObject.transform.localPosition = new Vector3(gridPos.x, highlightYPos, gridPos.y);
            _highlightCellObject.transform.localScale = new Vector3(1, 1, 1);
            _highlightCellPosition = gridPos;
        }

        protected virtual void UpdateMaterialCell()
        {
            // Recovers the cell from the position set by UpdateTransform; for example, local (3,
            // 0.1, 2) floors to cell (3, 2).
            var pos = _highlightCellObject.transform.localPosition;
            Vector2Int previousPosition = Vector2Int.FloorToInt(new Vector2(pos.x, pos.z));
            if (targetInventory.Grid[previousPosition].IsLocked)
            {
                // Renderer.material gives this renderer its own material instance, so the color
                // change does not reach other users of the prefab's material.
                _highlightCellRenderer.material.SetColor("_Color", lockCell);
            }
            else
            {
                _highlightCellRenderer.material.SetColor("_Color", unLockCell);
            }
        }

        public void Unhighlight()
        {
            if (_lockHighlight)
                return;

            if (_highlightObject)
            {
                _highlightObject.SetActive(false);
            }

            // Runs before the field is cleared, because HideToolTip needs the item that is still
            // outlined.
            HideToolTip(false);
            _highlightPlacedItem = null;
        }

        public void UnhighlightCell()
        {
            if (_lockHighlight)
                return;

            if (_highlightCellObject)
            {
                _highlightCellObject.SetActive(false);
            }
        }

        private void ConfigPropertyBlock(MaterialPropertyBlock mpb, OutputTextures outputTextures, bool forceCustomColor)
        {
            // With no custom color, Clear drops any color set earlier so the material's own color
            // shows. The textures are set after either branch, so Clear never leaves the block
            // without them.
            if (useCustomHighlightColor || forceCustomColor)
            {
                mpb.SetColor("_Color", customHighlightColor);
            }
            else
            {
                mpb.Clear();
            }

            mpb.SetTexture("_MainTex", outputTextures.outputShapeMaskRT);
            mpb.SetTexture("_BlurTex", outputTextures.outputBlurRT);
        }

        /// <summary>
        /// Reapplies the property block and the cell color without re-rendering textures, which
        /// picks up a changed useCustomHighlightColor or a cell whose lock state changed.
        /// </summary>
        public void RefreshHighlight()
        {
            if (_highlightObject.activeSelf)
            {
                if (_highlightMPB != null)
                {
                    ConfigPropertyBlock(_highlightMPB, _outputTextures, false);

                    _highlightRenderer.SetPropertyBlock(_highlightMPB);
                }
            }

            if (_highlightCellObject.activeSelf)
            {
                UpdateMaterialCell();
            }
        }

        /// <summary>
        /// Highlight runs before the flag is set because it returns early while locked, so a lock
        /// that is already on keeps the current outline. Passing null hides the outline directly
        /// instead of calling Unhighlight.
        /// </summary>
        public void LockHighlight(UI.GridPlacedItem placedItem)
        {
            if (placedItem != null)
            {
                Highlight(placedItem);
            }
            else
            {
                if (_highlightObject)
                {
                    _highlightObject.SetActive(false);
                }

                _highlightPlacedItem = null;
            }

            _lockHighlight = true;
        }

        /// <summary>
        /// Sets the flag only, with no change to what is shown.
        /// </summary>
        public void LockHighlight(bool lockHighlight)
        {
            _lockHighlight = lockHighlight;
        }

        public bool IsHighlighting()
        {
            return _highlightObject.gameObject.activeSelf;
        }

        /// <summary>
        /// Under mouse and keyboard control, unlocking re-runs the hover at the current mouse
        /// position so the outline catches up with a pointer that moved while locked.
        /// </summary>
        public void UnlockHighlight()
        {
            if (!_lockHighlight)
                return;

            _lockHighlight = false;

            if (IsHighlighting() && _cursorManager.GameControlState == ControlState.Mouse_KeyBoard)
            {
                UpdateHighlight(Input.mousePosition);
            }

        }

        /// <summary>
        /// Replaces any previous pin by releasing its textures and destroying its object. It then
        /// builds a fresh outline with its own textures at the item's origin, stretched over its
        /// footprint and always tinted with the custom color.
        /// </summary>
        public void Pin(UI.GridPlacedItem placedItem)
        {
            if (_pinnedOutputTextures != null)
            {
                _pinnedOutputTextures.Release();
                _pinnedOutputTextures = null;
            }

            if (_pinnedHighlightObject != null)
            {
                GameObject.Destroy(_pinnedHighlightObject);
                _pinnedHighlightObject = null;
            }

            _pinnedOutputTextures = new OutputTextures();
            _pinnedPlacedItem = placedItem;
            _pinnedHighlightObject = GameObject.Instantiate(highlightPrefab, targetInventory.ItemContainerTransform);
            Vector2Int gridSize = placedItem.ItemData.GetGridSize(placedItem.Direction);
            _pinnedHighlightObject.transform.localPosition = targetInventory.LocalPositionForCell(placedItem.GridOrigin) + new Vector3(0f, highlightYPos, 0);
            _pinnedHighlightObject.transform.localScale = new Vector3(gridSize.x, 1, gridSize.y);
            // Must run before ConfigPropertyBlock, which binds the textures this creates.
            CreateTexture(placedItem.ItemData, placedItem.Direction, _pinnedOutputTextures);

            MaterialPropertyBlock pinMPB = new MaterialPropertyBlock();
            ConfigPropertyBlock(pinMPB, _pinnedOutputTextures, true);
            _pinnedHighlightObject.GetComponent<MeshRenderer>().SetPropertyBlock(pinMPB);
            _pinnedHighlightObject.SetActive(true);
        }

        public void UnPin()
        {
            if (_pinnedHighlightObject != null)
            {
                GameObject.Destroy(_pinnedHighlightObject);
                _pinnedHighlightObject = null;
            }
            if (_pinnedOutputTextures != null)
            {
                _pinnedOutputTextures.Release();
                _pinnedOutputTextures = null;
            }
            _pinnedPlacedItem = null;
        }

        public void Highlight(UI.GridPlacedItem placedItem, bool isTempItem = false)
        {
            if (_lockHighlight)
                return;

            if (_pinnedPlacedItem != null && _pinnedPlacedItem == placedItem)
                return;

            // Recreates the outline object if it was destroyed.
            if (_highlightObject == null)
            {
                InitHighlightObject();
            }

            //同じアイテムを再度Highlightされた場合はUIを更新して終了する
            if (_highlightPlacedItem == placedItem &&
                _highlightDirection == placedItem.Direction &&
                _highlightPosition == placedItem.GridOrigin &&
                !isTempItem)
            {
                placedItem.EmitOnShowTooltip();
                return;
            }

            // Together with the direction and origin stored by CreateHighlight, this feeds the
            // repeat check above on the next call.
            _highlightPlacedItem = placedItem;

            CreateHighlight(placedItem.Direction, placedItem.GridOrigin, placedItem.ItemData, Vector3.zero);

            // Under mouse and keyboard control the tooltip is not raised here; other control
            // states show it immediately.
            if (_cursorManager.GameControlState == ControlState.Mouse_KeyBoard)
                return;

            _highlightPlacedItem.EmitOnShowTooltip();
        }

        /// <summary>
        /// Stores direction and origin for Highlight's repeat check, then places and scales the
        /// outline over the footprint (a 2x3 footprint gives local scale (2, 1, 3)), renders fresh
        /// textures and binds them. The position argument is read only when isTempItem is true; it
        /// then replaces the world X and Z while the height from the grid is kept.
        /// </summary>
        public void CreateHighlight(Dir dir, Vector2Int gridOrigin, InventoryItemData itemData, Vector3 position, bool isTempItem = false)
        {
            _highlightDirection = dir;
            _highlightPosition = gridOrigin;
            Vector2Int gridSize = itemData.GetGridSize(dir);

            _highlightObject.transform.localPosition = targetInventory.LocalPositionForCell(gridOrigin) + new Vector3(0f, highlightYPos, 0);
            _highlightObject.transform.localScale = new Vector3(gridSize.x, 1, gridSize.y);
            if (isTempItem)
            {
                Vector3 highlightPosition = _highlightObject.transform.position;
                _highlightObject.transform.position = new Vector3(position.x, highlightPosition.y, position.z);
            }

            CreateTexture(itemData, dir, _outputTextures);
            ConfigPropertyBlock(_highlightMPB, _outputTextures, false);
            _highlightRenderer.SetPropertyBlock(_highlightMPB);

            _highlightObject.SetActive(true);
        }

        /// <summary>
        /// Passing true to Highlight forces a rebuild even when item, direction and origin match;
        /// the given world position then overrides the grid-based placement.
        /// </summary>
        public void Highlight(UI.GridPlacedItem placedItem, Vector3 position, bool isTempItem)
        {
            if (placedItem != null)
            {
                _highlightPlacedItem = placedItem;

                Highlight(placedItem, true);
            }

            _highlightObject.transform.position = position;
        }

        /// <summary>
        /// Ensures the command buffer and marker exist, then colors and shows the marker at the
        /// position last set by UpdateTransform.
        /// </summary>
        public void HighlightCell(Vector2Int gridPosition)
        {
            if (_lockHighlight)
                return;

            if (cmd == null)
            {
                cmd = new CommandBuffer();
            }
            
            if (_highlightCellObject == null)
            {
                InitHighlightCellObject();
            }

            UpdateMaterialCell();
            _highlightCellObject.SetActive(true);
        }

        /// <summary>
        /// Renders the item's cells, seen from above, into a temporary texture one cell larger than
        /// the footprint on each side, then copies out the inner footprint. Example: a 2x1
        /// footprint with cellSize 128 gives texCellSize (4, 3), a 512x384 render, and a 256x128
        /// copy starting at pixel (128, 128). The border gives the blur room to spread before it is
        /// trimmed.
        /// </summary>
        public void CreateTexture(InventoryItemData itemData, Dir direction, OutputTextures targetOutputTextures)
        {
            var gridpos_list = itemData.GetGridPositionList(Vector2Int.zero, direction);
            var item_size = itemData.GetGridSize(direction);

            var texOffset = 1;           
            var texCellSize = item_size + new Vector2Int(texOffset * 2, texOffset * 2);
            var texSize = new Vector2Int(texCellSize.x * cellSize, texCellSize.y * cellSize);

            // Centers the padded shape on the origin. For texCellSize (4, 3) this is (-1.5, 0,
            // -1), so cell (0, 0) lands at x = 1 - 1.5 = -0.5 and z = 1 - 1 = 0.
            var worldAdjust = new Vector3((texCellSize.x - 1) * 0.5f, 0f, (texCellSize.y - 1) * 0.5f) * -1f;

            //Create Shape Mask RenderTexture
            var outputShapeMaskRT = RenderTexture.GetTemporary(texSize.x, texSize.y, 0, RenderTextureFormat.ARGB32);
            cmd.Clear();
            cmd.SetRenderTarget(outputShapeMaskRT);
            cmd.ClearRenderTarget(true, true, Color.clear);

            // Half-extents of the orthographic view match the padded texture in cell units (2 and
            // 1.5 in the example), so one cell maps to cellSize pixels.
            float xSize = texCellSize.x * 0.5f;
            float zSize = texCellSize.y * 0.5f;

            Matrix4x4 worldMatrix = Matrix4x4.TRS(this.viewTranslation + this.lookVector, Quaternion.identity * Quaternion.Euler(this.eulerRotation), Vector3.one);
            Matrix4x4 projMatrix = Matrix4x4.Ortho(-xSize, xSize, -zSize, zSize, clipNear, clipFar);

            // Negating Z turns the camera transform's forward axis into the view-space convention
            // Unity expects, where the camera looks along negative Z.
            Matrix4x4 nonFlippedViewMat = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 1, -1)) * worldMatrix.inverse;

            cmd.SetViewProjectionMatrices(nonFlippedViewMat, projMatrix);
            // Cells are drawn in white on a target cleared to transparent, so the mask records
            // which pixels the cells cover.
            renderMaterial.SetColor("_Color", Color.white);
            MaterialPropertyBlock mpb = new MaterialPropertyBlock();

            foreach (var gridpos in gridpos_list)
            {
                Matrix4x4 objectMat = Matrix4x4.TRS(new Vector3(texOffset + gridpos.x, 0f, texOffset + gridpos.y) + worldAdjust + this.objectTranslation, Quaternion.identity, Vector3.one * this.objectScale);

                Vector4 linkflag;
                // Each cell's draw carries a link-flag vector computed from the whole cell list
                // and that one cell.
                linkflag = GridSlotView3D.GetLinkFlagVector(gridpos_list, gridpos);
                mpb.SetVector(GridSlotView3D.LinkFlagID, linkflag);
                cmd.DrawMesh(this.renderMesh, objectMat, this.renderMaterial, 0, 0, mpb);
            }

            var actualTextureSize = item_size * cellSize;

            if (enableShapeMaskRendering)
            {
                //Copy mesh size to returned (trimmed) RenderTexture.
                if (targetOutputTextures.outputShapeMaskRT != null)
                {
                    targetOutputTextures.outputShapeMaskRT.Release();
                    targetOutputTextures.outputShapeMaskRT = null;
                }

                targetOutputTextures.outputShapeMaskRT = new RenderTexture(actualTextureSize.x, actualTextureSize.y, 0, RenderTextureFormat.ARGB32);
                // Copies only the inner footprint, skipping the one-cell border.
                cmd.CopyTexture(outputShapeMaskRT, 0, 0, cellSize, cellSize, actualTextureSize.x, actualTextureSize.y, targetOutputTextures.outputShapeMaskRT, 0, 0, 0, 0);

                if (blitShapeMaskToRenderTexture)
                {
                    cmd.Blit(targetOutputTextures.outputShapeMaskRT, renderTexture);
                }
            }

            // The mask draw must execute before the blur reads the temporary texture, which is
            // released only after the blur has run.
            Graphics.ExecuteCommandBuffer(cmd);
            cmd.Clear();

            if (enableBlurRendering)
            {
                RenderBlurTexture(outputShapeMaskRT, actualTextureSize, targetOutputTextures);
            }

            RenderTexture.ReleaseTemporary(outputShapeMaskRT);
        }

        /// <summary>
        /// Inverts the untrimmed mask into one temporary target, then ping-pongs between two
        /// targets pass times, raising _offset each time; with pass 3 and blurStep 0.25 the offsets
        /// are 0.75, 1.0 and 1.25. After each swap tmpBlurRT1 holds the latest result, which is
        /// trimmed by the same one-cell border as the mask.
        /// </summary>
        private void RenderBlurTexture(RenderTexture customRenderTexture, Vector2Int actualTextureSize, OutputTextures targetOutputTextures)
        {
            var blurCmd = CommandBufferPool.Get("Bliz");
            int tmpBuffer1 = Shader.PropertyToID("tmpBlurRT1");
            int tmpBuffer2 = Shader.PropertyToID("tmpBlurRT2");

            blurCmd.GetTemporaryRT(tmpBuffer1, customRenderTexture.width, customRenderTexture.height, 0, FilterMode.Bilinear, RenderTextureFormat.ARGB32);
            blurCmd.GetTemporaryRT(tmpBuffer2, customRenderTexture.width, customRenderTexture.height, 0, FilterMode.Bilinear, RenderTextureFormat.ARGB32);

            RenderTargetIdentifier tmpBlurRT1 = new RenderTargetIdentifier(tmpBuffer1);
            RenderTargetIdentifier tmpBlurRT2 = new RenderTargetIdentifier(tmpBuffer2);

            blurCmd.Blit(customRenderTexture, tmpBlurRT1, invertMaterial);

            for (int i = 1; i < pass + 1; i++)
            {
                blurCmd.SetGlobalFloat("_offset", 0.5f + i * blurStep);
                blurCmd.Blit(tmpBlurRT1, tmpBlurRT2, blurMaterial);

                var temp = tmpBlurRT1;
                tmpBlurRT1 = tmpBlurRT2;
                tmpBlurRT2 = temp;
            }

            // Frees the previous blur texture before replacing it.
            if (targetOutputTextures.outputBlurRT != null)
            {
                targetOutputTextures.outputBlurRT.Release();
                targetOutputTextures.outputBlurRT = null;
            }

            targetOutputTextures.outputBlurRT = new RenderTexture(actualTextureSize.x, actualTextureSize.y, 0, RenderTextureFormat.ARGB32);
            blurCmd.CopyTexture(tmpBlurRT1, 0, 0, cellSize, cellSize, actualTextureSize.x, actualTextureSize.y, targetOutputTextures.outputBlurRT, 0, 0, 0, 0);

            if (blitBlurToRenderTexture)
            {
                blurCmd.Blit(targetOutputTextures.outputBlurRT, renderTexture);
            }

            Graphics.ExecuteCommandBuffer(blurCmd);
            blurCmd.Clear();
            CommandBufferPool.Release(blurCmd);
        }

        /// <summary>
        /// Reruns the hover update at the last marker position, which picks up grid changes under a
        /// pointer that has not moved.
        /// </summary>
        public virtual void OnHighlightCell()
        {
            UpdateHighlightCell(_highlightCellPosition);
        }

        /// <summary>
        /// Does nothing when no item is outlined; isLock true also asks the inventory tooltip
        /// manager to lock the tooltip on that item.
        /// </summary>
        protected void HideToolTip(bool isLock)
        {
            if (_highlightPlacedItem == null)
                return;

            var armoryInventoryTooltipManager = CoreLifetimeScope.SharedContainer.Resolve<UI.IInventoryTooltipManager>();
            _highlightPlacedItem.EmitOnHideTooltip();
            _highlightPlacedItem.ShowTooltip(false);

            if (isLock)
            {
                armoryInventoryTooltipManager.LockTooltip(_highlightPlacedItem, isLock);
            }
        }

        /// <summary>
        /// Hides the given item's tooltip, then reruns the hover update at the last marker
        /// position.
        /// </summary>
        public void ActiveHideTooltip(UI.GridPlacedItem placedItem)
        {
            placedItem.EmitOnHideTooltip();
            UpdateHighlightCell(_highlightCellPosition);
        }

        public void UnHighlightObject()
        {
            Unhighlight();
            UnhighlightCell();
        }

        /// <summary>
        /// Frees both texture sets; Release skips fields that are already null.
        /// </summary>
        private void OnDestroy()
        {
            if (_outputTextures != null)
            {
                _outputTextures.Release();
            }

            if (_pinnedOutputTextures  != null)
            {
                _pinnedOutputTextures.Release();
            }
        }
    }
}
