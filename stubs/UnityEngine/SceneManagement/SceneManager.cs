// Stand-in for UnityEngine.SceneManagement.SceneManager: loads the scenes that the start registered, at the end of the frame.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => EngineLoop.RequestScene(sceneName, null);

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation { progress = 0.9f };
            EngineLoop.RequestScene(sceneName, operation);
            return operation;
        }
    }
}
