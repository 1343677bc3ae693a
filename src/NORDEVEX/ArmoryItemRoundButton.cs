/*
 * Shows the two meta-currency costs on an armory item's round button. Each setter writes the
 * amount only when it is positive, and it hides the label's parent object for zero or negative
 * values. A hidden label keeps its old text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX
{
    public class ArmoryItemRoundButton : MonoBehaviour
    {
        [SerializeField]
        private Button button;

        [SerializeField]
        private TextMeshProUGUI metaCurrency1;

        [SerializeField]
        private TextMeshProUGUI metaCurrency2;

        /// <summary>
        /// Read-only access so callers can attach click listeners.
        /// </summary>
        public Button Button => button;

        public void SetMetaCurrency1(int value)
        {
            if (value > 0)
            {
                metaCurrency1.text = value.ToString();
            }

            metaCurrency1.transform.parent.gameObject.SetActive(value > 0);
        }

        public void SetMetaCurrency2(int value)
        {
            if (value > 0)
            {
                metaCurrency2.text = value.ToString();
            }

            metaCurrency2.transform.parent.gameObject.SetActive(value > 0);
        }
    }
}
