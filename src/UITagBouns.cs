/*
 * Displays a tag's translated title and two bonus lines for its power-up tiers. SetBounses picks
 * which two consecutive tiers to show from the current count and colors the reached one as active.
 * SetText writes each line with values scaled by 1 + bonusEffectiveness and the translated
 * power-up names.
 */
using System;
using System.Collections.Generic;
using NORDEVEX;
using I2.Loc;
using TMPro;
using UnityEngine;
using VContainer;

public class UITagBouns : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI title;
    [Header("Color")]
    [SerializeField] private Color colorNormal = Color.white;
    [SerializeField] private Color colorActive = Color.white;
    [SerializeField] private List<TextMeshProUGUI> listBounses;

    public void SetupTag(string _title, int current, List<NORDEVEX.PowerUpTuple> powerUpTuples, float bonusEffectiveness)
    {
        string titleString = LocalizationManager.GetTermTranslation(I2TermsUtility.GetItemTag(_title));
        title.text = titleString;
        SetBounses(current, powerUpTuples, bonusEffectiveness);
    }

    private void SetBounses(int current, List<NORDEVEX.PowerUpTuple> powerUpTuples, float bonusEffectiveness)
    {
        // Tiers start at count 2, so currentFixed is the list index for the current count. The
        // list needs at least two tuples and two text fields. Example with 4 tuples: count 1 shows
        // tiers 2 and 3, both normal; count 3 shows 3 active and 4 normal; count 5 shows 4 normal
        // and 5 active.
        int currentFixed = current - 2;

        if (currentFixed < 0)
        {
            SetText(colorNormal, 2, powerUpTuples[0], listBounses[0], bonusEffectiveness);
            SetText(colorNormal, 3, powerUpTuples[1], listBounses[1], bonusEffectiveness);
        }
        else if (currentFixed < powerUpTuples.Count - 1)
        {
            SetText(colorActive, current, powerUpTuples[currentFixed], listBounses[0], bonusEffectiveness);
            SetText(colorNormal, current + 1, powerUpTuples[currentFixed + 1], listBounses[1], bonusEffectiveness);
        }
        else
        {
            SetText(colorNormal, powerUpTuples.Count, powerUpTuples[powerUpTuples.Count - 2], listBounses[0], bonusEffectiveness);
            SetText(colorActive, powerUpTuples.Count + 1, powerUpTuples[powerUpTuples.Count - 1], listBounses[1], bonusEffectiveness);
        }

    }

    private void SetText(Color color, int num, NORDEVEX.PowerUpTuple powerUpTuple, TextMeshProUGUI text, float bonusEffectiveness)
    {
        string firstPowerupName = LocalizationManager.GetTermTranslation(I2TermsUtility.GetPowerup(powerUpTuple.powerup.powerupStatID.ToString()));
        string secondPowerupName = LocalizationManager.GetTermTranslation(I2TermsUtility.GetPowerup(powerUpTuple.powerup2.powerupStatID.ToString()));
        // Example: a value of 10 with bonusEffectiveness 0.5 on a percent stat gives "+15% Name";
        // the full line reads like "(3) +15% Name, +5 Other".
        string firstString = string.Format("+{0}{1} {2}",
            (float)(powerUpTuple.powerup.value * (1 + bonusEffectiveness)), 
            GetDisplayMode(powerUpTuple.powerup.powerupStatID), 
            firstPowerupName);
        // The secondary bonus is appended only when the tuple has one.
        string secondString = powerUpTuple.hasSecondary ? string.Format(", +{0}{1} {2}", (float)(powerUpTuple.powerup2.value * (1 + bonusEffectiveness)), GetDisplayMode(powerUpTuple.powerup2.powerupStatID), secondPowerupName) : "";
        text.color = color;
        text.text = string.Format("({0}) {1}{2}", num, firstString, secondString);
    }

    private string GetDisplayMode(PowerUpStatID powerUpStatID)
    {
        // Both stat-increase display modes get a percent suffix; any other mode gets none.
        switch (Powerup.GetDisplayMode(powerUpStatID))
        {
            case StatDisplayMode.StatIncreaseScaled:
            case StatDisplayMode.StatIncreaseRaw:
                return "%";
        }

        return "";
    }
}
