// Stand-in for UnityEngine.UI.HorizontalOrVerticalLayoutGroup: lays its children out in a row or a column.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>
    /// Measures its children (a LayoutElement's preferred size, else what a text or image measures, else the child's
    /// size) and places them one after another with the spacing, aligned by childAlignment within the padding; along
    /// its own axis it sizes each child to what it measured.
    /// </summary>
    public class HorizontalOrVerticalLayoutGroup : LayoutGroup, ILayoutSize
    {
        [SerializeField] private float m_Spacing;
        private readonly float[] _preferred = new float[2];

        public float spacing
        {
            get => m_Spacing;
            set => m_Spacing = value;
        }

        /// <summary>The width measured by the last CalculateLayoutInputHorizontal.</summary>
        public float preferredWidth => _preferred[0];

        /// <summary>The height measured by the last CalculateLayoutInputVertical.</summary>
        public float preferredHeight => _preferred[1];

        public void CalculateLayoutInputHorizontal() => CalculateAlongAxis(0);

        public void CalculateLayoutInputVertical() => CalculateAlongAxis(1);

        public void SetLayoutHorizontal() => SetChildrenAlongAxis(0);

        public void SetLayoutVertical() => SetChildrenAlongAxis(1);

        float ILayoutSize.GetPreferredSize(int axis) => _preferred[axis];

        private int MainAxis => this is VerticalLayoutGroup ? 1 : 0;

        private List<RectTransform> LayoutChildren()
        {
            var children = new List<RectTransform>();
            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i) is RectTransform child && child.gameObject.activeInHierarchy)
                {
                    var element = child.GetComponent<LayoutElement>();
                    if (element == null || !element.isActiveAndEnabled || !element.ignoreLayout)
                    {
                        children.Add(child);
                    }
                }
            }
            return children;
        }

        private void CalculateAlongAxis(int axis)
        {
            var children = LayoutChildren();
            float total = 0f;
            foreach (var child in children)
            {
                float size = PreferredSize(child, axis);
                total = axis == MainAxis ? total + size : Mathf.Max(total, size);
            }
            if (axis == MainAxis && children.Count > 1)
            {
                total += m_Spacing * (children.Count - 1);
            }
            _preferred[axis] = total + (axis == 0 ? padding.left + padding.right : padding.top + padding.bottom);
        }

        private void SetChildrenAlongAxis(int axis)
        {
            if (!(transform is RectTransform rectTransform))
            {
                return;
            }
            var r = rectTransform.rect;
            var children = LayoutChildren();
            // Alignment as a fraction: 0 left or top, 0.5 centre, 1 right or bottom.
            float alignment = axis == 0 ? (int)childAlignment % 3 * 0.5f : (int)childAlignment / 3 * 0.5f;
            float inner = axis == 0 ? r.width - padding.left - padding.right : r.height - padding.top - padding.bottom;
            float start = axis == 0 ? r.x + padding.left : r.y + r.height - padding.top;
            float direction = axis == 0 ? 1f : -1f;

            // Leftover space along the main axis only shifts the row by childAlignment. Nothing
            // here spreads it among the children, as Unity's childForceExpand options can.
            if (axis == MainAxis)
            {
                float total = m_Spacing * Mathf.Max(0, children.Count - 1);
                foreach (var child in children)
                {
                    float size = PreferredSize(child, axis);
                    var sizeDelta = child.sizeDelta;
                    child.sizeDelta = axis == 0 ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
                    total += size;
                }
                float cursor = start + direction * (inner - total) * alignment;
                foreach (var child in children)
                {
                    float size = axis == 0 ? child.sizeDelta.x : child.sizeDelta.y;
                    Place(child, axis, cursor, size);
                    cursor += direction * (size + m_Spacing);
                }
            }
            else
            {
                // Across the axis each child keeps its own size, unlike Unity, which can resize it
                // through childControlWidth or childControlHeight and the childForceExpand
                // options.
                foreach (var child in children)
                {
                    float size = axis == 0 ? child.sizeDelta.x : child.sizeDelta.y;
                    Place(child, axis, start + direction * (inner - size) * alignment, size);
                }
            }
        }

        /// <summary>Puts the child's leading edge (left, or top) at <paramref name="edge"/> in this group's space.</summary>
        private static void Place(RectTransform child, int axis, float edge, float size)
        {
            // Only localPosition is written here, while Unity's layout groups also pin the child's
            // anchors to the top-left corner and mark its position and size as driven.
            var position = child.localPosition;
            if (axis == 0)
            {
                position.x = edge + child.pivot.x * size;
            }
            else
            {
                position.y = edge - (1f - child.pivot.y) * size;
            }
            child.localPosition = position;
        }

        internal static float PreferredSize(RectTransform child, int axis)
        {
            var element = child.GetComponent<LayoutElement>();
            float preferred = element != null && element.isActiveAndEnabled ? (axis == 0 ? element.preferredWidth : element.preferredHeight) : -1f;
            if (preferred < 0f)
            {
                bool measured = false;
                foreach (var source in child.GetComponents<ILayoutSize>())
                {
                    if (source is Behaviour b && !b.isActiveAndEnabled)
                    {
                        continue;
                    }
                    if (source is HorizontalOrVerticalLayoutGroup group)
                    {
                        group.CalculateAlongAxis(axis);
                    }
                    preferred = Mathf.Max(measured ? preferred : 0f, source.GetPreferredSize(axis));
                    measured = true;
                }
                if (!measured)
                {
                    preferred = axis == 0 ? child.sizeDelta.x : child.sizeDelta.y;
                }
            }
            if (element != null && element.isActiveAndEnabled)
            {
                preferred = Mathf.Max(preferred, axis == 0 ? element.minWidth : element.minHeight);
            }
            return preferred;
        }
    }
}
