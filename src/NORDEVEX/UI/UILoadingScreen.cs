/*
 * Shows a loading overlay that survives a scene change. LoadScene spawns the prefab, keeps it
 * across loads and starts an async load with activation held back. Update shows progress as a
 * percentage, allows activation once progress reaches 0.9, and destroys the overlay when the
 * sceneReadyVariable atom reads true. loadingProcess is only set by LoadScene, so an instance made
 * any other way logs an error every frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityAtoms.BaseAtoms;

namespace NORDEVEX.UI
{
    public class UILoadingScreen : MonoBehaviour
    {
        [SerializeField] CanvasGroup canvasGroup;
        [SerializeField] TextMeshProUGUI textProgress;
        [SerializeField] BoolVariable sceneReadyVariable;

        AsyncOperation loadingProcess;
        bool _finishUpdate = false;

        private void Start()
        {
            SetTextProgress(0f);
        }
        void SetTextProgress(float progress01)
        {
            // Progress 0.456 shows "Loading.. 46%", because F0 rounds to a whole number.
            textProgress.text = $"Loading.. {(progress01 * 100f).ToString("F0")}%";
        }
        private void Update()
        {
            if (_finishUpdate) return;

            if (loadingProcess == null)
            {
                Debug.LogError("No Progress Setup");
                return;
            }
            SetTextProgress(loadingProcess.progress);
            // Unity holds reported progress at 0.9 while allowSceneActivation is false, so 0.9
            // means loading is done and only activation is pending.
            if (loadingProcess.progress >= 0.9f)
            {
                loadingProcess.allowSceneActivation = true;
                // The overlay waits for the new scene to set this variable, so it stays up through
                // that scene's own setup after activation.
                if (sceneReadyVariable.Value == true)
                {
                    DoTransitionOut();
                    _finishUpdate = true;
                }
            }
        }
        void DoTransitionOut()
        {
            Destroy(gameObject);
        }

        public static void LoadScene(string sceneName, GameObject prefab)
        {
            GameObject singleton = Instantiate(prefab);
            DontDestroyOnLoad(singleton);

            // Setup
            singleton.SetActive(true);
            UILoadingScreen spawnedLoadingScreen = singleton.GetComponent<UILoadingScreen>();
            spawnedLoadingScreen.loadingProcess = SceneManager.LoadSceneAsync(sceneName);
            spawnedLoadingScreen.loadingProcess.allowSceneActivation = false;

            // Resets the time scale so the new scene does not start paused or slowed if the caller
            // had changed it.
            Time.timeScale = 1f;
        }
    }
}
