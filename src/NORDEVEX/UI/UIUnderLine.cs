/*
 * Sizes an underline to span a label and its value. On enable it waits one frame so layout and
 * text measurement can settle, then sets the line width from the value's rect width, the label's
 * preferred width and the offset, keeping the line's height. For example, a value width of 120, a
 * text width of 80 and an offset of 10 give 210.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace NORDEVEX.UI
{
    public class UIUnderLine : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] private TextMeshProUGUI value;
        [SerializeField] private RectTransform line;
        [SerializeField] private float offset;

        private void OnEnable()
        {
            StartCoroutine(SetWeightLine());
        }

        private IEnumerator SetWeightLine()
        {
            yield return null;
            RectTransform  _textRectTransform = value.GetComponent<RectTransform>();
            line.sizeDelta = new Vector2(_textRectTransform.rect.width+text.preferredWidth+offset, line.rect.height);
        }
    }
}
