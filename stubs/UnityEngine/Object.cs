// Stand-in for UnityEngine.Object: the engine's base of every object, with its destroyed-equals-null rule.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextInstanceId;
        /// <summary>
        /// Instance IDs here count up from 1 for every new object, so they are always positive; in
        /// Unity, objects created at runtime get negative IDs, so code that tests the sign of an ID
        /// sees other results in this stub.
        /// </summary>
        private int _instanceId = ++_nextInstanceId;
        private string _name = "";
        internal bool _destroyed;

        public virtual string name
        {
            get => _name;
            set => _name = value ?? "";
        }

        public int GetInstanceID() => _instanceId;

        public override string ToString() => $"{name} ({GetType().FullName})";

        /// <summary>True when the object exists: a destroyed object counts as null, as under the engine.</summary>
        private static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o._destroyed;

        public static implicit operator bool(Object o) => IsAlive(o);

        public static bool operator ==(Object a, Object b)
        {
            bool aAlive = IsAlive(a), bAlive = IsAlive(b);
            if (!aAlive || !bAlive)
            {
                return aAlive == bAlive;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);

        public override int GetHashCode() => _instanceId;

        // ---- Instantiate ----

        public static T Instantiate<T>(T original) where T : Object => (T)InstantiateCore(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)InstantiateCore(original, parent, false, null, null);

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
            => (T)InstantiateCore(original, parent, instantiateInWorldSpace, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)InstantiateCore(original, null, true, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)InstantiateCore(original, parent, true, position, rotation);

        public static Object Instantiate(Object original) => InstantiateCore(original, null, false, null, null);

        private static Object InstantiateCore(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is GameObject go)
            {
                return Cloner.CloneGameObject(go, parent, worldSpace, position, rotation);
            }
            if (original is Component component)
            {
                var clone = Cloner.CloneGameObject(component.gameObject, parent, worldSpace, position, rotation);
                int index = component.gameObject.IndexOfComponent(component);
                return clone.ComponentAt(index);
            }
            var copy = Cloner.CloneAsset(original);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        internal void NewInstanceId() => _instanceId = ++_nextInstanceId;

        // ---- Destroy ----

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj))
            {
                return;
            }
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                // This stub marks the root of a child's hierarchy. Unity does not: for an object
                // that is not a root, it logs a warning and keeps nothing.
                go.transform.root.gameObject._dontDestroyOnLoad = true;
            }
        }

        /// <summary>Marks the object destroyed; the engine's own teardown (callbacks, hierarchy) is done by the caller.</summary>
        internal virtual void MarkDestroyed() => _destroyed = true;

        // ---- Find ----

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
            => EngineLoop.SceneObjects(typeof(T), includeInactive).OfType<T>().FirstOrDefault();

        public static Object FindObjectOfType(Type type) => EngineLoop.SceneObjects(type, false).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
            => EngineLoop.SceneObjects(typeof(T), includeInactive).OfType<T>().ToArray();
    }
}
