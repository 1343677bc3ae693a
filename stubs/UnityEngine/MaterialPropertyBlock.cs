// Stand-in for UnityEngine.MaterialPropertyBlock: per-renderer overrides of material values, kept as set.
namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        private readonly ShaderProperties _properties = new ShaderProperties();

        public void Clear() => _properties.Clear();

        public void SetFloat(int nameID, float value) => _properties.SetFloat(nameID, value);

        public void SetColor(string name, Color value) => _properties.SetColor(Shader.PropertyToID(name), value);

        public void SetColor(int nameID, Color value) => _properties.SetColor(nameID, value);

        public Color GetColor(int nameID) => _properties.GetColor(nameID);

        public void SetVector(int nameID, Vector4 value) => _properties.SetVector(nameID, value);

        public void SetTexture(string name, Texture value) => _properties.SetTexture(Shader.PropertyToID(name), value);

        public void SetTexture(int nameID, Texture value) => _properties.SetTexture(nameID, value);

        internal void CopyFrom(MaterialPropertyBlock other) => _properties.CopyFrom(other._properties);
    }
}
