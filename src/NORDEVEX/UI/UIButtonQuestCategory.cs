/*
 * Exposes the serialized quest category, cast to int, as this button's Type.
 */
using UnityEngine;

namespace NORDEVEX.UI
{
    public class UIButtonQuestCategory : UIButtonTypeItemList
    {
        [SerializeField] private UIQuestCategory questCategory;

        public override int Type => (int)questCategory;
    }
}
