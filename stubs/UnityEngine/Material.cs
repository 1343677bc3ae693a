// Stand-in for UnityEngine.Material: keeps the shader properties and keywords that the game sets and reads back; draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        [SerializeField] private Shader _shader;
        [SerializeField] private ShaderProperties _properties = new ShaderProperties();
        [SerializeField] private List<string> _keywords = new List<string>();

        private Material()
        {
        }

        public Material(Shader shader)
        {
            _shader = shader;
        }

        /// <summary>A copy of <paramref name="source"/>: its shader, name, values and keywords.</summary>
        public Material(Material source)
        {
            _shader = source._shader;
            name = source.name;
            _properties.CopyFrom(source._properties);
            _keywords.AddRange(source._keywords);
        }

        /// <summary>
        /// Read-only here, while Unity's Material.shader can also be set.
        /// </summary>
        public Shader shader => _shader;

        /// <summary>True when the material has a value for the property (there is no shader to ask).</summary>
        public bool HasProperty(string name) => _properties.Has(Shader.PropertyToID(name));

        public bool HasFloat(string name) => HasFloat(Shader.PropertyToID(name));

        /// <summary>
        /// This is true only once a float has been set. Unity answers from the shader's declared
        /// float properties.
        /// </summary>
        public bool HasFloat(int nameID) => _properties.Has(nameID, ShaderProperties.PropertyKind.Float);

        public void SetFloat(string name, float value) => _properties.SetFloat(Shader.PropertyToID(name), value);

        public void SetFloat(int nameID, float value) => _properties.SetFloat(nameID, value);

        public float GetFloat(string name) => _properties.GetFloat(Shader.PropertyToID(name));

        public float GetFloat(int nameID) => _properties.GetFloat(nameID);

        public void SetInt(string name, int value) => SetFloat(name, value);

        public int GetInt(string name) => (int)GetFloat(name);

        public void SetColor(string name, Color value) => _properties.SetColor(Shader.PropertyToID(name), value);

        public void SetColor(int nameID, Color value) => _properties.SetColor(nameID, value);

        public Color GetColor(string name) => _properties.GetColor(Shader.PropertyToID(name));

        public Color GetColor(int nameID) => _properties.GetColor(nameID);

        public void SetVector(string name, Vector4 value) => _properties.SetVector(Shader.PropertyToID(name), value);

        public void SetVector(int nameID, Vector4 value) => _properties.SetVector(nameID, value);

        public Vector4 GetVector(string name) => _properties.GetVector(Shader.PropertyToID(name));

        public void SetTexture(string name, Texture value) => _properties.SetTexture(Shader.PropertyToID(name), value);

        public Texture GetTexture(string name) => _properties.GetTexture(Shader.PropertyToID(name));

        public void EnableKeyword(string keyword)
        {
            if (!_keywords.Contains(keyword))
            {
                _keywords.Add(keyword);
            }
        }

        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
    }
}
