/*
 * On Start, loads the configured scene at once through UILoadingScreen, passing the loading screen
 * prefab's game object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using NORDEVEX.UI;

public class UILoadingScreenManager : MonoBehaviour
{
    [SerializeField]
    private string sceneNane;
    [SerializeField]
    private UILoadingScreen loadingScreenPrefab;

    void Start()
    {
        UILoadingScreen.LoadScene(sceneNane, loadingScreenPrefab.gameObject);
    }
}
