// Stand-in for I2.Loc.Localize (I2 Localization): writes its term's translation into the text on its object, again at each language change.
using TMPro;
using UnityEngine;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        [SerializeField] private string _term;

        public void SetTerm(string primary)
        {
            _term = primary;
            OnLocalize();
        }

        private void OnEnable()
        {
            LocalizationManager.LanguageChanged += OnLocalize;
            OnLocalize();
        }

        private void OnDisable() => LocalizationManager.LanguageChanged -= OnLocalize;

        /// <summary>A term that no source has leaves the text as it is.</summary>
        private void OnLocalize()
        {
            var translation = LocalizationManager.GetTermTranslation(_term);
            var text = GetComponent<TMP_Text>();
            if (translation != null && text)
            {
                text.text = translation;
            }
        }
    }
}
