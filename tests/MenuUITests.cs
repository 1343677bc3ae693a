/*
 * Builds menu widgets in code and checks what they show: page numbers and arrow states, a disabled
 * button's overlay and text colour, a toggle group reporting the chosen axis, a price label hidden
 * at zero, and a canvas scaler adjusted for a taller screen. Each test creates its UI inside
 * EngineLoop.Load with the UI helper and wires private fields with Set. It then calls the public
 * member under test and reads the widgets back.
 */
using System.Collections.Generic;
using NORDEVEX;
using NORDEVEX.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class MenuUITests : EngineTest
    {
        [Fact]
        public void PageShowsOneBasedNumbersAndDisablesTheArrowAtEachEnd()
        {
            UIPage page = null;
            Button left = null, right = null;
            TextMeshProUGUI max = null, current = null;
            EngineLoop.Load(() =>
            {
                page = UI<UIPage>("Page");
                left = UI<Button>("Left", page.transform);
                right = UI<Button>("Right", page.transform);
                max = UI<TextMeshProUGUI>("Max", page.transform);
                current = UI<TextMeshProUGUI>("Current", page.transform);
                Set(page, "btnLeft", left);
                Set(page, "btnRight", right);
                Set(page, "maxNumberPage", max);
                Set(page, "currentNumberPage", current);
            });

            // The page index is zero-based but shown one-based: index 0 of 3 shows "1", and the
            // left arrow is off on the first page.
            page.SetupUI(0, 3);
            Assert.Equal("3", max.text);
            Assert.Equal("1", current.text);
            Assert.False(left.interactable);
            Assert.True(right.interactable);

            // Index 2 of 3 is the last page, shown as "3", and there only the right arrow is off.
            page.UpdateCurrentNumberPage(2, 3);
            Assert.Equal("3", current.text);
            Assert.True(left.interactable);
            Assert.False(right.interactable);
        }

        [Fact]
        public void DisabledUberButtonShowsItsOverlayAndDisabledTextColour()
        {
            UberButton uber = null;
            Image overlay = null;
            EngineLoop.Load(() =>
            {
                uber = UI<UberButton>("Uber");
                var button = uber.gameObject.AddComponent<Button>();
                var text = UI<TextMeshProUGUI>("Label", uber.transform);
                overlay = UI<Image>("Overlay", uber.transform);
                Set(uber, "button", button);
                Set(uber, "text", text);
                Set(uber, "interactableOverlayImage", overlay);
                uber.useInteractableOverlayImage = true;
                uber.enableTextColorChange = true;
                uber.textColorNormal = Color.white;
                uber.textColorDisabled = Color.gray;
            });

            // Turning it off is expected to disable the Button, show the overlay and switch to the
            // disabled text colour; turning it back on reverses all three.
            uber.IsInteractable = false;

            Assert.False(uber.IsInteractable);
            Assert.False(uber.Button.interactable);
            Assert.True(overlay.gameObject.activeSelf);
            Assert.Equal(Color.gray, uber.Text.color);

            uber.IsInteractable = true;

            Assert.True(uber.IsInteractable);
            Assert.False(overlay.gameObject.activeSelf);
            Assert.Equal(Color.white, uber.Text.color);
        }

        [Fact]
        public void RadioButtonsReportTheAxisOfTheToggleTurnedOn()
        {
            RadioButtons radio = null;
            var toggles = new List<Toggle>();
            EngineLoop.Load(() =>
            {
                radio = UI<RadioButtons>("Axis");
                foreach (var name in new[] { "X", "Y", "Z" })
                {
                    var toggle = UI<Toggle>(name, radio.transform);
                    // m_Group is the toggle's own group field, so each toggle gets the
                    // RadioButtons component as its group.
                    Set(toggle, "m_Group", radio);
                    toggles.Add(toggle);
                }
            });
            // One frame passes before subscribing, so only changes made after loading are
            // reported.
            Step();
            var reported = new List<TypeAxis>();
            radio.OnToggleChange += axis => reported.Add(axis);

            // Turning Z on is expected to report Z once and leave X and Y off.
            toggles[2].isOn = true;

            Assert.Equal(new[] { TypeAxis.Z }, reported);
            Assert.False(toggles[0].isOn);
            Assert.False(toggles[1].isOn);

            // Turning Y on reports Y next and turns Z off, so only the toggle turned on is
            // reported, not the one turned off.
            toggles[1].isOn = true;

            Assert.Equal(new[] { TypeAxis.Z, TypeAxis.Y }, reported);
            Assert.False(toggles[2].isOn);
        }

        [Fact]
        public void RoundButtonHidesAPriceLabelOfZero()
        {
            ArmoryItemRoundButton round = null;
            TextMeshProUGUI first = null, second = null;
            EngineLoop.Load(() =>
            {
                round = UI<ArmoryItemRoundButton>("Round");
                // Each amount text sits under its currency image, and that image, the text's
                // parent, is what gets hidden.
                first = UI<TextMeshProUGUI>("Amount", UI<Image>("Currency1", round.transform).transform);
                second = UI<TextMeshProUGUI>("Amount", UI<Image>("Currency2", round.transform).transform);
                Set(round, "metaCurrency1", first);
                Set(round, "metaCurrency2", second);
            });

            round.SetMetaCurrency1(250);
            round.SetMetaCurrency2(0);

            Assert.Equal("250", first.text);
            Assert.True(first.transform.parent.gameObject.activeSelf);
            Assert.False(second.transform.parent.gameObject.activeSelf);
        }

        [Fact]
        public void BlackLineFixRaisesTheReferenceHeightForTallerScreens()
        {
            // 1920 by 1200 is a 16:10 screen, taller than 16:9.
            Screen.SetResolution(1920, 1200, true);
            try
            {
                CanvasScaler scaler = null;
                RectTransform bar = null;
                EngineLoop.Load(() =>
                {
                    scaler = UI<CanvasScaler>("Canvas");
                    var fix = UI<BlacklineFix>("Bar", scaler.transform);
                    bar = (RectTransform)fix.transform;
                });
                Step();

                // The reference height follows the screen ratio, 3840 × 1200 / 1920 = 2400, and
                // the bar takes that same height.
                Assert.Equal(new Vector2(3840f, 2400f), scaler.referenceResolution);
                Assert.Equal(new Vector2(0f, 2400f), bar.sizeDelta);
            }
            finally
            {
                // Restores a 1920 by 1080 screen so later tests do not run at 16:10.
                Screen.SetResolution(1920, 1080, true);
            }
        }
    }
}
