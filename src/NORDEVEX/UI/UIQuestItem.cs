/*
 * Shows one cell of the quest grid. SetData binds a ConditionData, or null for an empty padding
 * cell, along with the controller. UpdateIconQuest turns the collector's prerequisite and
 * acquisition checks into the lock, icon, grayscale and glow state. Pointer enter, move and exit
 * reach the controller only while the cursor manager reports no gamepad or keyboard control, so
 * pointer and stick selection never both act.
 */
using NORDEVEX.Collector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIQuestItem : MonoBehaviour, IPointerEnterHandler, IPointerMoveHandler, IPointerExitHandler
    {
        #region Variables

        [SerializeField] private Image iconQuest;

        [SerializeField] private Image iconLock;

        [SerializeField] private Image hover;

        [SerializeField] private Image glow;
        
        [Header("Material Gray Scale")]
        [SerializeField] private Material grayScale;
        
        [Header("Color Glow")]
        [SerializeField] private Color normalColor;
        [SerializeField] private Color completedColor;

        private ConditionData data;

        private UIQuestController _controller;

        private UIQuest _quest;

        private bool isLock;

        private ICursorManager _cursorManager;

        /// <summary>
        /// Position in UIQuest.Items, assigned by each filter pass and used as the controller's
        /// CurrentID.
        /// </summary>
        private int _id;

        #endregion

        #region Properties

        public ConditionData Data => data;

        public bool IsLock => isLock;

        public int Id { get => _id; set => _id = value; }

        #endregion


        #region Unity Method

        private void Awake()
        {
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<CursorManager>();
        }

        #endregion

        #region Method

        public void SetData(ConditionData _data, UIQuestController controller)
        {
            data = _data;
            _controller = controller;

            UpdateIconQuest();
        }

        /// <summary>
        /// Null data hides every image, leaving an empty cell. Otherwise the cell is locked while
        /// its prerequisites are not met, and a locked cell shows only the lock icon. An acquired
        /// condition gets the grayscale material and the completed glow color.
        /// </summary>
        public void UpdateIconQuest()
        {
            if (data == null)
            {
                iconQuest.gameObject.SetActive(false);
                iconLock.gameObject.SetActive(false);
                glow.gameObject.SetActive(false);
                return;
            }

            iconQuest.sprite = data.condition.image;

            if (CollectorManager.Instance.CheckPrerequisiteUnlockCondition(data))
            {
                isLock = false;
            }
            else
            {
                isLock = true;
            }

            var isUnlocked = CollectorManager.Instance.IsConditionAcquired(data.condition);

            // Resets to the normal look first, so nothing from a previous call carries over when
            // the condition is not acquired.
            glow.color = normalColor;
            iconQuest.material = null;

            if (isUnlocked)
            {
                iconQuest.material = grayScale;
                iconQuest.color = Color.white;
                glow.color = completedColor;
            }

            iconLock.gameObject.SetActive(isLock);
            iconQuest.gameObject.SetActive(!isLock);
            glow.gameObject.SetActive(!isLock);
        }

        public void EmitShowHover()
        {
            hover.gameObject.SetActive(true);
            
        }

        public void EmitHideHover()
        {
            hover.gameObject.SetActive(false);
        }

        #endregion

        #region Event

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_cursorManager.GameControlState != ControlState.NotControl) return;
            _controller.CurrentID = _id;
            _controller.UpdateHoverQuestItem(this);
        }

        /// <summary>
        /// Reapplies the selection on every pointer move, so the cell under the pointer becomes
        /// selected again after something else clears or changes the selection.
        /// </summary>
        public void OnPointerMove(PointerEventData eventData)
        {
            if (_cursorManager.GameControlState != ControlState.NotControl) return;

            _controller.CurrentID = _id;
            _controller.UpdateHoverQuestItem(this);
        }

        /// <summary>
        /// Clears only if this cell is still selected, so leaving a cell after another has taken
        /// the selection leaves that selection alone.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (_cursorManager.GameControlState != ControlState.NotControl) return;

            if (_controller.CurrentID == _id)
            {
                _controller.CurrentID = 0;
                _controller.UpdateHoverQuestItem(null);
            }
        }

        #endregion
    }
}
