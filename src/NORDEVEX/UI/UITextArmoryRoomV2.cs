/*
 * Shows a translated text panel with an optional fade-in and remembers the term key, so the same
 * text can be shown again when the game unpauses. isShowing, text, currentCanvasGroup,
 * durationTween and easeTween come from UIHeroAction.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using NORDEVEX;
using System;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class UITextArmoryRoomV2 : UIHeroAction
    {
        string currentKey = "";
        public bool IsShowing => isShowing;
        protected override void Awake()
        {
            base.Awake();
            currentKey = "";
        }


        protected override void OnUnPauseGame()
        {
            // Only reshows text that was showing with a key. Because Show returns early while the
            // object is active, this only takes effect if the object was deactivated while
            // isShowing stayed true.
            if(isShowing == false) return;
            if(currentKey == "") return;
            Show(true, currentKey);
        }

        public void Show(bool useAnimation ,string key)
        {
            // An already active panel keeps its current text. A different key is ignored until the
            // panel has been hidden.
            if(gameObject.activeSelf == true) return;
            gameObject.SetActive(true);
            currentKey = key;
            text.text = TranslationUtil.GetTermTranslationSafe(key);
            isShowing = true;
            if (useAnimation)
            {
                currentCanvasGroup.DOFade(1f, durationTween).SetEase(easeTween);
            }
            else
            {
                currentCanvasGroup.alpha = 1f;
            }
        }

        public override void HideAnimation(Action callback = null)
        {
            // State resets only when the fade-out completes. If the object is already inactive,
            // nothing happens and the callback is never invoked.
            if (gameObject.activeSelf)
                currentCanvasGroup.DOFade(0f, durationTween).SetEase(easeTween).OnComplete(() =>
                {
                    gameObject.SetActive(false);
                    isShowing = false;
                    currentKey = "";
                    callback?.Invoke();
                });
        }


    }
}
