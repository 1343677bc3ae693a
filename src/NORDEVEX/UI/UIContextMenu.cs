/*
 * Shows the item context menu as a list of UIButtonContextMenu instances built from UIButon
 * descriptions. BuildContents clears the old buttons and instantiates one per description under
 * contextTransform, all with the same price. The first instance to wake becomes the static
 * Instance, which buttons call on hover, so only the most recently hovered button stays
 * highlighted through its CustomHighlight. UpdateInteractableListButtons enables or disables the
 * whole list at once.
 */
using System.Collections.Generic;
using NORDEVEX;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VContainer;
namespace NORDEVEX.UI
{
    public class UIContextMenu : UIBehaviour
    {
        #region Editor
        [SerializeField] private UIButtonContextMenu buttonPrefab;
        [SerializeField] private RectTransform contextTransform;
        [SerializeField] private VerticalLayoutGroup verticalLayoutGroup;
        #endregion

        /// <summary>
        /// Holds the buttons in the order BuildContents created them.
        /// </summary>
        private List<UIButtonContextMenu> _listButtons = new List<UIButtonContextMenu>();

        public static UIContextMenu Instance;

        private UIButtonContextMenu currentSelectedButton;
        private IShopItem3DProvider _shopItem3DProvider;

        public List<UIButtonContextMenu> ListBtn => _listButtons;

        protected override void Awake()
        {
            // Later instances leave Instance unchanged.
            if (Instance == null)
            {
                Instance = this;
            }
        }

        protected override void OnEnable()
        {
        }

        protected override void OnDisable()
        {
        }

        public void Hide()
        {
            // The shop 3D provider is resolved lazily on the first Hide or Show.
            gameObject.SetActive(false);

            if (_shopItem3DProvider == null)
            {
                _shopItem3DProvider = NORDEVEX.CoreLifetimeScope.SharedContainer.Resolve<IShopItem3DProvider>();
            }
        }

        public void ShowContextMenu()
        {
            // Showing a menu that is already active does nothing.
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
                if (_shopItem3DProvider == null)
                {
                    _shopItem3DProvider = NORDEVEX.CoreLifetimeScope.SharedContainer.Resolve<IShopItem3DProvider>();
                }
            }
        }

        public void CleanUp()
        {
            // Destroy takes effect at the end of the frame, so destroying children inside this
            // loop does not disturb it.
            foreach (Transform child in transform)
            {
                // Children whose LayoutElement ignores layout are kept; every other direct child
                // of this object is destroyed.
                if (!(child.gameObject.GetComponent<LayoutElement>() != null && child.gameObject.GetComponent<LayoutElement>().ignoreLayout))
                {
                    Destroy(child.gameObject);
                }
            }
            // The list and the selection are cleared right away, even though the objects only go
            // away at the end of the frame.
            _listButtons.Clear();
            currentSelectedButton = null;
        }

        public void BuildContents(List<UIButon> listButtons, int sellPrice)
        {
            CleanUp();
            foreach (UIButon uiButon in listButtons)
            {
                UIButtonContextMenu uiButtonContextMenu = Instantiate(buttonPrefab, contextTransform);
                // Every button gets the same price.
                uiButtonContextMenu.InitButton(uiButon, sellPrice);
                _listButtons.Add(uiButtonContextMenu);
            }
        }

        public void SetButtonSelected(UIButtonContextMenu btnSelected)
        {
            // Unity's bool conversion is false for a destroyed button, so a stale selection is
            // skipped.
            if (currentSelectedButton)
            {
                HighlightButton(currentSelectedButton, false);
            }
            currentSelectedButton = btnSelected;
            HighlightButton(currentSelectedButton, true);
        }

        private void HighlightButton(UIButtonContextMenu button, bool isHighlight)
        {
             // Each button needs a CustomHighlight component; the GetComponent result is not
             // checked.
             button.GetComponent<CustomHighlight>().UpdateHighlightController(isHighlight);
        }

        public void UpdateInteractableListButtons(bool isInteractable)
        {
            if (_listButtons.Count > 0)
            {
                foreach (UIButtonContextMenu uiButtonContextMenu in _listButtons)
                {
                    uiButtonContextMenu.GetComponent<UnityEngine.UI.Button>().interactable = isInteractable;
                    // Disabling also removes highlights, but currentSelectedButton is kept.
                    if (!isInteractable)
                    {
                        HighlightButton(uiButtonContextMenu, isInteractable);
                    };
                }
            }
        }
    }
}
