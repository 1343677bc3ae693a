// Stand-in for UnityEngine.RectTransform: a UI element's rectangle (size and pivot) placed at the centre of its parent's.
namespace UnityEngine
{
    /// <summary>
    /// The anchors sit at the centre of the parent's rectangle (src/ never moves them), so the rectangle's size is
    /// sizeDelta and anchoredPosition is the pivot's offset from the parent rectangle's centre.
    /// </summary>
    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set => m_SizeDelta = value;
        }

        public Vector2 pivot
        {
            get => m_Pivot;
            set => m_Pivot = value;
        }

        /// <summary>The rectangle in local space: its origin is the pivot.</summary>
        public Rect rect => new Rect(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y);

        public Vector2 anchoredPosition
        {
            get
            {
                var anchor = AnchorReference();
                return new Vector2(localPosition.x - anchor.x, localPosition.y - anchor.y);
            }
            set
            {
                var anchor = AnchorReference();
                localPosition = new Vector3(value.x + anchor.x, value.y + anchor.y, localPosition.z);
            }
        }

        /// <summary>The upper right corner relative to the upper right anchor.</summary>
        public Vector2 offsetMax => anchoredPosition + m_SizeDelta * (Vector2.one - m_Pivot);

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal)
            {
                m_SizeDelta.x = size;
            }
            else
            {
                m_SizeDelta.y = size;
            }
        }

        /// <summary>Bottom left, top left, top right and bottom right, in world space.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0f));
        }

        /// <summary>The centre of the parent's rectangle in the parent's space, where the anchors sit.</summary>
        private Vector2 AnchorReference()
        {
            if (!(parent is RectTransform p))
            {
                return Vector2.zero;
            }
            var r = p.rect;
            return new Vector2(r.x + r.width * 0.5f, r.y + r.height * 0.5f);
        }
    }
}
