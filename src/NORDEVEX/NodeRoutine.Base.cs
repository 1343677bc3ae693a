using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A stage or consumable effect asset: Do applies it with the amount its entry carries
    /// (ParameterizedRoutine.value). i2Key names its "ROUTINE_" description terms, whose "{0}"
    /// takes the amount.
    /// </summary>
    public abstract class NodeRoutine : ScriptableObject
    {
        public string i2Key;

        public abstract void Do(float t);

        /// <summary>
        /// The amount as the description shows it, e.g. 2.5 shows "2.5".
        /// </summary>
        public virtual string FormatDescriptionValue(float val)
        {
            return val.ToString("0.##");
        }

        /// <summary>
        /// The untranslated text, used as the fallback of the translated terms.
        /// </summary>
        public virtual string Description(ParameterizedRoutine parameterizedRoutine)
        {
            return i2Key + " " + FormatDescriptionValue(parameterizedRoutine.value);
        }

        /// <summary>
        /// The singular text, or the plural one when given and the shown amount is not 1, with
        /// "{0}" replaced by the amount.
        /// </summary>
        public virtual string Description(ParameterizedRoutine parameterizedRoutine, string singular, string plural)
        {
            string amount = FormatDescriptionValue(parameterizedRoutine.value);
            string text = (plural != null && amount != "1") ? plural : singular;
            return (text ?? string.Empty).Replace("{0}", amount);
        }
    }
}
