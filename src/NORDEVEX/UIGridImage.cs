/*
 * Replaces an Image's mesh with a 2 by 2 grid of quads filling the rect. Each quad gets the full
 * 0–1 UV range, so the sprite is drawn once per cell instead of stretched over the whole rect.
 * Every vertex takes the Image color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX {
    public class UIGridImage : Image
    {
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            base.OnPopulateMesh(vh);
            // The geometry from the base Image is discarded, so only the grid built below is
            // drawn.
            vh.Clear();
            
            // gridPositionY sets the column count and gridPositionX sets the row count. Both are
            // 2, so the swap has no effect.
            int gridPositionX = 2;
            int gridPositionY = 2;

            // A 200 × 100 rect gives 100 × 50 cells.
            float gridSizeX = rectTransform.rect.width / gridPositionY;
            float gridSizeY = rectTransform.rect.height / gridPositionX;

            UIVertex uiVertex = UIVertex.simpleVert;
            uiVertex.color = color;
            
            // The corners run from the bottom-left, counter-clockwise, relative to each cell's
            // bottom-left corner.
            Vector2 angle360 = new Vector2( 0, 0 );
            Vector2 angle90 = new Vector2( gridSizeX, 0 );
            Vector2 angle180 = new Vector2( gridSizeX, gridSizeY );
            Vector2 angle270 = new Vector2( 0, gridSizeY );
            
            // Set indices start.
            int indices = 0;
            for ( int x = 0; x < gridPositionY; x++ ) {
                for ( int y = 0; y < gridPositionX; y++ ) {

                    // Offset the position.
                    Vector2 offset = rectTransform.rect.min + new Vector2( gridSizeX * x, gridSizeY * y );
                    
                    
                    uiVertex.position = angle360 + offset;
                    uiVertex.uv0 = new Vector2(0, 0);
                    vh.AddVert(uiVertex);
                    
                    uiVertex.position = angle90 + offset;
                    uiVertex.uv0 = new Vector2(1, 0);
                    vh.AddVert(uiVertex);
                    
                    uiVertex.position = angle180 + offset;
                    uiVertex.uv0 = new Vector2(1, 1);
                    vh.AddVert(uiVertex);
                    
                    uiVertex.position = angle270 + offset;
                    uiVertex.uv0 = new Vector2(0, 1);
                    vh.AddVert(uiVertex);
                    
                    // Two triangles split each quad along its diagonal from corner 0 to 2. The
                    // next quad's vertices start 4 indices later.
                    vh.AddTriangle(indices, indices + 2, indices + 3);
                    vh.AddTriangle(indices, indices + 1, indices + 2);
                    
                    indices += 4;
                    
                }
            }
        }
    }
}
