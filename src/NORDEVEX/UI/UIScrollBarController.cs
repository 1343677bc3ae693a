/*
 * Tracks a window of visible rows and moves the grid content in whole-row steps when the selected
 * row leaves that window. UIQuest configures it through SetupScrollBar and ResetValue, and the
 * controller calls AutoScroll with the selected row. Every method except SetupScrollBar does
 * nothing until setup.
 */
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIScrollBarController : MonoBehaviour
    {
        #region Variables

        private int _startRow;

        private int _endRow;

        private int _maxRow;

        private int _visibleRow;

        private float _heightItem;

        private RectTransform scrollBarTf;

        private bool isSetup;

        private ICursorManager _cursorManager;

        #endregion

        #region Properties

        public bool IsSetup { get => isSetup; set => isSetup = value; }

        #endregion

        private void Awake()
        {
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
        }

        #region Methods

        public void SetupScrollBar(int startRow, int endRow, int maxRow, int visibleRow, RectTransform rect, float heightItem)
        {
            _startRow = startRow;
            _endRow = endRow;
            _maxRow = maxRow;
            _visibleRow = visibleRow;
            _heightItem = heightItem;

            scrollBarTf = rect;
            isSetup = true;
        }

        /// <summary>
        /// Puts the window back on the first visible rows and scrolls the content to the top.
        /// </summary>
        public void ResetValue()
        {
            if (!isSetup) return;
            _startRow = 0;
            _endRow = _startRow + _visibleRow - 1;
            scrollBarTf.anchoredPosition = new Vector2(scrollBarTf.anchoredPosition.x, 0);
        }

        /// <summary>
        /// A row at or above the window's top scrolls so that row is at the top, and a row at or
        /// below the bottom scrolls so it is at the bottom. With 3 visible rows at 0..2, row 4
        /// moves the content down by 2 row heights and shifts the window to 2..4.
        /// </summary>
        public void AutoScroll(int nextRow)
        {
            if (!isSetup) return;
            if (nextRow < 0) return;

            if (nextRow <= _startRow)
            {
                UpdateScrollBar(nextRow);
                _startRow = nextRow;
                _endRow = _startRow + _visibleRow - 1;
            } else if (nextRow >= _endRow)
            {
                var realY = nextRow - _visibleRow + 1;
                UpdateScrollBar(realY);
                _endRow = nextRow;
                // Clamped so the window never starts above row 0.
                _startRow = _endRow - _visibleRow + 1 < 0 ? 0 : _endRow - _visibleRow + 1;
            }
        }

        /// <summary>
        /// Under pointer control the content stays put, although AutoScroll still moves the window
        /// bounds.
        /// </summary>
        public void UpdateScrollBar(int nextRow)
        {
            if (_cursorManager.GameControlState == ControlState.NotControl) return;
            scrollBarTf.anchoredPosition = new Vector2(scrollBarTf.anchoredPosition.x, nextRow * _heightItem);
        }

        private void OnDestroy()
        {
            isSetup = false;
        }

        #endregion
    }
}
