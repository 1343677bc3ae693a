using System.Collections.Generic;
using I2.Loc;
using NORDEVEX;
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

    /// <summary>
    /// One plain name line under root per name.
    /// </summary>
    public void CreateCreditsMember(List<string> names)
    {
        if (names == null)
        {
            return;
        }
        foreach (var memberName in names)
        {
            var line = Instantiate(nameMemberPrefab, root);
            line.text = memberName;
        }
    }

    /// <summary>
    /// One line under root per member. A Localization member's name is a term: the line follows
    /// the language (a name that no source has reads as written). A Translation member (a
    /// translator) reads "name (language)".
    /// </summary>
    public void CreateCreditsMember(List<CreditsTranslationMember> members)
    {
        if (members == null)
        {
            return;
        }
        foreach (var member in members)
        {
            if (member.translationType == TranslationType.Localization)
            {
                var line = Instantiate(nameMemberI2Prefab, root);
                var localize = line.GetComponent<Localize>();
                if (localize)
                {
                    localize.SetTerm(member.nameMember);
                }
                // A name that is no term reads as written.
                line.text = TranslationUtil.HasI2Key(member.nameMember) ? member.nameMember.GetTermTranslationSafe() : member.nameMember;
            }
            else
            {
                var line = Instantiate(nameMemberPrefab, root);
                string language = member.GetString();
                line.text = string.IsNullOrEmpty(language) ? member.nameMember : member.nameMember + " (" + language + ")";
            }
        }
    }
}
