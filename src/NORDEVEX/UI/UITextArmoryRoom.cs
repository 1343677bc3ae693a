using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// The armory room prompt: the fading hint text of UITextArmoryRoomV2 shown with its own term.
    /// </summary>
    public class UITextArmoryRoom : UITextArmoryRoomV2
    {
        [SerializeField] private string textKey = "UI_Armory_Room";

        /// <summary>
        /// Fades the prompt in with its term; does nothing while it is already shown.
        /// </summary>
        public void ShowAnimation()
        {
            Show(true, textKey);
        }
    }
}
