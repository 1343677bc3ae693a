// Stand-in for the property storage behind UnityEngine.Material and MaterialPropertyBlock: keeps each value set, by property id.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    internal class ShaderProperties
    {
        [Serializable]
        internal class Entry
        {
            public int id;
            public PropertyKind kind;
            public Vector4 vector;
            public Texture texture;
        }

        internal enum PropertyKind
        {
            Float,
            Color,
            Vector,
            Texture
        }

        [SerializeField] private List<Entry> _entries = new List<Entry>();

        private Entry Find(int id) => _entries.Find(e => e.id == id);

        private Entry Set(int id, PropertyKind kind)
        {
            var entry = Find(id);
            if (entry == null)
            {
                entry = new Entry { id = id };
                _entries.Add(entry);
            }
            entry.kind = kind;
            return entry;
        }

        public bool Has(int id) => Find(id) != null;

        public bool Has(int id, PropertyKind kind) => Find(id)?.kind == kind;

        public void SetFloat(int id, float value) => Set(id, PropertyKind.Float).vector = new Vector4(value, 0f, 0f, 0f);

        public float GetFloat(int id) => Find(id)?.vector.x ?? 0f;

        public void SetColor(int id, Color value) => Set(id, PropertyKind.Color).vector = new Vector4(value.r, value.g, value.b, value.a);

        public Color GetColor(int id)
        {
            var v = Find(id)?.vector ?? Vector4.zero;
            return new Color(v.x, v.y, v.z, v.w);
        }

        public void SetVector(int id, Vector4 value) => Set(id, PropertyKind.Vector).vector = value;

        public Vector4 GetVector(int id) => Find(id)?.vector ?? Vector4.zero;

        public void SetTexture(int id, Texture value) => Set(id, PropertyKind.Texture).texture = value;

        public Texture GetTexture(int id) => Find(id)?.texture;

        public void Clear() => _entries.Clear();

        public void CopyFrom(ShaderProperties other)
        {
            _entries.Clear();
            foreach (var e in other._entries)
            {
                _entries.Add(new Entry { id = e.id, kind = e.kind, vector = e.vector, texture = e.texture });
            }
        }
    }
}
