// Stand-in for UnityEngine.UI.ScrollRect: a scroll view; its content follows the vertical scrollbar's value.
namespace UnityEngine.UI
{
    /// <summary>
    /// Only the vertical scrollbar drives the content, and only one way: dragging or scrolling the
    /// content never updates the bar, and there is no horizontal scrolling, elasticity or inertia,
    /// unlike Unity's ScrollRect.
    /// </summary>
    public class ScrollRect : UnityEngine.EventSystems.UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private Scrollbar m_VerticalScrollbar;

        public RectTransform content
        {
            get => m_Content;
            set => m_Content = value;
        }

        public bool vertical
        {
            get => m_Vertical;
            set => m_Vertical = value;
        }

        public Scrollbar verticalScrollbar => m_VerticalScrollbar;

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_VerticalScrollbar != null)
            {
                m_VerticalScrollbar.ValueChanged += SetVerticalNormalizedPosition;
            }
        }

        protected override void OnDisable()
        {
            if (m_VerticalScrollbar != null)
            {
                m_VerticalScrollbar.ValueChanged -= SetVerticalNormalizedPosition;
            }
            base.OnDisable();
        }

        /// <summary>Moves the content so that 1 shows its top in the view and 0 its bottom.</summary>
        private void SetVerticalNormalizedPosition(float value)
        {
            var view = m_Viewport != null ? m_Viewport : transform as RectTransform;
            if (m_Content == null || view == null)
            {
                return;
            }
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            float contentMin = float.PositiveInfinity, contentMax = float.NegativeInfinity;
            foreach (var corner in corners)
            {
                float y = view.InverseTransformPoint(corner).y;
                contentMin = Mathf.Min(contentMin, y);
                contentMax = Mathf.Max(contentMax, y);
            }
            var viewRect = view.rect;
            float hiddenLength = (contentMax - contentMin) - viewRect.height;
            float offset = viewRect.y - value * hiddenLength - contentMin;
            if (Mathf.Abs(offset) > 0.01f)
            {
                var position = m_Content.anchoredPosition;
                m_Content.anchoredPosition = new Vector2(position.x, position.y + offset);
            }
        }
    }
}
