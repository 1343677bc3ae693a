// Stand-in for UnityEngine.Shader: a named shader; property names become stable ids; nothing is compiled or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

        public static int PropertyToID(string name)
        {
            if (!_ids.TryGetValue(name, out var id))
            {
                id = _ids.Count + 1;
                _ids[name] = id;
            }
            return id;
        }

        /// <summary>The shader of that name: there are no shader files, so each name stands for one shader.</summary>
        public static Shader Find(string name)
        {
            if (!_shaders.TryGetValue(name, out var shader))
            {
                shader = new Shader { name = name };
                _shaders[name] = shader;
            }
            return shader;
        }
    }
}
