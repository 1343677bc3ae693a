/*
 * Builds and places a tooltip for an inventory or shop item. ShowTooltip has a caller-supplied
 * callback fill a fresh TooltipBuilder, and BuildContents turns the builder into UI: it clears the
 * old lines, sizes the shape grid, sets the tier text and spawns one prefab per line into one of
 * three containers. A coroutine then waits for the end of the frame and calls SetupPosition, which
 * places the tooltip next to the item for each supported item kind, clamps it inside the parent
 * and moves the bonus panel. canvasGroup.interactable acts as the shown flag that Show and Hide
 * check, and Start must run first because it assigns inforBounsPanel and the content layout
 * references.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX;
using NORDEVEX.UI;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Experimental.Rendering;
using UnityEngine.UI;
using VContainer;
using Object = UnityEngine.Object;

namespace NORDEVEX.UI
{
    public class UIItemInfo : UIBehaviour, ITooltip
    {
        /// <summary>
        /// Added to the grid's preferred size and negated in BuildItemShapeGrid; a 216x108 grid
        /// with the defaults is anchored at (-246, -138).
        /// </summary>
        [SerializeField] private float offsetItemShapeGridHorizontal = 30;
        [SerializeField] private float offsetItemShapeGridVertical = 30;
        
        /// <summary>
        /// Gap between the tooltip and the bonus panel, used by every placement branch of
        /// SetPositionInforBounsPanel.
        /// </summary>
        [SerializeField] private float offsetInforBonusPanel = 15;

        /// <summary>
        /// Distance kept from the parent's half-size bounds when SetupPosition clamps the tooltip.
        /// </summary>
        [SerializeField] private float screenMargin = 20;

        [SerializeField] protected Transform contentTransform;
        [SerializeField] private RectTransform itemShapeGridTransform;

        /// <summary>
        /// Taken from rectInforBonusPanel in Start, so Hide and SetupPosition need Start to have
        /// run.
        /// </summary>
        protected UIInforBounsPanel inforBounsPanel;
        [SerializeField] private UIItemShapeGrid itemShapeGrid;
        [SerializeField] private UIContextMenu contextMenu;
        [SerializeField] protected TextMeshProUGUI txtItemTier;
        [SerializeField] protected ColorSchemeCollection colorScheme;
        [SerializeField] protected VerticalLayoutGroup verticalLayoutImageItem;
        [SerializeField] protected CanvasGroup canvasGroup;

        [SerializeField] protected RectTransform rectInforBonusPanel;
        [SerializeField] protected RectTransform descriptionItem;
        [SerializeField] protected GameObject div;
        [SerializeField] protected RectTransform customTooltip;

        private UITooltipStyleManifest _tooltipStyleManifest;
        private WeaponStatFormatManifest _weaponStatFormatManifest;
        private IInventoryManager _inventoryManager;
        /// <summary>
        /// Holds the most recently spawned scaling description. The check in SetupPosition uses
        /// Unity's bool conversion, which is false once the referenced object has been destroyed.
        /// </summary>
        private UIScalingDescription _scalingDescription;
        
        protected RectTransform _rectContentTransform;
        protected VerticalLayoutGroup _verticalLayoutContentTransform;

        /// <summary>
        /// Resolved from the shared container on first access and cached afterwards.
        /// </summary>
        private IInventoryManager InventoryManager
        {
            get
            {
                if (_inventoryManager == null)
                    _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
                return _inventoryManager;
            }
        }

        /// <summary>
        /// Resolved lazily in the same way as InventoryManager. The backing field is declared
        /// below.
        /// </summary>
        protected IInventoryTooltipManager InventoryTooltipManager
        {
            get
            {
                if (_tooltipManager == null)
                    _tooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>();
                return _tooltipManager;
            }
        }

        private IInventoryTooltipManager _tooltipManager;
        public event Action OnContextMenuEnabled;
        public event Action OnContextMenuDisable;

        /// <summary>
        /// Loaded from Resources on first access. If the asset is missing the load returns null and
        /// is tried again on the next access.
        /// </summary>
        public UITooltipStyleManifest TooltipStyleManifest
        {
            get
            {
                if (_tooltipStyleManifest == null)
                    _tooltipStyleManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
                return _tooltipStyleManifest;
            }
        }

        public WeaponStatFormatManifest WeaponStatFormatManifest
        {
            get
            {
                if (_weaponStatFormatManifest == null)
                    _weaponStatFormatManifest = Resources.Load<WeaponStatFormatManifest>("Manifests/WeaponStatFormatManifest");
                return _weaponStatFormatManifest;
            }
        }

        /// <summary>
        /// Caches the bonus panel and layout components that SetupPosition and Hide rely on. Both
        /// highlighter handlers run in subscription order each time DisableContextMenu fires.
        /// </summary>
        protected override void Start()
        {
            var highlighter = CoreLifetimeScope.SharedContainer.Resolve<IInventoryHighlighter>();
            inforBounsPanel = rectInforBonusPanel.GetComponent<UIInforBounsPanel>();
            _rectContentTransform = contentTransform.GetComponent<RectTransform>();
            _verticalLayoutContentTransform = contentTransform.GetComponent<VerticalLayoutGroup>();

            OnContextMenuDisable += highlighter.UnlockHighlight;
            OnContextMenuDisable += highlighter.OnHighlightCell;
        }

        /// <summary>
        /// Removes generated lines from the three line containers. A child whose LayoutElement has
        /// ignoreLayout set is kept, so fixed elements in those containers survive every rebuild.
        /// Destroy is deferred by Unity, so the children can be destroyed while the loop iterates
        /// over them.
        /// </summary>
        public virtual void CleanUp()
        {
            foreach (Transform child in contentTransform)
            {
                if (child.gameObject.GetComponent<LayoutElement>() == null || !child.gameObject.GetComponent<LayoutElement>().ignoreLayout)
                    Destroy(child.gameObject);
            }

            foreach (Transform child in descriptionItem)
            {
                if (child.gameObject.GetComponent<LayoutElement>() == null || !child.gameObject.GetComponent<LayoutElement>().ignoreLayout)
                    Destroy(child.gameObject);
            }

            foreach (Transform child in customTooltip)
            {
                if (child.gameObject.GetComponent<LayoutElement>() == null || !child.gameObject.GetComponent<LayoutElement>().ignoreLayout)
                    Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Each call gets a new builder, so lines never carry over from an earlier tooltip. The
        /// contents are rebuilt only after the callback returns.
        /// </summary>
        protected void Setup(Action<TooltipBuilder> configureFunc)
        {
            TooltipBuilder builder = new TooltipBuilder(this.TooltipStyleManifest, WeaponStatFormatManifest);
            configureFunc(builder);

            BuildContents(builder);
        }
        
        /// <summary>
        /// Takes corner index 2 of the cell's WorldCorners, projects it to the screen with the
        /// grid's canvas camera and converts it back into local UI space.
        /// </summary>
        private Vector2 GetAnchoredPosition2D(GridPlacedItem placedItem, Vector2Int posShow)
        {
            var corners = placedItem.InventoryGrid.Grid[posShow].WorldCorners;
            var rect = GetComponentInParent<RectTransform>();
            var pos = RectTransformUtility.WorldToScreenPoint(placedItem.InventoryGrid.CanvasCamera, corners[2]);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, pos, placedItem.InventoryGrid.CanvasCamera, out var localPosition);
            return localPosition;
        }

        /// <summary>
        /// Used for items that are not in Grid mode. The world-to-screen step uses the grid's
        /// ViewCamera and the screen-to-local step uses the CanvasCamera; for example, posShow
        /// (2,1) with CellSize 0.5 gives the local point (1.5, 0, 1.0).
        /// </summary>
        private Vector2 GetAnchoredPosition3D(GridPlacedItem placedItem, Vector2Int posShow)
        {
            var grid = placedItem.InventoryGrid;
            // Scales the next cell index by the cell size on both x and z, which lands on the far
            // corner of the cell in the item container's local space.
            var worldPosition = new Vector3((posShow.x + 1) * grid.CellSize, 0, (posShow.y + 1) * grid.CellSize);
            var worldSpace = grid.ItemContainerTransform.TransformPoint(worldPosition);
            var screenPosition = RectTransformUtility.WorldToScreenPoint(grid.ViewCamera, worldSpace);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(GetComponentInParent<RectTransform>(), screenPosition, placedItem.InventoryGrid.CanvasCamera, out var localPosition);
            return localPosition;
        }

        /// <summary>
        /// Same projection, but it starts from a grid rather than a placed item, for temporary
        /// items that have only a grid origin.
        /// </summary>
        private Vector2 GetAnchoredPosition3D(InventoryGrid grid, Vector2Int posShow)
        {
            var worldPosition = new Vector3((posShow.x + 1) * grid.CellSize, 0, (posShow.y + 1) * grid.CellSize);
            var worldSpace = grid.ItemContainerTransform.TransformPoint(worldPosition);
            var screenPosition = RectTransformUtility.WorldToScreenPoint(grid.ViewCamera, worldSpace);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(GetComponentInParent<RectTransform>(), screenPosition, grid.CanvasCamera, out var localPosition);
            return localPosition;
        }

        /// <summary>
        /// height and width are half the parent's size and are used as the bounds for clamping.
        /// Every branch sets anchoredPosition, and the shared tail then places the bonus panel and
        /// fixes the content width.
        /// </summary>
        protected void SetupPosition<T>(T item)
        {
            var parentRT = GetComponentInParent<RectTransform>();
            var height = transform.parent.GetComponent<RectTransform>().rect.height / 2;
            var width = transform.parent.GetComponent<RectTransform>().rect.width / 2;
            
            var heightTooltip = GetComponent<RectTransform>().rect.height;
            var widthTooltip = GetComponent<RectTransform>().rect.width;
            var rt = GetComponent<RectTransform>();

            //Shop items or inventory items
            if (item is GridPlacedItem)
            {
                var placedItem = item as GridPlacedItem;
                var posShow = new Vector2Int();
                // Starting below every possible y ensures the first cell in the rightmost column
                // is always accepted.
                int lastY = int.MinValue;
                var listPosition = (placedItem).GetGridPositionList();
                int largestX = listPosition.Max(a => a.x);
                int largestY = listPosition.Max(a => a.y);
                // Keeps the highest cell in the rightmost column, and the check below raises it to
                // the item's overall top row. For the cells (0,0), (0,1) and (1,0), largestX is 1,
                // the loop picks (1,0), and largestY 1 turns it into (1,1), the corner of the
                // bounding box even though that cell is empty.
                foreach (var pos in listPosition)
                {
                    if (pos.x == largestX && pos.y > lastY)
                    {
                        lastY = pos.y;
                        posShow = pos;
                    }
                }

                if (posShow.y < largestY)
                    posShow = new Vector2Int(posShow.x, largestY);
                // Grid mode reads 2D cell corners; any other mode projects from the 3D item
                // container.
                var anchorPos = placedItem.ItemMode == InventoryMode.Grid ? GetAnchoredPosition2D(placedItem, posShow) : GetAnchoredPosition3D(placedItem, posShow);

                // Shifts the tooltip up when its bottom would pass the lower bound. With height
                // 540, anchor y -300, tooltip height 400 and margin 20: |-700| > 540, so y becomes
                // -300 + 700 - 540 + 20 = -120, and the bottom edge sits at -520.
                if (Mathf.Abs(anchorPos.y - heightTooltip) > height)
                {
                    anchorPos = new Vector2(anchorPos.x, anchorPos.y + Mathf.Abs(anchorPos.y - heightTooltip) - height + screenMargin);
                }

                // Pulls the tooltip left so that its right edge sits a margin inside the bound;
                // with width 960 and tooltip width 400 the x becomes 540.
                if (anchorPos.x + widthTooltip > width)
                {
                    anchorPos = new Vector2(width - widthTooltip - screenMargin, anchorPos.y);
                }

                // Top clamp. It runs after the upward shift, so it can undo that shift when the
                // tooltip is taller than the space.
                if (anchorPos.y >= height)
                {
                    anchorPos = new Vector2(anchorPos.x, height - screenMargin);
                }

                GetComponent<RectTransform>().anchoredPosition = anchorPos;
                // Only placed items show the bonus panel, and the panel is given the positioning
                // method as a callback.
                inforBounsPanel.show(placedItem, SetPositionInforBounsPanel);
            }
            else if (item is UIShopCardItem)
            {
                UIShopCardItem itemCard = item as UIShopCardItem;
                var itemShop = itemCard.WorldCorners;
                var posOrigin = RectTransformUtility.WorldToScreenPoint(itemCard.GetComponentInParent<Canvas>().worldCamera, itemShop[2]);
                RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRT, posOrigin, itemCard.GetComponentInParent<Canvas>().worldCamera, out var localPosition);
                // Below the centre line, a tooltip whose bottom would pass the lower bound is
                // raised by half its height. A fixed 20-unit offset to the right follows.
                if (localPosition.y < 0 && Mathf.Abs(localPosition.y) + heightTooltip > height)
                {
                    localPosition = new Vector2(localPosition.x, localPosition.y + heightTooltip / 2);
                }

                GetComponent<RectTransform>().anchoredPosition = localPosition + new Vector2(20, 0);
                contextMenu.Hide();
            }
            else if (item is UIInventoryTemporaryItem)
            {
                UIInventoryTemporaryItem itemTemp = item as UIInventoryTemporaryItem;
                // Temporary items have no placed grid, so they are positioned against the
                // character inventory grid.
                InventoryGrid grid = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>().CharacterInventoryGrid
                    .GetComponent<InventoryGrid>();
                int itemWidth = itemTemp.InstancedItem.ItemData.width;
                int itemHeight = itemTemp.InstancedItem.ItemData.height;
                // The column is shifted by half the larger item dimension. Mathf.RoundToInt rounds
                // halves to even, so a size of 1 shifts by 0, 3 shifts by 2 and 5 shifts by 2.
                var itemSize = itemHeight >= itemWidth ? itemHeight : itemWidth;
                var posShow = new Vector2Int(itemTemp.GridOrigin.x + Mathf.RoundToInt(itemSize / 2f),
                    itemTemp.GridOrigin.y);
                // If the grid component is missing, the raw cell coordinates are used as the
                // anchored position.
                var anchorPos = (Vector2)posShow;
                if (grid != null)
                {
                    anchorPos = GetAnchoredPosition3D(grid, posShow);
                    // Raised by the tooltip's own height so that it sits above the projected cell
                    // corner.
                    anchorPos.y += GetComponent<RectTransform>().rect.height;
                }

                GetComponent<RectTransform>().anchoredPosition = anchorPos;
            }
            else if (item is UIShopItem3D)
            {
                var itemOri = (item as UIShopItem3D).GetPositionShowToolTip();
                // Projects with Camera.main and converts with the canvas camera, then applies the
                // same three clamps as for placed items.
                var pos = RectTransformUtility.WorldToScreenPoint(Camera.main, itemOri);
                RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRT, pos, GetComponentInParent<Canvas>().worldCamera, out var localPosition);
                if (Mathf.Abs(localPosition.y - heightTooltip) > height)
                {
                    localPosition = new Vector2(localPosition.x, 
                        localPosition.y + Mathf.Abs(localPosition.y - heightTooltip) - height + screenMargin);
                }

                if (localPosition.x + widthTooltip > width)
                {
                    localPosition = new Vector2(width - widthTooltip - screenMargin, localPosition.y);
                }

                if(localPosition.y >= height)
                {
                    localPosition = new Vector2(localPosition.x, height - screenMargin);
                }
                
                GetComponent<RectTransform>().anchoredPosition = localPosition;
                contextMenu.Hide();
            }

            // Runs for every item kind after the tooltip has moved, because the panel's placement
            // depends on the tooltip's final position.
            SetPositionInforBounsPanel();
            // Widens the content to fit the scaling description plus horizontal padding, and never
            // shrinks it here; a 500-wide description with 20 padding on each side turns a
            // 480-wide content into 540. Without a description the width resets to the
            // LayoutElement's minWidth.
            if (_scalingDescription)
            {
                float scalingDescriptionWitdh =
                    _scalingDescription.GetComponent<RectTransform>().sizeDelta.x +
                    _verticalLayoutContentTransform.padding.left +
                    _verticalLayoutContentTransform.padding.right;
                if (scalingDescriptionWitdh > _rectContentTransform.sizeDelta.x)
                {
                    _rectContentTransform.sizeDelta = new Vector2(scalingDescriptionWitdh,
                        _rectContentTransform.sizeDelta.y);
                }
            }
            else
            {
                float width2 = contentTransform.GetComponent<LayoutElement>().minWidth;
                _rectContentTransform.sizeDelta =
                    new Vector2(width2, _rectContentTransform.sizeDelta.y);
            }
        }

        /// <summary>
        /// Resizes the shape grid for the item, anchors it by its preferred size minus the offsets,
        /// and sizes the image panel to the wider of the tier text and the grid. With a 2x1 item,
        /// 108 cells and tier text 150 wide, the width is 216.
        /// </summary>
        protected void BuildItemShapeGrid(InventoryItemData itemData)
        {
            var widthMaxItemShape = Mathf.Abs(contentTransform.GetComponent<RectTransform>().offsetMax.x);
            var gridRectTransform = itemShapeGridTransform.parent.GetComponent<RectTransform>();
            itemShapeGrid.UpdateItem(itemData);
            var prefSize = itemShapeGrid.GetPrefSize();
            itemShapeGridTransform.anchoredPosition = new Vector2(-prefSize.x - offsetItemShapeGridHorizontal,
                -prefSize.y - offsetItemShapeGridVertical);
            var imageItemTransform = verticalLayoutImageItem.GetComponent<RectTransform>();
            var itemTierTransform = txtItemTier.GetComponent<RectTransform>();
            var width = txtItemTier.preferredWidth > prefSize.x
                ? txtItemTier.preferredWidth
                : prefSize.x;
            imageItemTransform.sizeDelta = new Vector2(
                width +
                verticalLayoutImageItem.padding.right +
                verticalLayoutImageItem.spacing,
                verticalLayoutImageItem.padding.top +
                verticalLayoutImageItem.spacing +
                itemTierTransform.sizeDelta.y +
                prefSize.y);
            // Matches the tier label's width to the grid transform, whose size UpdateItem has just
            // set.
            itemTierTransform.sizeDelta = new Vector2(itemShapeGridTransform.sizeDelta.x, itemTierTransform.sizeDelta.y);
        }

        /// <summary>
        /// Creates an empty line whose height comes only from LayoutElement.minHeight. It is copied
        /// onto this object's layer, and because ignoreLayout stays false, CleanUp removes it on
        /// the next rebuild.
        /// </summary>
        protected GameObject CreateSpacerObject(float height)
        {
            GameObject gO = new GameObject("Spacer", typeof(RectTransform), typeof(CanvasRenderer))
            {
                layer = gameObject.layer
            };
            gO.transform.SetParent(contentTransform);
            gO.transform.localScale = new Vector3(1, 1, 1);
            gO.transform.localPosition = Vector3.zero;
            LayoutElement le = gO.AddComponent<LayoutElement>();
            le.minHeight = height;
            (gO.transform as RectTransform).pivot = new Vector2(0, 1);
            return gO;
        }

        protected virtual void BuildContents(TooltipBuilder builder)
        {
            // Clearing comes first so that the lines built below are the only generated children.
            CleanUp();
            BuildItemShapeGrid(builder.ItemData);
            // Unique items show a unique label instead of their rarity tier.
            txtItemTier.text = builder.InstancedItem.ItemData.isUnique
                ? TranslationUtil.GetTermTranslationSafe("Item_String_Unique")
                : TranslationUtil.GetTierText(builder.InstancedItem.Rarity);
            // If no colour entry matches the rarity, the label keeps whatever colour it already
            // has.
            var tierColor = colorScheme.textSchemes.colors.Find(x => x.tier == builder.InstancedItem.Rarity);
            if (tierColor != null)
                txtItemTier.color = tierColor.colorPrimary;
            
            // The line style picks both the prefab and the container: spacers, Custom, Description
            // and scaling lines each have their own target, and every other style goes into the
            // main content.
            foreach (var tooltipLine in builder.Lines)
            {
                if (tooltipLine.lineStyle == UILineStyle.Spacer)
                    CreateSpacerObject(tooltipLine.padding.top);
                else if (tooltipLine.lineStyle == UILineStyle.Custom)
                    SetText(tooltipLine, customTooltip);
                else if (tooltipLine.lineStyle == UILineStyle.Description)
                    SetText(tooltipLine, descriptionItem);
                else if (tooltipLine.lineStyle is UILineStyle.ScalingDescription or UILineStyle.ScalingDescriptionBlock)
                    SetScalingDescriptionText(tooltipLine, contentTransform, tooltipLine.lineStyle == UILineStyle.ScalingDescriptionBlock);
                else
                    SetText(tooltipLine, contentTransform);
            }
            div.SetActive(builder.ItemData.hasDescription);
            // Rebuilds the context menu with the builder's buttons and the item's sell price, then
            // shows it.
            contextMenu.BuildContents(builder.ListButtons, InventoryManager.GetSellPrice(builder.InstancedItem));
            contextMenu.ShowContextMenu();
        }

        #region Show - Hide

        /// <summary>
        /// Does nothing unless the tooltip is currently interactable or disable forces it.
        /// Returning the position to zero and clearing interactable lets the next Show pass its
        /// guard.
        /// </summary>
        public virtual void Hide(bool disable = false)
        {
            if (canvasGroup.interactable || disable)
            {
                InventoryTooltipManager.IsShowingTooltip = false;
                GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                contextMenu.Hide();
                inforBounsPanel.hide();
                canvasGroup.alpha = 0;
                canvasGroup.interactable = false;
            }
        }
        
        /// <summary>
        /// Content is built at once, while positioning waits in a coroutine until the end of the
        /// frame so that the layout sizes used by SetupPosition reflect the new lines.
        /// </summary>
        public virtual void ShowTooltip<T>(Action<TooltipBuilder> configureFunc, T item)
        {
            var manager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            Setup(configureFunc);
            StartCoroutine(Show(item));
        }
        
        protected virtual IEnumerator Show<T>(T item)
        {
            yield return new WaitForEndOfFrame();
            // If the tooltip is already shown, the content is rebuilt but the position stays where
            // it was.
            if (!canvasGroup.interactable)
            {
                InventoryTooltipManager.IsShowingTooltip = true;
                SetupPosition(item);
                canvasGroup.interactable = true;
                canvasGroup.alpha = 1;
            }
        }

        /// <summary>
        /// Does nothing while the tooltip is locked. Otherwise it selects the last button in the
        /// menu and makes the buttons interactable.
        /// </summary>
        public void EnabledContextMenu()
        {
            if (InventoryTooltipManager.IsLockTooltip)
                return;
            InventoryTooltipManager.IsShowingContextMenu = true;
            contextMenu.SetButtonSelected(contextMenu.ListBtn[contextMenu.ListBtn.Count - 1]);
            contextMenu.UpdateInteractableListButtons(true);
            OnContextMenuEnabled?.Invoke();
        }

        /// <summary>
        /// Clears the manager flag, locks the buttons and raises the event that Start wired to the
        /// highlighter.
        /// </summary>
        public void DisableContextMenu()
        {
            InventoryTooltipManager.IsShowingContextMenu = false;
            contextMenu.UpdateInteractableListButtons(false);
            OnContextMenuDisable?.Invoke();
        }

        /// <summary>
        /// Tries the sides in a fixed order: right, above, below, and left as the fallback. With
        /// half-width 960, tooltip x 300, tooltip width 400 and panel width 250, 950 &lt; 960, so
        /// the panel goes right at x = 415.
        /// </summary>
        private void SetPositionInforBounsPanel()
        {
            var width = transform.parent.GetComponent<RectTransform>().rect.width / 2;
            var height = transform.parent.GetComponent<RectTransform>().rect.height / 2;
            var rt = GetComponent<RectTransform>();

            if (rt.anchoredPosition.x + rt.sizeDelta.x + rectInforBonusPanel.sizeDelta.x < width)
            {
                rectInforBonusPanel.anchoredPosition =
                    new Vector2(rt.sizeDelta.x + offsetInforBonusPanel, -rectInforBonusPanel.sizeDelta.y);
                return;
            }

            if (rt.anchoredPosition.y + rectInforBonusPanel.sizeDelta.y < height)
            {
                rectInforBonusPanel.anchoredPosition = new Vector2(0, offsetInforBonusPanel);
                return;
            }

            if (rt.anchoredPosition.y - rt.sizeDelta.y - rectInforBonusPanel.sizeDelta.y > -height)
            {
                rectInforBonusPanel.anchoredPosition = new Vector2(0,
                    -rt.sizeDelta.y - rectInforBonusPanel.sizeDelta.y - offsetInforBonusPanel);
                return;
            }

            rectInforBonusPanel.anchoredPosition =
                new Vector2(-rectInforBonusPanel.sizeDelta.x - offsetInforBonusPanel, -rectInforBonusPanel.sizeDelta.y);
        }

        #endregion

        #region Set Text

        /// <summary>
        /// The manifest must contain an entry for the line's style; otherwise Find yields null and
        /// reading linePrefab throws. The text is written only when the prefab has a
        /// TextMeshProUGUI.
        /// </summary>
        protected void SetText(UILine line, Transform parent)
        {
            GameObject lineGameObject = Instantiate(TooltipStyleManifest.styleInfos.Find(x => x.lineStyle == line.lineStyle).linePrefab, parent);
            TextMeshProUGUI text = lineGameObject.GetComponentInChildren<TextMeshProUGUI>();
            var localize = lineGameObject.GetComponentInChildren<Localize>();
            localize.SetTerm("Item_Description_Glove_1");
            if (text)
            {
                text.text = line.left;
            }
        }

        /// <summary>
        /// Both scaling styles use the ScalingDescription prefab. line.right holds JSON that is
        /// parsed as TieredBlockValue for the block style and as TieredDamage for the other.
        /// </summary>
        protected void SetScalingDescriptionText(UILine line, Transform parentTransform, bool isBlockScaling)
        {
            UIScalingDescription scalingDescriptionBlock =
                Instantiate(
                        TooltipStyleManifest.styleInfos
                            .Find(x => x.lineStyle == UILineStyle.ScalingDescription).linePrefab,
                        parentTransform)
                    .GetComponent<UIScalingDescription>();
            if (scalingDescriptionBlock)
            {
                _scalingDescription = scalingDescriptionBlock;
                scalingDescriptionBlock.SetText(line.left);
                if (line.right != null)
                {
                    if (isBlockScaling)
                    {
                        TieredBlockValue blockValue = JsonUtility.FromJson<TieredBlockValue>(line.right);
                        scalingDescriptionBlock.SetScalingInfo(blockValue);
                    }
                    else
                    {
                        TieredDamage blockValue = JsonUtility.FromJson<TieredDamage>(line.right);
                        scalingDescriptionBlock.SetScalingInfo(blockValue);
                    }

                }
            }
            else
            {
                // A prefab without the component clears the field, so SetupPosition falls back to
                // the minimum content width.
                _scalingDescription = null;
            }
        }

        #endregion

        /// <summary>
        /// Reports hidden when either flag says so, which covers a tooltip that is visible but not
        /// yet interactable, or the reverse.
        /// </summary>
        public bool CheckTooltipHide()
        {
            return canvasGroup.alpha == 0 || !canvasGroup.interactable;
        }
    }
}
