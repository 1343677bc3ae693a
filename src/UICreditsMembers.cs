using TMPro;
using UnityEngine;

/// <summary>
/// Holds the root and the two name prefabs for the credits member list.
/// </summary>
public class UICreditsMembers : MonoBehaviour
{
    [SerializeField] private
        RectTransform root;
    [SerializeField]
    private TextMeshProUGUI nameMemberPrefab;
    [SerializeField]
    private TextMeshProUGUI nameMemberI2Prefab;
}
