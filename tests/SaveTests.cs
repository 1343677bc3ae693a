/*
 * Tests that progress and settings made in one start of the game come back at the next start. Each
 * test calls Start to build the game scene, then changes state through DataManager or the settings
 * screen's rows. It then calls Quit, which resets the engine, calls Start again and checks the new
 * instance. Start stores the settings screen in _menu, so it must run before OpenTab. The Rows
 * callbacks passed to Start run again at every start, so the test's locals always point at the
 * rows of the latest scene.
 */
using System.Collections.Generic;
using System.IO;
using GameStart;
using I2.Loc;
using NORDEVEX;
using NORDEVEX.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class SaveTests : EngineTest
    {
        /// <summary>
        /// Set by each Start; OpenTab looks for tab buttons under it, so after a restart it reaches
        /// only the new scene's screen.
        /// </summary>
        private Transform _menu;

        /// <summary>
        /// A start of the game: the start's game scene, with two armory items locked and an item
        /// tier passive of three levels; <paramref name="rows"/> picks its rows from the settings
        /// screen (closed). The first frame runs.
        /// </summary>
        private DataManager Start(System.Action<Transform> rows = null)
        {
            var data = GameData.Register();
            data.gameConfig.ArmoryManifest.lockItems.Add(new ArmoryRoomItemData { itemID = ItemID.WarriDumb });
            // This second locked item is never unlocked by any test, which shows that unlocks are
            // stored per item.
            data.gameConfig.ArmoryManifest.lockItems.Add(new ArmoryRoomItemData { itemID = ItemID.UniqueWarriDumb });
            var tier = ScriptableObject.CreateInstance<PassiveData>();
            tier.passiveID = PassiveID.ItemTier;
            tier.maxLevel = 3;
            // The prices are indexed by level. After two upgrades the level is 2 and the next
            // price is the third entry, 40, as the first test asserts.
            tier.levels = new List<PassiveData.PassiveLevel>
            {
                new PassiveData.PassiveLevel { price = 10 }, new PassiveData.PassiveLevel { price = 20 }, new PassiveData.PassiveLevel { price = 40 },
            };
            data.passiveManifest.list.Add(tier);
            EngineLoop.Load(() => GameScene.Build(data));
            // The true argument includes inactive objects, because the settings screen is closed
            // when the scene is built.
            _menu = Object.FindObjectOfType<UISettings>(true).transform;
            // The rows are looked up before the first frame, so the test holds them before any of
            // their frame code runs.
            rows?.Invoke(_menu);
            Step();
            return DataManager.Instance;
        }

        /// <summary>The player quits; the engine's state starts over, as in a new process.</summary>
        private static void Quit()
        {
            Application.Quit();
            EngineLoop.Reset();
        }

        /// <summary>Opens the settings screen (on its graphics tab).</summary>
        private static void OpenMenu(Transform menu)
        {
            TAGameManager.Instance.ShowUISettings();
            Step();
        }

        /// <summary>Clicks the header of the settings tab, which shows its rows.</summary>
        private void OpenTab(UISettingScreenTabID tab)
        {
            // The button is found by the enum name plus " Tab", for example "GAMEPLAY Tab".
            // Transform.Find returns null when no child has that name, and GetComponent then
            // throws.
            _menu.Find(tab + " Tab").GetComponent<Button>().onClick.Invoke();
            Step();
        }

        /// <summary>
        /// The true argument also searches inactive children, since the rows sit in a closed screen
        /// or a hidden tab. The first match is returned, so each row type is expected once.
        /// </summary>
        private static T Row<T>(Transform menu) where T : MonoBehaviour => menu.GetComponentInChildren<T>(true);

        [Fact]
        public void TheStartAreasProgressIsReadBackByTheNextStart()
        {
            var data = Start();
            data.AddMaterial(120, 7);
            data.UpgradePassive(PassiveID.ItemTier);
            data.UpgradePassive(PassiveID.ItemTier);
            data.UnlockItem(ItemID.WarriDumb);
            data.SaveDifficulty(new DifficultyCharacterData { characterID = CharacterID.Yurij, maxDifficulty = DifficultyID.GrandMaster });
            data.SaveStarterSelectionData(new StarterSelectionData { characterID = CharacterID.Yurij, weaponID = ItemID.WarriDumb, itemID = ItemID.ItemNil });
            data.ActivateMonolith();
            data.KeyGuideCount = 3;
            Quit();

            var fresh = Start();

            // The new instance is a different object, so the values below can only have been read
            // back from the save.
            Assert.NotSame(data, fresh);
            Assert.Equal(2, fresh.GetCurrentUpgradeLevel(PassiveID.ItemTier));
            Assert.Equal(40, fresh.GetUpgradePrice(PassiveID.ItemTier));
            Assert.True(fresh.IsItemUnlocked(ItemID.WarriDumb));
            // Only WarriDumb was unlocked; its unique variant must still be locked after the
            // restart.
            Assert.False(fresh.IsItemUnlocked(ItemID.UniqueWarriDumb));
            Assert.True(fresh.TryGetDifficultyCharacterData(CharacterID.Yurij, out var difficulty));
            Assert.Equal(DifficultyID.GrandMaster, difficulty.maxDifficulty);
            Assert.True(fresh.TryGetStarterSelectionData(CharacterID.Yurij, out var starter));
            Assert.Equal(ItemID.WarriDumb, starter.weaponID);
            Assert.Equal(ItemID.ItemNil, starter.itemID);
            Assert.True(fresh.IsMonolithActivated);
            Assert.Equal(3, fresh.KeyGuideCount);
        }

        [Fact]
        public void RefundedAndResetProgressStaysClearedAtTheNextStart()
        {
            var data = Start();
            data.AddMaterial(30, 0);
            data.UpgradePassive(PassiveID.ItemTier);
            data.UnlockItem(ItemID.WarriDumb);
            data.SaveDifficulty(new DifficultyCharacterData { characterID = CharacterID.Yurij, maxDifficulty = DifficultyID.GrandMaster });
            data.SaveStarterSelectionData(new StarterSelectionData { characterID = CharacterID.Yurij, weaponID = ItemID.WarriDumb });
            // The upgrade's price of 10 is taken from the 30 and then refunded. The asserted 30 at
            // the next start shows that nothing the upgrade took stays taken.
            data.RefundUpgradePassive();
            data.ResetUnlockedItem();
            data.ResetSaveDifficulty();
            Quit();

            var fresh = Start();

            Assert.Equal(30, fresh.GlobalGameData.material1);
            Assert.Equal(0, fresh.GetCurrentUpgradeLevel(PassiveID.ItemTier));
            Assert.False(fresh.IsItemUnlocked(ItemID.WarriDumb));
            Assert.False(fresh.TryGetDifficultyCharacterData(CharacterID.Yurij, out _));
            // Only ResetSaveDifficulty was called, yet the starter selection is also expected to
            // be gone at the next start.
            Assert.False(fresh.TryGetStarterSelectionData(CharacterID.Yurij, out _));
        }

        [Theory]
        [InlineData(true, 50)]
        [InlineData(false, 0)]
        public void ACorruptSaveIsReplacedByTheBackupOrElseStartsOver(bool backedUp, int material1AtNextStart)
        {
            var data = Start();
            data.AddMaterial(50, 0);
            // With a backup made at 50, the 25 added afterwards is lost, so the next start reads
            // 50. With no backup, the next start starts over at 0.
            if (backedUp)
            {
                data.CreateBackupSave();
            }
            data.AddMaterial(25, 0);
            Quit();
            // Written after Quit, this unfinished JSON replaces the save file, so the next start
            // finds a save it cannot parse.
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "SaveFile.es3"), "{ \"gameData\": ");

            var fresh = Start();

            Assert.Equal(material1AtNextStart, fresh.GlobalGameData.material1);
            // Adding 1 and restarting must give 51 or 1. This shows that the replacement state was
            // saved and that later starts do not fall back again.
            fresh.AddMaterial(1, 0);
            Quit();
            Assert.Equal(material1AtNextStart + 1, Start().GlobalGameData.material1);
        }

        [Fact]
        public void DisplaySettingsChosenInTheMenuAreAppliedAtTheNextStart()
        {
            UISettingsGraphics graphics = null;
            UISettingsScreenMode screenMode = null;
            UISettingsResolution resolution = null;
            UISettingsVSync vSync = null;
            UISettingsShowDamageNumber damageNumbers = null;
            void Rows(Transform menu)
            {
                graphics = Row<UISettingsGraphics>(menu);
                screenMode = Row<UISettingsScreenMode>(menu);
                resolution = Row<UISettingsResolution>(menu);
                vSync = Row<UISettingsVSync>(menu);
                damageNumbers = Row<UISettingsShowDamageNumber>(menu);
            }
            Start(Rows);
            // The defaults at the first start: High quality, a full-screen window and a width of
            // 2560.
            Assert.Equal((int)GraphicQuality.High, QualitySettings.qualityLevel);
            Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);
            Assert.Equal(2560, Screen.width);
            OpenMenu(_menu);
            Assert.Equal(5, Get<TMP_Dropdown>(graphics, "dropdown").options.Count);
            // Index 3 of the five qualities is High. Next moves the row to 4, which the second
            // start reads back as Ultra.
            Assert.Equal(3, Get<TMP_Dropdown>(graphics, "dropdown").value);

            graphics.Next();
            screenMode.Next();
            resolution.Previous();
            vSync.Previous();
            // The damage-number row is on the gameplay tab, so that tab is opened before the row
            // is changed.
            OpenTab(UISettingScreenTabID.GAMEPLAY);
            damageNumbers.Previous();
            Quit();
            // These engine values differ from the chosen ones, so the asserts below pass only if
            // the next Start applies the saved choices instead of keeping what is already set.
            QualitySettings.SetQualityLevel(0);
            Screen.SetResolution(1280, 720, true);
            QualitySettings.vSyncCount = 1;
            CastingSystem.showDamageNumber = true;

            Start(Rows);

            Assert.Equal((int)GraphicQuality.Ultra, QualitySettings.qualityLevel);
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
            Assert.Equal(1920, Screen.width);
            Assert.Equal(1080, Screen.height);
            Assert.Equal(0, QualitySettings.vSyncCount);
            Assert.False(CastingSystem.showDamageNumber);
            OpenMenu(_menu);
            Assert.Equal(4, Get<TMP_Dropdown>(graphics, "dropdown").value);
            // Screen-mode index 1 is Windowed, and resolution index 2 is the asserted 1920 x 1080.
            Assert.Equal(1, Get<TMP_Dropdown>(screenMode, "dropdown").value);
            Assert.Equal(2, Get<TMP_Dropdown>(resolution, "dropdown").value);
            Assert.False(Get<Toggle>(vSync, "toglle").isOn);
            OpenTab(UISettingScreenTabID.GAMEPLAY);
            Assert.False(Get<Toggle>(damageNumbers, "toglle").isOn);
        }

        [Fact]
        public void VolumesAndLanguageChosenInTheMenuAreAppliedAtTheNextStart()
        {
            // A new process: the rows' static language hooks start empty.
            UISettingsGraphics.OnChangeLanguage = null;
            UISettingsScreenMode.OnChangeLanguage = null;
            UISettingsCameraAngle.OnChangeLanguage = null;
            UISettingsSound sound = null;
            UISettingsMusic music = null;
            UISettingsLanguage language = null;
            void Rows(Transform menu)
            {
                sound = Row<UISettingsSound>(menu);
                music = Row<UISettingsMusic>(menu);
                language = Row<UISettingsLanguage>(menu);
            }
            Start(Rows);
            OpenMenu(_menu);
            OpenTab(UISettingScreenTabID.AUDIO);

            // The sliders run from 0 to 100. The managers later report 40 and 70 as volumes of 0.4
            // and 0.7.
            Get<Slider>(sound, "slider").value = 40f;
            Get<Slider>(music, "slider").value = 70f;
            OpenTab(UISettingScreenTabID.GAMEPLAY);
            // Next moves the language dropdown from 0 to 1, which selects Japanese, as the second
            // start's dropdown value of 1 confirms.
            language.Next();
            Assert.Equal("Japanese", LocalizationManager.CurrentLanguage);
            Quit();

            Start(Rows);

            // The last argument is a precision of 4 decimal places, which allows for float
            // rounding when the volume is saved and read back.
            Assert.Equal(0.4f, SoundManager.Instance.Volume, 4);
            Assert.Equal(0.7f, MusicManager.Instance.Volume, 4);
            Assert.Equal("Japanese", LocalizationManager.CurrentLanguage);
            OpenMenu(_menu);
            OpenTab(UISettingScreenTabID.AUDIO);
            Assert.Equal(40f, Get<Slider>(sound, "slider").value, 3);
            Assert.Equal("40%", Get<TextMeshProUGUI>(sound, "percentage").text);
            Assert.Equal("70%", Get<TextMeshProUGUI>(music, "percentage").text);
            OpenTab(UISettingScreenTabID.GAMEPLAY);
            Assert.Equal(1, Get<TMP_Dropdown>(language, "dropdown").value);
        }
    }
}
