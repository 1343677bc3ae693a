/*
 * Drives the booted game through Rewired's player 0 and the test input's mouse to check three
 * things: how the cursor manager moves between keyboard-and-mouse, keyboard-only and gamepad
 * modes; when it hides, shows and locks the system cursor; and how the cursor setter, a hero
 * action prompt and a hint bar follow those inputs. Press, MoveMouse and Step each change input
 * and then advance a frame, so every assertion reads the state that frame produced. Prompt and
 * hint-bar objects are built inside EngineLoop.Load, and their serialized fields are filled by
 * name through Set before any Show call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using NORDEVEX;
using NORDEVEX.UI;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using Xunit;

namespace Game.Tests
{
    public class ControllerCursorTests : EngineTest
    {
        /// <summary>
        /// Fetched from ReInput on each access, so every helper and test acts on player 0 as
        /// registered after boot.
        /// </summary>
        private static Player Player => ReInput.players.GetPlayer(0);

        /// <summary>The player uses a controller of this type and presses one of its buttons, for a frame.</summary>
        private static void Press(ControllerType type)
        {
            // UseController makes this type the last active one. The second test shows that this
            // alone switches the mode after a frame, so the press only adds real button input for
            // that frame.
            Player.controllers.UseController(type);
            Player.PressButton("EnterGate");
            Step();
        }

        private static void MoveMouse(float x)
        {
            // Only the x offset changes. The second test shows a 2-pixel move is ignored and a
            // 5-pixel one counts, so callers pass more than 2 to switch back to
            // keyboard-and-mouse.
            Input.MoveMouse(new Vector3(x, 0f, 0f));
            Step();
        }

        /// <summary>
        /// Each call makes a fresh 1x1 texture, so Assert.Same can tell cursor images and icon
        /// sprites apart by identity.
        /// </summary>
        private static Texture2D Texture() => new Texture2D(1, 1, TextureFormat.RGBA32, false);

        /// <summary>
        /// Resolves after boot so the test gets the manager the booted game put in the shared
        /// container; callers read GameControlState from it.
        /// </summary>
        private static ICursorManager BootToCursor()
        {
            AudioTests.BootGame();
            return CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
        }

        [Fact]
        public void PadButtonHidesTheCursorAfterItsDelayAndMovingTheMouseShowsItAgain()
        {
            var cursor = BootToCursor();
            Assert.Equal(ControlState.KeyBoardMouse, cursor.GameControlState);
            Assert.True(Cursor.visible);

            // Right after the pad press the mode is already Gamepad but the cursor is still shown,
            // because hiding waits for the delay.
            Press(ControllerType.Joystick);
            Assert.Equal(ControlState.Gamepad, cursor.GameControlState);
            Assert.True(Cursor.visible);
            Step(30); // the 0.5 s delay
            Assert.False(Cursor.visible);

            // A 3-pixel move is above the 2-pixel threshold, so it switches back and shows the
            // cursor in the same frame.
            MoveMouse(3f);
            Assert.Equal(ControlState.KeyBoardMouse, cursor.GameControlState);
            Assert.True(Cursor.visible);
        }

        [Fact]
        public void KeyboardAndPadSwitchTheModeAndAMouseMoveWithinTheDelayKeepsTheCursorShown()
        {
            var cursor = BootToCursor();

            Press(ControllerType.Keyboard);
            Assert.Equal(ControlState.KeyboardOnly, cursor.GameControlState);
            // Changing the active controller without any button press still changes the mode after
            // one frame.
            Player.controllers.UseController(ControllerType.Joystick);
            Step();
            Assert.Equal(ControlState.Gamepad, cursor.GameControlState);
            Player.controllers.UseController(ControllerType.Keyboard);
            Step();
            Assert.Equal(ControlState.KeyboardOnly, cursor.GameControlState);

            MoveMouse(2f); // not more than 2 pixels: no move
            Assert.Equal(ControlState.KeyboardOnly, cursor.GameControlState);
            // 5 pixels clears the threshold, so keyboard-only becomes keyboard-and-mouse.
            MoveMouse(5f);
            Assert.Equal(ControlState.KeyBoardMouse, cursor.GameControlState);
            for (int frame = 0; frame < 60; frame++) // past the hide delay begun by the key
            {
                Step();
                // Visibility is checked on every frame, not only at the end, so even a one-frame
                // hide inside the 60 frames would fail the test.
                Assert.True(Cursor.visible);
            }
        }

        [Fact]
        public void LockedControlStateHidesAndLocksTheCursorAtOnceAndIgnoresInputUntilUnlocked()
        {
            var cursor = BootToCursor();

            // Locking takes effect without a Step: visibility and lock mode both change within the
            // call.
            cursor.LockGameControlState(true);
            Assert.False(Cursor.visible);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            // While locked, both a pad press and a 10-pixel mouse move leave the mode at
            // keyboard-and-mouse and the cursor hidden.
            Press(ControllerType.Joystick);
            MoveMouse(10f);
            Assert.Equal(ControlState.KeyBoardMouse, cursor.GameControlState);
            Assert.False(Cursor.visible);

            cursor.LockGameControlState(false);
            Step();
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.False(Cursor.visible); // the mouse moved while locked does not count
            // Only a move made after unlocking counts; 20 pixels clears the threshold and shows
            // the cursor again.
            MoveMouse(20f);
            Assert.True(Cursor.visible);
        }

        [Fact]
        public void CursorImageFollowsTheScreensRequestsExceptWhileLocked()
        {
            AudioTests.BootGame();
            // Uses the CursorSetter that boot placed and swaps its three textures for fresh ones,
            // so each expected image is known by reference.
            var setter = UnityEngine.Object.FindObjectOfType<CursorSetter>();
            var arrow = Texture();
            var hand = Texture();
            var grab = Texture();
            Set(setter, "defaultCursor", arrow);
            Set(setter, "handCursor", hand);
            Set(setter, "handGrabCursor", grab);
            // Requests go through the manager interface, and the assertions read what reached
            // Cursor.Texture.
            var cursors = CoreLifetimeScope.SharedContainer.Resolve<ICursorSetterManager>();

            // A PointerItem request is answered with the hand texture.
            cursors.SetCursor(CursorState.PointerItem);
            Assert.Same(hand, Cursor.Texture);
            // While locked, the default and hand-grab requests are both dropped, and the hand
            // texture stays.
            cursors.LockCursor();
            cursors.SetCursorDefault();
            cursors.SetCursorHandGrab();
            Assert.Same(hand, Cursor.Texture);
            // After unlocking, requests apply again, and Pointer maps to the default arrow.
            cursors.UnlockCursor();
            cursors.SetCursorHandGrab();
            Assert.Same(grab, Cursor.Texture);
            cursors.SetCursor(CursorState.Pointer);
            Assert.Same(arrow, Cursor.Texture);
        }

        [Theory]
        [InlineData("4d0d2a1e-0000-0000-0000-504944564944", "PS")]
        [InlineData("12345678-0000-0000-0000-000000000000", "Xbox")]
        public void ActionPromptShowsTheIconOfTheLastUsedControllersButtonMap(string padHardware, string padIcon)
        {
            AudioTests.BootGame();
            // One distinct sprite per icon slot, keyed by the names the InlineData rows pass as
            // padIcon.
            var icons = new Dictionary<string, Sprite>();
            foreach (var name in new[] { "Keyboard", "Xbox", "PS" })
            {
                icons[name] = Sprite.Create(Texture(), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
            }
            // Only the first row's device GUID is listed as compatible with this
            // ControllerMapType.PS map. The second row's GUID matches no map, so its expected icon
            // is the prompt's other pad sprite.
            var psMap = ScriptableObject.CreateInstance<ControllerMap>();
            psMap.controllerMapType = ControllerMapType.PS;
            psMap.compatibleDevices = new List<string> { "4d0d2a1e-0000-0000-0000-504944564944" };
            UIHeroAction prompt = null;
            Image icon = null;
            EngineLoop.Load(() =>
            {
                // Replaces the ControllerMapManager's map list with just this map, so device
                // lookup sees no other maps.
                Set(UnityEngine.Object.FindObjectOfType<ControllerMapManager>(), "controllerMaps", new List<ControllerMap> { psMap });
                // The icon Image is a child of the prompt and is also set as its currentIcon, so
                // icon.sprite shows what the prompt picked.
                var promptObject = new GameObject("Hero Action Prompt");
                icon = new GameObject("Icon").AddComponent<Image>();
                icon.transform.SetParent(promptObject.transform);
                prompt = promptObject.AddComponent<UIHeroAction>();
                Set(prompt, "currentIcon", icon);
                Set(prompt, "currentCanvasGroup", promptObject.AddComponent<CanvasGroup>());
                Set(prompt, "text", new GameObject("Text").AddComponent<TextMeshProUGUI>());
                Set(prompt, "iconKeyboard", icons["Keyboard"]);
                Set(prompt, "iconXbox", icons["Xbox"]);
                Set(prompt, "iconPS", icons["PS"]);
            });

            // Shown before any pad has been used, the prompt starts on the keyboard icon.
            prompt.Show(false, HeroActions.Monolith);
            Assert.Same(icons["Keyboard"], icon.sprite);

            // The hardware Guid decides which map, if any, matches. The icon changes after one
            // Step with no new Show call.
            Player.controllers.UseController(ControllerType.Joystick, new Guid(padHardware));
            Step();
            Assert.Same(icons[padIcon], icon.sprite);

            // Going back to the keyboard restores the keyboard icon in the same way, one frame
            // later.
            Player.controllers.UseController(ControllerType.Keyboard);
            Step();
            Assert.Same(icons["Keyboard"], icon.sprite);
        }
        /// <summary>A prompt prefab: its label (localised) and two images.</summary>
        private static UIButtonController PromptPrefab(string name)
        {
            // The label carries a Localize component, so its text is expected to come from a
            // localisation term. The two Image children receive a button's sprites in order.
            var prompt = EngineLoop.Prefab(name).AddComponent<UIButtonController>();
            var label = new GameObject("Label").AddComponent<TextMeshProUGUI>();
            label.gameObject.AddComponent<Localize>();
            label.transform.SetParent(prompt.transform);
            Set(prompt, "textUIButton", label);
            for (int i = 0; i < 2; i++)
            {
                new GameObject("Image " + i).AddComponent<Image>().transform.SetParent(prompt.transform);
            }
            return prompt;
        }

        private static UIControllerTypeButton Button(TypeUIControllerButton type, params Sprite[] sprites)
        {
            // Each sprite gets a red colour style, which the hint-bar test checks is applied to
            // the images.
            var button = new UIControllerTypeButton { type = type };
            button.sprites.AddRange(sprites.Select(sprite => new SpriteButton { sprite = sprite, colorStyle = Color.red }));
            return button;
        }

        [Fact]
        public void HintBarShowsAPromptPerButtonWithItsImagesAndLabelAndTheLockPromptsInTheirOwnRow()
        {
            // Registers English texts for the X and Switch term names, the labels the test expects
            // on those two prompts.
            var terms = new LanguageSourceData();
            terms.languages.Add("English");
            terms.terms.Add(new TermData { Term = "UI_Controller_Button_X", Languages = new[] { "Drop" } });
            terms.terms.Add(new TermData { Term = "UI_Controller_Button_Switch", Languages = new[] { "Switch" } });
            LocalizationManager.AddSource(terms);
            var a = Sprite.Create(Texture(), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
            var b = Sprite.Create(Texture(), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
            UIController bar = null;
            Transform lockRow = null;
            EngineLoop.Load(() =>
            {
                // The lock row is a separate transform, not a child of the bar, so lock prompts
                // and bar prompts are counted apart.
                bar = new GameObject("Hint Bar").AddComponent<UIController>();
                lockRow = new GameObject("Lock Row").transform;
                // One prefab per role: ordinary prompts, the Switch prompt and navigation. The
                // distinct names let the test tell which prefab a child came from.
                Set(bar, "uiButtonControllerPrefab", PromptPrefab("Prompt"));
                Set(bar, "switchPrefab", PromptPrefab("Switch Prompt"));
                Set(bar, "navigativePrefab", PromptPrefab("Navigation Prompt"));
                Set(bar, "lockAndUnlockTransform", lockRow);
            });

            // Four buttons go in. Only X and Switch become children of the bar, in that order;
            // Navigative adds no child there, and Lock adds one child to the lock row.
            bar.Show(new List<UIControllerTypeButton>
            {
                Button(TypeUIControllerButton.X, a, b),
                Button(TypeUIControllerButton.Switch, b, a),
                Button(TypeUIControllerButton.Navigative, a, b),
                Button(TypeUIControllerButton.Lock, a, b)
            });

            var prompts = bar.transform.Cast<Transform>().ToList();
            Assert.Equal(2, prompts.Count);
            Assert.Equal("Drop", prompts[0].GetComponentInChildren<TextMeshProUGUI>().text);
            // The two sprites reach the two child images in the order given: a, then b.
            Assert.Equal(new[] { a, b }, prompts[0].GetComponentsInChildren<Image>().Select(image => image.sprite));
            Assert.All(prompts[0].GetComponentsInChildren<Image>(), image => Assert.Equal(Color.red, image.color));
            // An instantiated child keeps the prefab name as a prefix, so the name shows the
            // Switch prefab was used.
            Assert.StartsWith("Switch Prompt", prompts[1].name);
            Assert.Equal("Switch", prompts[1].GetComponentInChildren<TextMeshProUGUI>().text);
            Assert.Equal(1, lockRow.childCount);

            // Showing a shorter list replaces the old prompts. The counts are read after a Step,
            // by which time the earlier prompts appear under neither parent.
            bar.Show(new List<UIControllerTypeButton> { Button(TypeUIControllerButton.X, a, b) });
            Step();
            Assert.Equal(1, bar.transform.childCount);
            Assert.Equal(0, lockRow.childCount);
        }
    }
}
