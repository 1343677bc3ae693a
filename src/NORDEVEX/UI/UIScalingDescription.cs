/*
 * Fills a scaling panel: a main text plus four percentage sections, each paired with an image
 * container. For damage, sections 0 to 2 come from the strength, dexterity and magic scales;
 * section 3 holds an optional additional stat. Each text's width is resized to its preferred
 * width. The text and container lists must hold at least four entries.
 */
namespace NORDEVEX.UI;

using System.Collections.Generic;
using NORDEVEX;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIScalingDescription : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI txtMainDescription;
    [SerializeField] private List<TextMeshProUGUI> txtDescriptions;
    [SerializeField] private List<Transform> imageContainerDescriptions;
    [SerializeField] private Image additionalScaleImage;
    [SerializeField] private List<ScaleIDInfo> scaleInfos;
    
    
    public void SetText(string text)
    {
        txtMainDescription.text = text;
        SetPreferredWidth(txtMainDescription);
    }

    private void SetPreferredWidth(TextMeshProUGUI txt)
    {
        // Only the width follows the text; the height set in the layout is kept.
        txt.rectTransform.sizeDelta = new Vector2(txt.preferredWidth, txt.rectTransform.sizeDelta.y);
    }

    public void SetScalingInfo(TieredDamage dmgInfo)
    {
        FormatSection(0, dmgInfo.strengthScale);
        FormatSection(1, dmgInfo.dexterityScale);
        FormatSection(2, dmgInfo.magicScale);
        
        // Section 3 shows the additional stat with its sprite, or is hidden when the damage has
        // none.
        if (dmgInfo.HasAdditionalScale)
        {
            FormatAdditionalSection(3, dmgInfo.additionalScaleID, dmgInfo.additionalScale);
        }
        else
        {
            FormatSection(3, 0.0f);
        }
    }

    /// <summary>
    /// Block values have no strength, dexterity or magic scale, so sections 0 to 2 are always
    /// hidden. Section 3 appears when scaleID is not NONE.
    /// </summary>
    public void SetScalingInfo(TieredBlockValue blockInfo)
    {
        FormatSection(0, 0.0f);
        FormatSection(1, 0.0f);
        FormatSection(2, 0.0f);
        
        if (blockInfo.scaleID != PowerUpStatID.NONE)
        {
            FormatAdditionalSection(3, blockInfo.scaleID, blockInfo.scale);
        }
        else
        {
            FormatSection(3, 0.0f);
        }
    }

    /// <summary>
    /// Maps a stat ID to the sprite shown for the additional section.
    /// </summary>
    [System.Serializable]
    public class ScaleIDInfo
    {
        public PowerUpStatID scaleID;
        public Sprite sprite;
    }
    
    /// <summary>
    /// Unlike FormatSection, this shows the section for any value, including zero. For example,
    /// 0.25 gives "25%". The first matching sprite is applied, and the image is sized to that
    /// sprite's texture in pixels. With no match, the image keeps its previous sprite.
    /// </summary>
    private void FormatAdditionalSection(int sectionIndex, PowerUpStatID additionalScaleID, float scaleValue)
    {
        txtDescriptions[sectionIndex].gameObject.SetActive(true);
        imageContainerDescriptions[sectionIndex].gameObject.SetActive(true);
        txtDescriptions[sectionIndex].text = (scaleValue * 100).ToString("F0") + "%";
        SetPreferredWidth(txtDescriptions[sectionIndex]);
        int idx = scaleInfos.FindIndex(x => x.scaleID == additionalScaleID);
        if (idx != -1)
        {
            var sprite = scaleInfos[idx].sprite;
            additionalScaleImage.sprite = sprite;
            additionalScaleImage.rectTransform.sizeDelta = new Vector2(sprite.texture.width, sprite.texture.height);
        }
    }
    
    private void FormatSection(int sectionIndex, float scaleValue)
    {
        // A scale of zero or below hides both the text and its image container.
        if (scaleValue > 0)
        {
            txtDescriptions[sectionIndex].gameObject.SetActive(true);
            imageContainerDescriptions[sectionIndex].gameObject.SetActive(true);
            txtDescriptions[sectionIndex].text = (scaleValue * 100).ToString("F0") + "%";
            SetPreferredWidth(txtDescriptions[sectionIndex]);
        }
        else
        {
            // Sections are hidden here; a later call with a positive value shows them again.
            txtDescriptions[sectionIndex].gameObject.SetActive(false);
            imageContainerDescriptions[sectionIndex].gameObject.SetActive(false);
        }
    }
}
