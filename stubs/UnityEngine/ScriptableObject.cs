// Stand-in for UnityEngine.ScriptableObject: a data asset.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineLoop.Call(instance, "Awake");
            EngineLoop.Call(instance, "OnEnable");
            return instance;
        }
    }
}
