/*
 * Button wrapper that, when clicked, passes its stored grid expansion position to the OnClick
 * subscribers; a click with no subscriber does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    [RequireComponent(typeof(Button))]
    public class UIInventoryExpansionButton : MonoBehaviour
    {
        [SerializeField] Button btnClick;
        public Vector2Int ExpansionPosition { get; set; }
        public Action<Vector2Int> OnClick;

        void Start()
        {
            btnClick.onClick.AddListener(() =>
            {
                OnClick?.Invoke(ExpansionPosition);
            });
        }
    }
}
