/*
 * Drives the start scene from boot to the main menu and through its options, credits and start. It
 * does this either by typed input lines passed to Play or by acting directly on the Rewired player
 * 0, pressing buttons, setting axes and invoking button clicks, then stepping frames so the menus
 * settle. Each test reads the result back from the screen's text dump, PlayerPrefs, the game
 * managers or the scene's components, and checks that Errors is empty. Boot, or its typed wait of
 * 300 frames, comes first, because the menu's buttons and settings only exist once the main menu
 * is up.
 */
using System.Collections.Generic;
using System.Linq;
using GameStart;
using NORDEVEX;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using Rewired;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class StartTests : TypedStartTest
    {
        /// <summary>Boots the game through the start to its main menu.</summary>
        private void Boot() => Play("wait 300");

        /// <summary>
        /// Presses the action on player 0, then runs frames so the UI reacts; the default is ten
        /// frames.
        /// </summary>
        private static void Press(string action, int frames = 10)
        {
            ReInput.players.GetPlayer(0).PressButton(action);
            Step(frames);
        }

        /// <summary>
        /// Single throws unless exactly one main screen button of that type is in the scene, so
        /// this only works while the main menu is shown.
        /// </summary>
        private static Button MenuButton(UIMainScreenButtonType type) =>
            Object.FindObjectsOfType<UIMainScreenButton>().Single(b => b.ButtonType == type).GetComponent<Button>();

        /// <summary>
        /// FindObjectsOfType skips inactive objects, so only the rows of the shown tab appear.
        /// Ordinal sorting fixes the order of the asserted arrays: "DPS" comes before "Damage
        /// Numbers" because uppercase letters sort before lowercase.
        /// </summary>
        private static string[] ShownSettingsRows() =>
            Object.FindObjectsOfType<UISettingScreenSelectable>().Select(row => row.name).OrderBy(name => name, System.StringComparer.Ordinal).ToArray();

        /// <summary>Holds a direction on the gamepad for one frame, then lets the menu settle.</summary>
        private static void Move(string axis, float value)
        {
            ReInput.players.GetPlayer(0).SetAxis(axis, value);
            Step(10);
        }

        [Fact]
        public void TypedLinesOpenTheOptionsStepARowAndGoBackAndTheSettingIsSaved()
        {
            // One frame of down on the left stick, then nine idle frames, so each copy moves the
            // focus by one step.
            string down = "hold Left\\ Vertical -1 1\nwait 9\n";
            // Boot, switch to the gamepad, step down once and select to open the options, step
            // down five rows to brightness, push right once, dump the screen, then press Back and
            // dump again.
            string shown = Play("wait 300\nuse joystick\n" + down + "press Select 10\n" + string.Concat(Enumerable.Repeat(down, 5))
                + "hold Left Horizontal 1 1\nwait 9\nscreen\npress Back 30\nscreen\n");

            // The version label appears in each dump, so the first part carries the options screen
            // and the second the screen after Back.
            var screens = shown.Split("Version: Build v1.0");
            // Carriage returns are stripped so the two-line match holds on either line ending.
            Assert.Contains("Name: Brightness\nValue: 1%", screens[0].Replace("\r", ""));
            Assert.Contains("Label: GRAPHICS", screens[0]);
            Assert.DoesNotContain("Name: Brightness", screens[1]);
            Assert.Contains("Label: Options", screens[1]);
            // 1% of the brightness row's range of 2.
            Assert.Equal(0.02f, PlayerPrefs.GetFloat("Brightness"), 4);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ATypedClickOnTheCreditsButtonShowsTheManifestsRoleAndMemberAndBackHidesThem()
        {
            string credits = Play("wait 300\nuse joystick\nclick Credits\\ Button\nwait 60\nscreen\n");
            string back = Play("press Back 60\nscreen\n");

            // The start's language source has no terms: the role's heading reads as a missing term.
            Assert.Contains("Credits Heading(Clone): [PROGRAMMING]", credits);
            Assert.Contains("Credits Name(Clone): NORDEVEX", credits);
            Assert.DoesNotContain("Credits", back);
            Assert.Contains("Label: Start", back);
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheStartBootsTheGameToTheMainMenuWithNothingThrown()
        {
            Boot();

            Assert.Empty(Errors);
            Assert.Equal(MasterGameState.MenuStart, TAGameManager.Instance.CurrentMasterGameState);
            Assert.True(Object.FindObjectOfType<MainMenuManager>().IsShowMainMenu);
            // The loading screen of the first scene removes itself once the game scene is ready.
            Assert.Null(Object.FindObjectOfType<UILoadingScreen>());
            // Booting must not raise the quit flag; the menu test shows it turns true only on
            // Exit.
            Assert.False(EngineLoop.QuitRequested);
        }

        [Fact]
        public void TheMenuOpensEachSettingsTabAndQuitsWithNothingLogged()
        {
            Boot();
            var menu = Object.FindObjectOfType<UIMainMenuScreen>();
            // Passing true includes the inactive settings panel, which is hidden until Options is
            // clicked.
            var settings = Object.FindObjectOfType<UISettings>(true);

            // Invoking onClick directly bypasses input; the ten frames that follow let the panel
            // open.
            MenuButton(UIMainScreenButtonType.Options).onClick.Invoke();
            Step(10);
            Assert.True(settings.IsShown());
            var graphics = new[] { "Brightness", "Frame Rate Cap", "Quality", "Resolution", "Screen Mode", "VSync" };
            Assert.Equal(graphics, ShownSettingsRows());
            // Each Switch Right moves one tab over, first to the music and sound rows, then to the
            // gameplay rows.
            Press("Switch Right");
            Assert.Equal(new[] { "Music", "Sound" }, ShownSettingsRows());
            Press("Switch Right");
            Assert.Equal(new[] { "Aiming Mode", "Camera Angle", "Camera Shake", "DPS", "Damage Number Scale", "Damage Numbers", "Language" }, ShownSettingsRows());
            // The tab click is asserted with no Step, so the switch back to the graphics rows
            // happens within the click itself.
            settings.transform.Find("GRAPHICS Tab").GetComponent<Button>().onClick.Invoke();
            Assert.Equal(graphics, ShownSettingsRows());
            // Back both hides the settings and clears the main screen's options flag.
            Press("Back");
            Assert.False(settings.IsShown());
            Assert.False(menu.IsShowOptions);

            MenuButton(UIMainScreenButtonType.Options).onClick.Invoke();
            Step(10);
            // The panel's own Back button is the second way out; thirty frames let it close.
            settings.transform.Find("Back Button").GetComponent<Button>().onClick.Invoke();
            Step(30);
            Assert.False(settings.IsShown());

            // No frame is stepped: the quit flag is already set by the time the click returns.
            MenuButton(UIMainScreenButtonType.Exit).onClick.Invoke();
            Assert.True(EngineLoop.QuitRequested);
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheGamepadSetsEachSettingThroughItsRow()
        {
            Boot();
            // Puts player 0 on the joystick so the axis moves drive the focus as gamepad play
            // does.
            ReInput.players.GetPlayer(0).controllers.UseController(ControllerType.Joystick);
            MenuButton(UIMainScreenButtonType.Options).onClick.Invoke();
            Step(10);

            // Graphics: the frame rate cap (fourth row) turns on at its 60 FPS, its limit takes the
            // place of vertical sync and one step right raises it; a step right on brightness.
            for (int i = 0; i < 3; i++)
            {
                // Three steps down from the first row reach the fourth, the frame rate cap.
                Move("Left Vertical", -1f);
            }
            Press("Select");
            Assert.Equal(60, Application.targetFrameRate);
            Assert.Contains("Limit FPS", ShownSettingsRows());
            Assert.DoesNotContain("VSync", ShownSettingsRows());
            // With the cap on, the Limit FPS row sits just below it; one step down and one right
            // raise the limit from 60 to 61.
            Move("Left Vertical", -1f);
            Move("Left Horizontal", 1f);
            Assert.Equal(61, Application.targetFrameRate);
            // The next row down is brightness; one right step gives 0.02, the same 1% of a range
            // of 2 as in the typed test.
            Move("Left Vertical", -1f);
            Move("Left Horizontal", 1f);
            Assert.Equal(0.02f, BrightnessManager.Instance.Brightness, 4);

            // Gameplay: the camera angle's list opens on Select, the pad moves down it and Select
            // takes the second angle; camera shake turns off; the damage number scale grows a step;
            // the DPS readout shows; the aiming mode steps to twin stick.
            Press("Switch Right");
            Press("Switch Right");
            Move("Left Vertical", -1f);
            Press("Select");
            // While the camera angle list is open, the D-pad axis moves through its entries.
            Move("DPad Down", 1f);
            Press("Select");
            Assert.Equal("Camera Top", PlayerPrefs.GetString("Camera_Angle"));
            Move("Left Vertical", -1f);
            Press("Select");
            // The shake setting is read from the character manager's private _cameraShake
            // variable, which reads 0 once it is switched off.
            Assert.Equal(0, Get<IntVariable>(CharacterManager.Instance, "_cameraShake").Value);
            // Two steps down pass one row and reach the damage number scale; one right step brings
            // it to 1.015.
            Move("Left Vertical", -1f);
            Move("Left Vertical", -1f);
            Move("Left Horizontal", 1f);
            Assert.Equal(1.015f, TAGameManager.Instance.DamageNumberScale, 3);
            Move("Left Vertical", -1f);
            Press("Select");
            // The stats display is found even while inactive; its DPS child turning active is the
            // visible effect of the toggle.
            Assert.True(Object.FindObjectOfType<UIDisplayStats>(true).transform.Find("DPS").gameObject.activeSelf);
            Move("Left Vertical", -1f);
            Move("Left Horizontal", 1f);
            Assert.Equal(CharacterControlMode.TWIN_STICK_MODE, CharacterManager.Instance.CharacterControlMode);
            Assert.Empty(Errors);
        }

        [Fact]
        public void SelectOnTheMenuStartsTheGameInTheStartArea()
        {
            Boot();

            // Sixty frames give Select on the focused menu entry time to load the start area.
            Press("Select", 60);

            Assert.Equal(MasterGameState.StartArea, TAGameManager.Instance.CurrentMasterGameState);
            Assert.False(Object.FindObjectOfType<MainMenuManager>().IsShowMainMenu);
            // The main menu screen object is removed from the scene, not just hidden.
            Assert.Null(Object.FindObjectOfType<UIMainMenuScreen>());
            Assert.Empty(Errors);
        }
    }
}
