// Stand-in for UnityEngine.JsonUtility: JSON of the fields the engine serializes, written and read with System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint }))
            {
                WriteObject(writer, obj);
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            using var document = JsonDocument.Parse(json);
            return ReadValue(document.RootElement, type);
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new Stack<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object); t = t.BaseType)
            {
                chain.Push(t);
            }
            foreach (var t in chain)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsNotSerialized && !field.IsInitOnly && (field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && IsSupported(field.FieldType))
                    {
                        yield return field;
                    }
                }
            }
        }

        private static bool IsSupported(Type type)
        {
            // Arrays and lists of arrays or lists are accepted here, but Unity does not serialize
            // nested collections such as int[][] or List<List<int>>.
            if (type.IsArray)
            {
                return IsSupported(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSupported(type.GetGenericArguments()[0]);
            }
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || (type.IsSerializable || type.IsValueType) && !type.IsGenericType && !(type.Namespace ?? "").StartsWith("System");
        }

        private static void WriteObject(Utf8JsonWriter writer, object obj)
        {
            writer.WriteStartObject();
            foreach (var field in Fields(obj.GetType()))
            {
                writer.WritePropertyName(field.Name);
                WriteValue(writer, field.GetValue(obj), field.FieldType);
            }
            writer.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter writer, object value, Type type)
        {
            switch (value)
            {
                case string s:
                    writer.WriteStringValue(s);
                    return;
                case bool b:
                    writer.WriteBooleanValue(b);
                    return;
                case Enum e:
                    writer.WriteNumberValue(Convert.ToInt64(e));
                    return;
                case float f:
                    writer.WriteNumberValue(f);
                    return;
                case double d:
                    writer.WriteNumberValue(d);
                    return;
                case char c:
                    writer.WriteNumberValue(c);
                    return;
                case IConvertible _ when type.IsPrimitive:
                    writer.WriteNumberValue(Convert.ToDecimal(value));
                    return;
                case Object o:
                    writer.WriteStartObject();
                    writer.WriteNumber("instanceID", o ? o.GetInstanceID() : 0);
                    writer.WriteEndObject();
                    return;
                case IList list:
                    writer.WriteStartArray();
                    var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    foreach (var item in list)
                    {
                        WriteValue(writer, item, elementType);
                    }
                    writer.WriteEndArray();
                    return;
                case null when type == typeof(string):
                    writer.WriteStringValue("");
                    return;
                case null when type.IsArray || typeof(IList).IsAssignableFrom(type):
                    writer.WriteStartArray();
                    writer.WriteEndArray();
                    return;
                case null when typeof(Object).IsAssignableFrom(type):
                    writer.WriteStartObject();
                    writer.WriteNumber("instanceID", 0);
                    writer.WriteEndObject();
                    return;
                case null:
                    // This stub has no depth limit, so a null field whose type holds a field of
                    // that same type is filled in again and again without end. Unity stops such
                    // nesting at a depth of 10.
                    WriteObject(writer, Create(type));
                    return;
                default:
                    // A field's value is written with the fields of its runtime type, so a derived
                    // instance adds its own fields. Unity writes a field by its declared type
                    // only.
                    WriteObject(writer, value);
                    return;
            }
        }

        private static object Create(Type type) => type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(type, true)
            : RuntimeHelpers.GetUninitializedObject(type);

        private static object ReadValue(JsonElement element, Type type)
        {
            if (type == typeof(string))
            {
                return element.ValueKind == JsonValueKind.String ? element.GetString() : element.ToString();
            }
            if (type == typeof(bool))
            {
                return element.ValueKind == JsonValueKind.True;
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, element.GetInt64());
            }
            if (type.IsPrimitive)
            {
                return Convert.ChangeType(element.GetDouble(), type);
            }
            // Any UnityEngine.Object type reads as null here, even as the root type. There,
            // Unity's FromJson throws an ArgumentException instead.
            if (typeof(Object).IsAssignableFrom(type))
            {
                return null;
            }
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = new List<object>();
                foreach (var item in element.EnumerateArray())
                {
                    items.Add(ReadValue(item, elementType));
                }
                if (type.IsArray)
                {
                    var array = Array.CreateInstance(elementType, items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        array.SetValue(items[i], i);
                    }
                    return array;
                }
                var list = (IList)Activator.CreateInstance(type);
                items.ForEach(i => list.Add(i));
                return list;
            }
            var obj = Create(type);
            foreach (var field in Fields(type))
            {
                if (element.TryGetProperty(field.Name, out var value) && value.ValueKind != JsonValueKind.Null)
                {
                    field.SetValue(obj, ReadValue(value, field.FieldType));
                }
            }
            return obj;
        }
    }
}
