/*
 * Draws an item's footprint as one quad per cell and makes the cells outside the item's mask
 * transparent. UpdateItem copies the size, mask and sprite from the item data and resizes the
 * rect, and GetPrefSize returns that same size so that callers can lay out around it.
 * ExecuteInEditMode makes it run in the editor as well.
 */
using NORDEVEX;
using NORDEVEX.UI;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    [ExecuteInEditMode]
    public class UIItemShapeGrid : Image
    {
        [Header("Grid"), SerializeField]
        protected int gridWidth;
        [SerializeField]
        protected int gridHeight;
        [SerializeField]
        protected ScriptableMask gridMask;

        [Header("Element"), SerializeField] protected float cellSize = 108f;

        [SerializeField] protected Image imgItemIcon;
        
        /// <summary>
        /// Each cell is cellSize square, so a 2x3 item gives a rect of 216x324. SetAllDirty queues
        /// the mesh to be rebuilt.
        /// </summary>
        protected virtual void UpdateSize()
        {
            var x = cellSize * gridWidth;
            var y = cellSize * gridHeight;
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, x);
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, y);
            SetAllDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            base.OnPopulateMesh(vh);
            vh.Clear();

            // The outer loop walks the gridWidth columns and the inner loop walks the gridHeight
            // rows, so the mask is queried as (column, row).
            int xc = gridHeight;
            int yc = gridWidth;

            Rect r = rectTransform.rect;
            float tw = r.width / yc;
            float th = r.height / xc;
            UIVertex vert = UIVertex.simpleVert;
            vert.color = color;
            Color32 invisibleColor = new Color32(0,0,0,0);
            Vector2 bl = new Vector2(0, 0);
            Vector2 br = new Vector2(tw, 0);
            Vector2 tr = new Vector2(tw, th);
            Vector2 tl = new Vector2(0, th);
            for (int y = 0, i = 0; y < yc; ++y)
            {
                for (int x = 0; x < xc; ++x)
                {
                    vert.color = color;
                    if(gridMask != null)
                    {
                        vert.color = gridMask.ContainsCell(y, x) ? color : invisibleColor;
                    }
                    // A 2x3 grid emits 6 quads, which makes 24 vertices and 12 triangles; i
                    // advances by 4 so that each quad indexes its own vertices.
                    var offset = new Vector2(tw * y, th * x);
                    vert.position = bl + offset;
                    vert.uv0 = new Vector2(0, 0);
                    vh.AddVert(vert);

                    vert.position = br + offset;
                    vert.uv0 = new Vector2(1, 0);
                    vh.AddVert(vert);

                    vert.position = tr + offset;
                    vert.uv0 = new Vector2(1, 1);
                    vh.AddVert(vert);

                    vert.position = tl + offset;
                    vert.uv0 = new Vector2(0, 1);
                    vh.AddVert(vert);

                    vh.AddTriangle(i + 0, i + 2, i + 3);
                    vh.AddTriangle(i + 0, i + 1, i + 2);

                    i += 4;
                }
            }
        }

        public virtual void UpdateItem(InventoryItemData itemData)
        {
            this.gridWidth = itemData.width;
            this.gridHeight = itemData.height;
            this.gridMask = itemData.hasMask ? itemData.mask : null;
            imgItemIcon.sprite = itemData.sprite;
            UpdateSize();
        }

        public Vector2 GetPrefSize()
        {
            return new Vector2(cellSize * gridWidth, cellSize * gridHeight);
        }
    }
}
