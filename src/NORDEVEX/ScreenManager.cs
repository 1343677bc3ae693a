/*
 * Shows one UI screen from a serialized list by its ScreenID and hides the others, opening the
 * main menu screen in Start.
 */
using System.Collections.Generic;
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    public class ScreenManager : MonoBehaviour
    {
        [SerializeField]
        private List<UIScreenBase> screenList;

        [SerializeField]
        private UIMainMenuScreen _mainMenuScreen;

        private void Awake()
        {
            
        }
        private void Start()
        {
            ShowScreen(ScreenID.MainMenu);
        }

        #region Public Methods
        /// <summary>
        /// Every screen whose ID matches is shown and every other screen is hidden. An ID that no
        /// screen has hides them all.
        /// </summary>
        public void ShowScreen(ScreenID screenID)
        {
            screenList.ForEach(x =>
            {
                if(x.ScreenID != screenID)
                {
                    x.Hide();
                }
                else
                {
                    x.Show();
                }
            });
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The excepted screen is left as it is, neither shown nor hidden.
        /// </summary>
        private void HideAllScreens(ScreenID exceptionScreenID)
        {
            screenList.ForEach(x =>
            {
                if (x.ScreenID != exceptionScreenID)
                {
                    x.Hide();
                }
            });
        }
        #endregion
    }
}
