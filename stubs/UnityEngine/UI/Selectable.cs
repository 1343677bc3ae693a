// Stand-in for UnityEngine.UI.Selectable: the base of the UI's interactive widgets: interactability, selection and navigation.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Navigation offers only explicit or automatic up and down neighbours, and Unity's navigation
    /// modes, colour transitions and pointer handling are absent from this stub.
    /// </summary>
    public class Selectable : UIBehaviour, ISelectHandler
    {
        private static readonly List<Selectable> _enabled = new List<Selectable>();

        [SerializeField] private bool m_Interactable = true;

        // Explicit up and down neighbours, as a dropdown sets them on its items; otherwise navigation is automatic.
        internal bool _explicitNavigation;
        internal Selectable _selectOnUp;
        internal Selectable _selectOnDown;

        static Selectable()
        {
            EngineLoop.Resetting += () => _enabled.Clear();
        }

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        /// <summary>Interactable, and no canvas group above it blocks interaction.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
            {
                return false;
            }
            // Every ancestor's canvas groups are checked; Unity stops climbing at a group that
            // ignores parent groups, which this stub does not model.
            for (var t = transform; t != null; t = t.parent)
            {
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>Makes this the current event system's selected object.</summary>
        internal void Select()
        {
            if (EventSystem.current == null || EventSystem.current.AlreadySelecting)
            {
                return;
            }
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public Selectable FindSelectableOnUp() => _explicitNavigation ? _selectOnUp : FindSelectable(transform.rotation * Vector3.up);

        public Selectable FindSelectableOnDown() => _explicitNavigation ? _selectOnDown : FindSelectable(transform.rotation * Vector3.down);

        /// <summary>
        /// Empty here; Unity's Selectable switches to its selected visual state.
        /// </summary>
        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _enabled.Add(this);
        }

        protected override void OnDisable()
        {
            _enabled.Remove(this);
            base.OnDisable();
        }

        /// <summary>
        /// Automatic navigation: of the enabled, interactable selectables that lie ahead in <paramref name="dir"/>, the one
        /// that scores best by distance ahead over squared distance, measured from this one's edge to their centres.
        /// </summary>
        private Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            var localDir = Quaternion.Inverse(transform.rotation) * dir;
            var from = transform.TransformPoint(PointOnRectEdge(transform as RectTransform, localDir));
            float bestScore = float.NegativeInfinity;
            Selectable best = null;
            foreach (var candidate in _enabled)
            {
                if (candidate == this || !candidate || !candidate.IsInteractable())
                {
                    continue;
                }
                var candidateRect = candidate.transform as RectTransform;
                var centre = Vector3.zero;
                if (candidateRect != null)
                {
                    var r = candidateRect.rect;
                    centre = new Vector3(r.x + r.width * 0.5f, r.y + r.height * 0.5f, 0f);
                }
                var toCandidate = candidate.transform.TransformPoint(centre) - from;
                float ahead = Vector3.Dot(dir, toCandidate);
                if (ahead <= 0f)
                {
                    continue;
                }
                float score = ahead / Vector3.Dot(toCandidate, toCandidate);
                if (score > bestScore)
                {
                    bestScore = score;
                    best = candidate;
                }
            }
            return best;
        }

        private static Vector3 PointOnRectEdge(RectTransform rect, Vector2 dir)
        {
            if (rect == null)
            {
                return Vector3.zero;
            }
            if (dir != Vector2.zero)
            {
                dir = dir * (1f / Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y)));
            }
            var r = rect.rect;
            return new Vector3(r.x + r.width * (0.5f + dir.x * 0.5f), r.y + r.height * (0.5f + dir.y * 0.5f), 0f);
        }
    }
}
