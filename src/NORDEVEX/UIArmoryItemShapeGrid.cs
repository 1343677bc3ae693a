/*
 * Draws an item's shape as a grid of coloured cells inside a UI graphic. UpdateItem copies the
 * width, height, optional mask and sprite from the item data, then calls UpdateSize. UpdateSize
 * sizes the RectTransform to cellSize per cell and marks the graphic dirty, so Unity calls
 * OnPopulateMesh again. OnPopulateMesh rebuilds the mesh as one quad per cell, centred on the
 * rect's pivot, and draws cells outside the mask fully transparent. The Rotate flag is only read
 * during that rebuild.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX
{
    public class UIArmoryItemShapeGrid : global::NORDEVEX.UI.UIItemShapeGrid
    {
        private bool _rotate;
        /// <summary>
        /// Write-only. Setting it does not dirty the graphic, so the rotation shows up only on the
        /// next mesh rebuild.
        /// </summary>
        public bool Rotate
        {
            set => _rotate = value;
        }

        public override void UpdateItem(InventoryItemData itemData)
        {
            this.gridWidth = itemData.width;
            this.gridHeight = itemData.height;
            // A null mask tells OnPopulateMesh to draw every cell in the full colour.
            this.gridMask = itemData.hasMask ? itemData.mask : null;
            this.imgItemIcon.sprite = itemData.sprite;
            this.UpdateSize();
        }

        protected override void UpdateSize()
        {
            // For example, cellSize 32 and a 3x2 item give a 96x64 rect.
            float x = this.cellSize * this.gridWidth;
            float y = this.cellSize * this.gridHeight;
            this.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, x);
            this.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, y);
            this.SetAllDirty();
        }
        
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            base.OnPopulateMesh(vh);
            // The base mesh is discarded, so only the per-cell quads built below are drawn.
            vh.Clear();
            int gh = this.gridHeight;
            int gw = this.gridWidth;
            Rect r = this.rectTransform.rect;
            // When the rect was sized by UpdateSize, each of these equals cellSize.
            float cellWidth = r.width / (float)gw;
            float cellHeight = r.height / (float)gh;
            UIVertex vert = UIVertex.simpleVert;
            vert.color = this.color;
            Color32 blankColor = new Color32(0, 0, 0, 0);
            Vector2 cornerBL = new Vector2(0.0f, 0.0f);
            Vector2 cornerBR = new Vector2(cellWidth, 0.0f);
            Vector2 cornerTR = new Vector2(cellWidth, cellHeight);
            Vector2 cornerTL = new Vector2(0.0f, cellHeight);
            int i = 0;
            for (int x = 0; x < gw; ++x)
            {
                for (int y = 0; y < gh; ++y)
                {
                    // Color
                    vert.color = this.color;
                    if (this.gridMask != null)
                    {
                        vert.color = this.gridMask.ContainsCell(x, y) ? this.color : blankColor;
                    }

                    // Local position
                    Vector2 grid_world_shift = new Vector2(cellWidth * gw / 2f, cellHeight * gh / 2f);
                    // Subtracting half the grid size centres the cells on the pivot. With 3x2
                    // cells of 32, cell (0,0) starts at (-48,-32) and cell (2,1) starts at (16,0).
                    Vector2 pos = new Vector2(cellWidth * x, cellHeight * y) - grid_world_shift;

                    // Draw quad
                    vert.position = cornerBL + pos;
                    vert.uv0 = new Vector2(0, 0);
                    vh.AddVert(vert);

                    vert.position = cornerBR + pos;
                    vert.uv0 = new Vector2(1, 0);
                    vh.AddVert(vert);

                    vert.position = cornerTR + pos;
                    vert.uv0 = new Vector2(1, 1);
                    vh.AddVert(vert);

                    vert.position = cornerTL + pos;
                    vert.uv0 = new Vector2(0, 1);
                    vh.AddVert(vert);

                    // Vertices go BL, BR, TR, TL. The two triangles share the 0-2 diagonal, and i
                    // advances by 4 because each cell adds four vertices.
                    vh.AddTriangle(i + 0, i + 2, i + 3);
                    vh.AddTriangle(i + 0, i + 1, i + 2);
                    i += 4;
                }
            }

            // The rotation is only ever set to 90 degrees here. Clearing the flag later does not
            // undo a rotation already applied.
            if (_rotate)
            {
                rectTransform.localRotation = Quaternion.Euler(0, 0, 90);
            }
        }
    }
}
