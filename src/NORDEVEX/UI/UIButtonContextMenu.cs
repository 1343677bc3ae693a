/*
 * Drives one button in the item context menu. InitButton wires a UIButon's callback into OnClick
 * and writes the button's localized label, adding a price for buy and search buttons. Clicks reach
 * OnClick through EmitOnClick. Hovering with mouse and keyboard makes UIContextMenu.Instance
 * highlight the button.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using VContainer;
using NORDEVEX;

namespace NORDEVEX.UI
{
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    [RequireComponent(typeof(Button))]
    public class UIButtonContextMenu : MonoBehaviour, IPointerEnterHandler
    {

        #region UnityEditor

        [SerializeField] private Button btnClick;
        #endregion

        public CallbackFun OnClick;
        private ICursorManager _cursorManager;
        private ICharacterStatProvider _characterStatProvider;
        /// <summary>
        /// When the menu instantiates and initializes a button in the same frame, Start runs after
        /// InitButton, so InitButton resolves the stat provider itself.
        /// </summary>
        private void Start()
        {
            _cursorManager = NORDEVEX.CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _characterStatProvider = NORDEVEX.CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            btnClick.onClick.AddListener(() => EmitOnClick());
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // In any other control state, hover is ignored.
            if (_cursorManager.GameControlState != ControlState.MouseAndKeyboard) return;
            UIContextMenu.Instance.SetButtonSelected(this);
        }

        public void EmitOnClick()
        {
            OnClick?.Invoke();
        }
        public void InitButton(UIButon uiButon, int priceWP)
        {
            // Each call adds another callback with +=; none are ever removed.
            OnClick += uiButon.callbackFun;

            string term = I2TermsUtility.GetTermButtonContextMenu(uiButon.text);
            string text = LocalizationManager.GetTermTranslation(term);
            // The label has to sit on the third child (index 2), which also needs a Localize
            // component.
            TextMeshProUGUI txt = this.transform.GetChild(2).GetComponent<TextMeshProUGUI>();
            txt.GetComponent<Localize>().SetTerm(term);

            if (_characterStatProvider == null)
            {
                _characterStatProvider = NORDEVEX.CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            }

            // Example: priceWP 30 shows "30hp" when HP can pay for items and "30g" otherwise,
            // colored yellow.
            string sPrice = (_characterStatProvider.CanPayHpToBuyItem) ? string.Format("{0}hp", priceWP) : string.Format("{0}g", priceWP);
            string token = "<color=#" + RGUtility.ColorToHex(Color.yellow) + ">" + sPrice + "</color>";
            
            // Buttons start disabled; UIContextMenu.UpdateInteractableListButtons is what turns
            // them on.
            btnClick.interactable = false;
            
            if (txt)
            {
                // Only Search and Buy buttons show the price, as the label followed by "
                // (+price)".
                if (uiButon.style == UIButtonStyle.Search || uiButon.style == UIButtonStyle.Buy)
                {
                    txt.text = text + " (+" + token + ")";
                } else
                {
                    txt.text = text;
                }
            }
        }


    }




}
