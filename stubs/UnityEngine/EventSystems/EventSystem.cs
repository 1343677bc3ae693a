// Stand-in for UnityEngine.EventSystems.EventSystem: the current selection; no device feeds it pointer events.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> _systems = new List<EventSystem>();
        private GameObject _currentSelected;
        private bool _selectionGuard;

        static EventSystem()
        {
            EngineLoop.Resetting += () => _systems.Clear();
        }

        /// <summary>The most recently enabled event system, or null when there is none.</summary>
        public static EventSystem current => _systems.Count > 0 ? _systems[_systems.Count - 1] : null;

        public GameObject currentSelectedGameObject => _currentSelected;

        internal bool AlreadySelecting => _selectionGuard;

        /// <summary>Moves the selection; the select handlers of the newly selected object get OnSelect.</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (_selectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            _selectionGuard = true;
            try
            {
                if (selected == _currentSelected)
                {
                    return;
                }
                // Unlike Unity, whose EventSystem first sends OnDeselect to the IDeselectHandler
                // components of the previously selected object, this stub only calls OnSelect on
                // the new one.
                var data = new BaseEventData();
                _currentSelected = selected;
                if (selected)
                {
                    foreach (var handler in selected.GetComponents<ISelectHandler>())
                    {
                        if (handler is Behaviour b && !b.isActiveAndEnabled)
                        {
                            continue;
                        }
                        handler.OnSelect(data);
                    }
                }
            }
            finally
            {
                _selectionGuard = false;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _systems.Remove(this);
            _systems.Add(this);
        }

        protected override void OnDisable()
        {
            _systems.Remove(this);
            base.OnDisable();
        }
    }
}
