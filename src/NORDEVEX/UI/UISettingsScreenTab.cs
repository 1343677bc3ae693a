/*
 * One tab of the settings screen, with a label, a header image and a content viewport. ShowTab
 * makes it the active tab: it uses the enabled color, shows the viewport, turns off the custom
 * highlight and item sound, and either snaps or tweens the font size and image alpha. HideTab and
 * HideTabTween reverse that, instantly or animated, and skip tabs already hidden. SwitchTab hands
 * this tab's ID to the settings controller, which is resolved in Start.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using UMG = UnityEngine.UI;


namespace NORDEVEX.UI
{
    public class UISettingsScreenTab : MonoBehaviour
    {
        public RectTransform ContentRectTransform
        {
            get { return contentRectTransform; }
        }

        public ScrollRect ScrollRect
        {
            get { return _scrollRect; }
        }

        [SerializeField] private UISettingScreenTabID tabID;
        [SerializeField] private GameObject viewport;

        [SerializeField] private TMP_Text text;

        [HeaderAttribute("Color Text")]
        [SerializeField] private Color colorEnable = new Color(0.4901f, 0.4078f, 0.3294f, 1f);
        [SerializeField] private Color colorDisable = new Color(0.4901f, 0.4078f, 0.3294f, 1f);

        [HeaderAttribute("Font Text")]
        [SerializeField] private float fontEnable = 80;
        [SerializeField] private float fontDisable = 60;

        [SerializeField] private UnityEngine.UI.Image image;
        [SerializeField] private global::CustomHighlight _customHighlight;
        [HeaderAttribute("Tween")]
        [SerializeField] private float duration = 0.15f;
        [SerializeField] private UIItemSFX _uiItemSfx;

        [SerializeField] private RectTransform contentRectTransform;

        [SerializeField] private UMG.ScrollRect _scrollRect;
        [SerializeField] private Ease _ease;
        private bool isDestroying;
        private IUISettingsController _controller;

        void Start()
        {
            _controller = NORDEVEX.CoreLifetimeScope.SharedContainer.Resolve<IUISettingsController>();
        }

        public void ShowTab(bool useTween)
        {
            text.color = colorEnable;
            viewport.SetActive(true);
            _customHighlight.UpdateHighlight(false);
            // The custom highlight and the item sound component are switched off while the tab is
            // shown and back on when it is hidden.
            _uiItemSfx.enabled = false;

            if (useTween)
            {
                TweenSwitchTab(fontDisable, fontEnable, 1f);
            }
            else
            {
                image.color = new
                Vector4(1f, 1f, 1f, 1f);
                text.fontSize = fontEnable;
            }
        }

        public void HideTab()
        {
            // An already hidden tab is left as it is, so repeated hides do not reset its font or
            // image.
            if (!viewport.activeSelf)
                return;

            text.color = colorDisable;
            image.color = new Vector4(1f, 1f, 1f, 0f);
            viewport.SetActive(false);
            _customHighlight.UpdateHighlight(true);
            _uiItemSfx.enabled = true;

            text.fontSize = fontDisable;
        }

        public void HideTabTween()
        {
            if (!viewport.activeSelf)
                return;

            text.color = colorDisable;
            viewport.SetActive(false);
            _customHighlight.UpdateHighlight(true);
            _uiItemSfx.enabled = true;
            TweenSwitchTab(fontEnable, fontDisable, 0f);
        }

        /// <summary>
        /// Always requests the tweened switch, passing true to the controller.
        /// </summary>
        public void SwitchTab()
        {
            _controller.SwitchTab(tabID, true);
        }

        /// <summary>
        /// The font tween always starts from startFontText whatever the current size, and the image
        /// fades from its current alpha at the same time. For example, showing a tab goes from 60
        /// to 80 while the alpha goes to 1 over 0.15 s. SetUpdate(true) lets it run while time is
        /// paused.
        /// </summary>
        private void TweenSwitchTab(float startFontText, float endFontText, float endFadeImage)
        {
            Sequence seq = DOTween.Sequence();
            seq.Append(DOTween.To(() => startFontText, value => text.fontSize = value, endFontText, duration).SetEase(_ease));
            seq.Join(image.DOFade(endFadeImage, duration).SetEase(_ease));
            seq.SetUpdate(true);
        }
    }
}
