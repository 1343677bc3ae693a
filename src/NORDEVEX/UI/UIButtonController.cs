/*
 * Sets up one on-screen controller button hint: its localized label for a TypeUIControllerButton
 * and the size of its images.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class UIButtonController : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI textUIButton;

        public void SetText(TypeUIControllerButton type)
        {
            string term = I2TermsUtility.GetUIControllerButtonType(type);
            // Both the Localize term and the visible text are set; GetComponentInChildren also
            // searches this object itself.
            GetComponentInChildren<Localize>().SetTerm(term);
            string text = LocalizationManager.GetTermTranslation(term);
            textUIButton.text = text;
            
        }

        /// <summary>
        /// Gives every LayoutElement on this object and its children the same preferred width and
        /// height, so 48 yields a 48 by 48 square.
        /// </summary>
        public void SetImageSize(float newSize)
        {
            LayoutElement[] listLayoutElementImage = GetComponentsInChildren<LayoutElement>();
            if(listLayoutElementImage != null)
            {
                foreach(LayoutElement item in listLayoutElementImage)
                {
                    item.preferredHeight = newSize;
                    item.preferredWidth = newSize;
                }
            }
            
        }
    }
}
