/*
 * Builds a character-selection list the first time the screen is shown. It creates one button per
 * entry of the character manifest. Clicking a button stores that character in
 * DataManager.Instance.SelectedCharacter and then loads the "Game" scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace NORDEVEX.UI;

public class UICharSelectScreen : UIScreenBase
{
    [SerializeField] private CharacterDataManifest _characterDataManifest;
    [SerializeField] private Button buttonPrefab;
    [SerializeField] private Transform containerTransform;
    bool _initialized = false;

    public override void Show()
    {
        if (!_initialized)
        {
            Initialization();
        }

        base.Show();
    }

    private void Initialization()
    {
        if (_initialized)
        {
            return;
        }

        _initialized = true;
        // Clears the container first, so it ends up holding exactly one button per manifest entry.
        RGUtility.ClearChildren(containerTransform);
        _characterDataManifest.list.ForEach(CreateCharacterButton);
    }

    private void CreateCharacterButton(CharacterData charData)
    {
        Button button = Instantiate(buttonPrefab, containerTransform);
        button.GetComponentInChildren<TextMeshProUGUI>().text = charData.characterName;
        button.onClick.AddListener(() =>
        {
            DataManager.Instance.SelectedCharacter = charData;
            Debug.Log("StartGame..");
            SceneManager.LoadScene("Game");
        });
    }
}
