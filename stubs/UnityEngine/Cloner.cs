// Stand-in for the engine's serializer as Instantiate uses it: copies the serialized fields of a hierarchy or an asset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Copies a GameObject hierarchy or an asset as Instantiate does. CloneTree first builds the
    /// bare clone tree and maps each original object to its copy. Serialized fields are copied only
    /// after that, so a reference into the hierarchy points at its copy and a reference outside it
    /// is kept. The root is parented and placed next, and each cloned component goes to EngineLoop
    /// last, so lifecycle calls see fields already copied.
    /// </summary>
    internal static class Cloner
    {
        internal static GameObject CloneGameObject(GameObject original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component original, Component clone)>();
            var root = CloneTree(original, map, pairs);
            root.name = original.name + "(Clone)";
            foreach (var (from, to) in pairs)
            {
                CopySerializedFields(from, to, map);
            }
            root.transform.SetParent(parent, worldSpace);
            if (position.HasValue)
            {
                root.transform.position = position.Value;
                root.transform.rotation = rotation.Value;
            }
            foreach (var (_, clone) in pairs)
            {
                EngineLoop.ComponentAdded(clone);
            }
            return root;
        }

        internal static Object CloneAsset(Object original)
        {
            var copy = original is ScriptableObject
                ? ScriptableObject.CreateInstance(original.GetType())
                : (Object)Activator.CreateInstance(original.GetType(), true);
            CopySerializedFields(original, copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance));
            return copy;
        }

        private static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var clone = new GameObject(original.name, false);
            if (!original.activeSelf)
            {
                clone.SetActive(false);
            }
            clone.layer = original.layer;
            clone.tag = original.tag;
            map[original] = clone;
            foreach (var component in original.Components)
            {
                Component copy;
                if (component is Transform)
                {
                    if (component.GetType() != typeof(Transform))
                    {
                        clone.AddComponentInternal((Component)Activator.CreateInstance(component.GetType(), true));
                    }
                    copy = clone.transform;
                    copy.transform.localPosition = original.transform.localPosition;
                    copy.transform.localRotation = original.transform.localRotation;
                    copy.transform.localScale = original.transform.localScale;
                }
                else
                {
                    copy = (Component)Activator.CreateInstance(component.GetType(), true);
                    clone.AddComponentInternal(copy);
                }
                map[component] = copy;
                pairs.Add((component, copy));
            }
            foreach (var child in original.transform.Children)
            {
                CloneTree(child.gameObject, map, pairs).transform.SetParent(clone.transform, false);
            }
            return clone;
        }

        /// <summary>Copies the fields the engine serializes: public ones not marked NonSerialized, and those marked SerializeField.</summary>
        private static void CopySerializedFields(object from, object to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour behaviour)
            {
                ((Behaviour)to).enabled = behaviour.enabled;
            }
            for (var type = from.GetType(); type != null && type != typeof(Object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(field) && IsSerializedType(field.FieldType))
                    {
                        field.SetValue(to, CopyValue(field.GetValue(from), map));
                    }
                }
            }
        }

        internal static bool IsSerialized(FieldInfo field)
        {
            if (field.IsInitOnly || field.IsLiteral || field.IsNotSerialized)
            {
                return false;
            }
            return field.IsPublic || field.IsDefined(typeof(SerializeField), false);
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out var mapped) ? mapped : obj;
                case string _:
                    return value;
                case Array array:
                    var arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    }
                    return arrayCopy;
            }
            var type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                {
                    list.Add(CopyValue(item, map));
                }
                return list;
            }
            if (!type.IsValueType)
            {
                var copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                CopySerializedFields(value, copy, map);
                return copy;
            }
            if (!type.IsPrimitive && !type.IsEnum && type.IsSerializable && type.Namespace != "UnityEngine")
            {
                // A serializable struct of the game's is copied field by field too, so that the
                // engine objects it holds point at their copies.
                var copy = RuntimeHelpers.GetUninitializedObject(type);
                CopySerializedFields(value, copy, map);
                return copy;
            }
            return value;
        }

        /// <summary>The types the engine serializes: values, strings, engine objects, [Serializable] classes, and arrays and lists of them.</summary>
        private static bool IsSerializedType(Type type)
        {
            if (type.IsArray)
            {
                // Nesting is followed to any depth here, so arrays of arrays and lists of lists
                // pass and are copied, unlike the engine, which does not serialize nested
                // containers.
                return IsSerializedType(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializedType(type.GetGenericArguments()[0]);
            }
            // Every struct type passes this check, so fields of structs not marked [Serializable]
            // are copied to the clone too; the engine does not serialize such fields.
            if (type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            return type.IsClass && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type)
                && !(type.Namespace ?? "").StartsWith("System");
        }
    }
}
