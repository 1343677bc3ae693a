/*
 * Moves a cursor image over the canvas to follow a given screen position, and switches between
 * this cursor and the system mouse pointer.
 */
using UnityEngine;

namespace NORDEVEX.UI
{
    public class UICursor : MonoBehaviour
    {
        private void Start() {}
        
        /**
         * 更新手柄的屏幕坐标，将屏幕坐标转换为UI渲染坐标
         * @param screenPosition 屏幕坐标对象
         */
        public void OnScreenPositionChanged(Vector2 screenPosition)
        {
            // A position update reactivates the cursor but, unlike ShowCursor, leaves the system
            // pointer's visibility unchanged.
            if (!gameObject.activeSelf) 
                SetActiveCursor(true);
            //获取canvas
            RectTransform canvasRect = transform.root.GetComponentInChildren<Canvas>().GetComponent<RectTransform>(); //父容器变换坐标
            Rect canvasSize = canvasRect.rect; // 画布的宽高
            //屏幕坐标通过摄像机转换为ViewPort视口坐标，视口坐标尺寸范围为0-1，将其转换为画布的坐标予以渲染
            Vector2 uiScreenPosition = Camera.main.ScreenToViewportPoint(screenPosition); //可能为小数
            // Maps the 0–1 viewport value to canvas units measured from the canvas pivot. With a
            // 1920-wide canvas and pivot 0.5, viewport x 0.75 gives 1440 − 960 = 480.
            uiScreenPosition.x = uiScreenPosition.x * canvasSize.width - canvasRect.pivot.x * canvasSize.width;
            uiScreenPosition.y = uiScreenPosition.y * canvasSize.height - canvasRect.pivot.y * canvasSize.height;
            (transform as RectTransform).anchoredPosition = uiScreenPosition; 
        }

        public void SetActiveCursor(bool isActive)
        {
            gameObject.SetActive(isActive);
        }
        
        public void ShowCursor()
        {
            if (gameObject.activeSelf) return;
            gameObject.SetActive(true);
            //手柄作为一个独立的canvas，要隐藏鼠标指针
            Cursor.visible = false;
        }

        /**
         * @param isShowCursorUnity 如果游戏不使用如下系统，则需在逻辑中隐藏unity游戏窗口内的鼠标指针
         */
        public void HideCursor(bool isShowCursorUnity)
        {
            if (gameObject.activeSelf) gameObject.SetActive(false);
            // The argument decides whether the system pointer is shown again once this cursor
            // hides.
            Cursor.visible = isShowCursorUnity;
        }
    }
}
