/*
 * Renders inventory item prefabs to PNG icon files, one item at a time. Each capture instantiates
 * the item's grid prefab under this object and aims camOrigin at the center of its footprint. The
 * angle comes from a fixed value, a per-height table or the item's render profile. It then renders
 * cam into a RenderTexture of width × height cells, reads the pixels back and writes a PNG into
 * folderPath. The entry points clear cam.targetTexture afterwards so the camera draws to the
 * screen again.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    public class RenderGridItems: MonoBehaviour
    {
        [SerializeField] private Camera cam;
        [SerializeField] private Transform camOrigin;
        [SerializeField] private bool useFixedCameraAngle;
        [SerializeField] private float fixedCameraAngle = 85;
        [SerializeField] private float[] camAngles;

        [SerializeField] private int cellSize = 100;
        [SerializeField] private Vector3 defaultCameraPosition = new Vector3(0, 0, -5);
        
        [SerializeField] private InventoryItemManifest inventoryItemsManifest;
        
        [SerializeField] private string folderPath;
        [SerializeField] private bool keepItemAfterRendering;

        private void RenderItem(InventoryItemData itemData)
        {
            if(itemData == null) return;
            TakeScreenShot(itemData, keepItemAfterRendering);
            cam.targetTexture = null;
        }
        
        private void RenderItem(int id)
        {
            // Indices outside the manifest's item list are ignored.
            if(id < 0 || id >= inventoryItemsManifest.items.Count) 
                return;

            var itemData = inventoryItemsManifest.items[id];
            TakeScreenShot(itemData, keepItemAfterRendering);
            
            cam.targetTexture = null;
        }

        private void RenderAllItems()
        {
            var count = inventoryItemsManifest.items.Count;
                
            for(int i = 0; i < count; i++)
            {
                var itemData = inventoryItemsManifest.items[i];
                // Batch rendering destroys every instance after capture regardless of
                // keepItemAfterRendering, so only one item is in front of the camera at a time.
                TakeScreenShot(itemData, false);
            }
            cam.targetTexture = null;
        }

        private void TakeScreenShot(InventoryItemData itemData, bool keep)
        {
            var prefab = Instantiate(itemData.gridPrefab, transform);
            var gridItem = prefab.GetComponent<GridItemController>();
            // Only prefabs carrying a GridItemController get the BeforeRender call before capture.
            if (gridItem)
            {
                gridItem.BeforeRender();
            }
            
            // Center of the footprint in the XZ plane: a 2x3 item is centered at (1, 0, 1.5).
            var center = new Vector3(itemData.width/2f, 0f, itemData.height/2f);
            // Without the fixed angle, camAngles is indexed by item height, so it needs at least
            // height + 1 entries.
            var angle = useFixedCameraAngle ? fixedCameraAngle : camAngles[itemData.height];
            if (itemData.useRenderProfile)
            {
                if (itemData.RenderProfile.overrideCameraAngle)
                {
                    angle = itemData.RenderProfile.cameraAngle;
                }
            }
            camOrigin.position = center;
            camOrigin.rotation = Quaternion.Euler(angle, 0, 0);

            //회전
            {
                if (itemData.useRenderProfile)
                {
                    if (itemData.RenderProfile.enableRotation)
                    {
                        // With rotation enabled, the rotation goes to the prefab's first child
                        // when one is returned, leaving the root as spawned.
                        var childObject = prefab.transform.GetChild(0);
                        if (childObject != null)
                        {
                            childObject.rotation = Quaternion.Euler(itemData.RenderProfile.rotation);
                        }
                        else
                        {
                            prefab.transform.rotation = Quaternion.Euler(itemData.RenderProfile.rotation);
                        }
                    }
                }
            }

            //Camera Position 
            {
                if (itemData.useRenderProfile && itemData.RenderProfile.overrideCamLocalPosition)
                {
                    cam.transform.localPosition = itemData.RenderProfile.camLocalPosition;
                }
                else
                {
                    cam.transform.localPosition = defaultCameraPosition;
                }
            }

            // A 2x3 item with cellSize 100 gives a 200x300 texture.
            Vector2Int size = new Vector2Int(itemData.width*cellSize, itemData.height*cellSize);

            var renderTexture = new RenderTexture(size.x, size.y, 32);
            var texture2D = new Texture2D(size.x, size.y, TextureFormat.RGBA32, false);
            var rect = new Rect(0, 0, size.x, size.y);

            cam.targetTexture = renderTexture;
            // ReadPixels reads from RenderTexture.active, so the camera's target must be made
            // active before reading.
            RenderTexture.active = renderTexture;
            // Orthographic size is half the view height, so height 3 gives 1.5 and the view spans
            // the item's rows; the profile scale widens or narrows that.
            cam.orthographicSize = itemData.height / 2f;

            if (itemData.useRenderProfile)
            {
                if (itemData.RenderProfile.overrideCameraSize)
                {
                    cam.orthographicSize = itemData.height / 2.0f * itemData.RenderProfile.cameraSizeScale;
                }
            }
            
            cam.Render();

            texture2D.ReadPixels(rect, 0, 0, true);

            var bytes = texture2D.EncodeToPNG();
            var path = GetImagePath(itemData);

            try
            {
                System.IO.File.WriteAllBytes(path, bytes);
            }
            catch (Exception e)
            {
                // Write failures are logged and rethrown, which stops a batch at that item and
                // leaves its instance in the scene.
                Console.WriteLine("Can not write image! Error:" + e);
                throw;
            }

            if(!keep)
            {
                DestroyImmediate(prefab);
            }
            
        }

        private string GetImagePath(InventoryItemData itemData)
        {
            // Names files from the lower-cased ItemID and the footprint, as in item_<id>_2x3.png.
            return $"{folderPath}/item_{itemData.ItemID.ToString().ToLower()}_{itemData.width}x{itemData.height}.png";
        }
    }
}
