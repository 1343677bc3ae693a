// Stand-in for UnityEngine.Resources: returns the assets that the start registered under their path.
namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => Load(path) as T;

        public static Object Load(string path) => EngineLoop.TryGetAsset(path, out var asset) ? asset : null;
    }
}
