// Stand-in for UnityEngine.GameObject: components, activation and the scene membership of an engine object.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private bool _activeSelf = true;
        internal bool _isAsset;
        internal bool _dontDestroyOnLoad;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool isAsset)
        {
            this.name = name;
            _isAsset = isAsset;
            AddComponentInternal(new Transform());
            if (!isAsset)
            {
                EngineLoop.RegisterObject(this);
            }
        }

        public Transform transform => (Transform)_components[0];

        public GameObject gameObject => this;

        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted here, unlike Unity, which throws when the assigned tag is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                var parent = transform.parent;
                return _activeSelf && (parent == null || parent.gameObject.activeInHierarchy);
            }
        }

        /// <summary>True for objects of the running scene; prefabs and other assets are not in it.</summary>
        internal bool IsInScene => !transform.root.gameObject._isAsset && !_destroyed;

        public bool CompareTag(string otherTag) => tag == otherTag;

        /// <summary>
        /// Unlike Unity, which adds a MeshFilter, a MeshRenderer and a matching collider to the new
        /// object, this stub returns a bare object that has only its Transform and takes the
        /// primitive type's name.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type) => new GameObject(type.ToString());

        // ---- activation ----

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            if (wasActive != activeInHierarchy)
            {
                EngineLoop.ActivationChanged(this, activeInHierarchy);
            }
        }

        // ---- components ----

        internal IReadOnlyList<Component> Components => _components;

        internal int IndexOfComponent(Component component) => _components.IndexOf(component);

        internal Component ComponentAt(int index) => _components[index];

        internal void AddComponentInternal(Component component)
        {
            component._gameObject = this;
            if (component is Transform t && _components.Count > 0)
            {
                // A RectTransform takes the place of the plain Transform, keeping its place in the hierarchy.
                var old = (Transform)_components[0];
                t.TakeOverFrom(old);
                _components[0] = t;
                old._destroyed = true;
                return;
            }
            _components.Add(component);
        }

        internal void RemoveComponentInternal(Component component) => _components.Remove(component);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType) && transform.GetType() == componentType)
            {
                return transform;
            }
            foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(required.m_Type0) == null)
                {
                    AddComponent(required.m_Type0);
                }
            }
            // No DisallowMultipleComponent check is made, so a second instance of such a type is
            // added here, where Unity refuses it and returns null.
            var component = (Component)Activator.CreateInstance(componentType, true);
            AddComponentInternal(component);
            EngineLoop.ComponentAdded(component);
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => _components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c._destroyed);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => _components.Where(c => c is T && !c._destroyed).Cast<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        /// <summary>As under the engine, the object itself is searched whether or not it is active; its children only when active or asked for.</summary>
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var own = GetComponents<T>();
            return own.Length > 0 ? own[0] : GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            CollectInChildren(this, includeInactive, result);
            return result.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            result.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform.Children)
            {
                CollectInChildren(child.gameObject, includeInactive, result);
            }
        }

        public T GetComponentInParent<T>() => GetComponentsInParent<T>().FirstOrDefault();

        public T[] GetComponentsInParent<T>()
        {
            var result = new List<T>();
            for (var t = transform; t != null; t = t.parent)
            {
                if (t.gameObject.activeInHierarchy)
                {
                    result.AddRange(t.gameObject.GetComponents<T>());
                }
            }
            return result.ToArray();
        }

        internal override void MarkDestroyed()
        {
            base.MarkDestroyed();
            foreach (var c in _components)
            {
                c._destroyed = true;
            }
        }
    }

    public enum PrimitiveType
    {
        Sphere,
        Capsule,
        Cylinder,
        Cube,
        Plane,
        Quad
    }
}
