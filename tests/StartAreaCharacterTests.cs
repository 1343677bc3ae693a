using System.Collections.Generic;
using System.Linq;
using GameStart;
using NORDEVEX;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The start area's character select, played with typed lines from the main menu's Start.</summary>
    public class StartAreaCharacterTests : TypedStartTest
    {
        /// <summary>The main menu's Start: the start area loads with the first archetype's slot focused.</summary>
        private const string EnterStartArea = "wait 300\nuse joystick\npress Select 60\n";

        /// <summary>One step of the gamepad's stick, then the menus settle.</summary>
        private static string Step(string axis, int value) => $"hold {axis.Replace(" ", "\\ ")} {value} 3\nwait 20\n";

        private static string Up => Step("Left Vertical", 1);
        private static string Down => Step("Left Vertical", -1);
        private static string Right => Step("Left Horizontal", 1);
        private static string Left => Step("Left Horizontal", -1);

        [Fact]
        public void TheSlotsClassAndStartingWeaponChosenWithTheGamepadGiveTheHeroOfThatCharacter()
        {
            // The second archetype's slot, then the first's: its class menu, whose second class, the
            // first quest's reward, is sealed on a new data folder and can't be taken; Back to the slots.
            Assert.Equal("Name: [CHARACTER_2_NAME]\n", Play(EnterStartArea + Right + "screen\n"));
            string sealedClass = Play(Left + "press Select 60\n" + Down + "press Select 60\nscreen\n");
            Assert.Contains("Text: [CHARACTER_BASE_CLASS]\nText: ???", sealedClass);
            Assert.DoesNotContain("hero:", sealedClass);
            Assert.Equal("Name: [CHARACTER_1_NAME]\n", Play("press Back 60\nscreen\n"));

            // Started anew from a save that holds the quest's 200 materials: the class shows and is taken;
            // the weapon row (above the difficulty row) opens the weapons, the second one is chosen,
            // then the confirm button below the rows.
            StartAnew();
            System.IO.File.WriteAllText(System.IO.Path.Combine(Application.persistentDataPath, "SaveFile.es3"),
                "{\"gameData\":{\"value\":{\"material1\":200,\"material2\":0}}}");
            Assert.Contains("Text: [CHARACTER_YURIJ_CLASS]", Play(EnterStartArea + "press Select 60\nscreen\n"));
            string chosen = Play(Down + "press Select 60\n" + Up + Up + Right + "screen\npress Select 30\n" + Down + Down + "press Select 60\nscreen\n");

            Assert.Contains("Weapon Name: [ITEM_NAME_111]", chosen);
            Assert.Contains("hero: position (-3, 0, 0) health 12/12", chosen);
            Assert.Equal(CharacterID.Yurij, DataManager.Instance.SelectedCharacter.characterID);
            Assert.Equal((12f, 1f), (CharacterManager.Instance.MaxHealth, CharacterManager.Instance.Armor));
            var grid = Object.FindObjectOfType<SuperInventoryGrid>();
            Assert.Equal(new[] { GameData.Dagger }, grid.AllPlacedItems().Select(item => item.ItemData.ItemID));
            Assert.Contains(Object.FindObjectsOfType<ItemPlayerBase>(), weapon => weapon.name.StartsWith("Dagger Player"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheDifficultyChosenOnTheStartingSelectionIsTheGamesShownOnTheHudAndSaved()
        {
            Play(EnterStartArea);
            // A character has reached the second difficulty, which opens it.
            DataManager.Instance.SaveDifficulty(new DifficultyCharacterData { characterID = CharacterID.Yurij, maxDifficulty = GameData.Hard });

            // The second archetype has one class: its Select opens the starting selection. The
            // difficulty row (above the confirm button) opens the difficulties; the second one is chosen.
            string chosen = Play(Right + "press Select 60\n" + Up + Right + "screen\npress Select 30\n" + Down + "press Select 60\nscreen\n");

            Assert.Contains("Title: [UI_DIFFICULTY_DATA_1_NAME]", chosen);
            var hard = Resources.Load<DifficultyManifest>("Manifests/DifficultyManifest").levels[0].difficulties[1];
            Assert.Same(hard, DataManager.Instance.SelectedDifficultyModifier);
            Assert.Same(hard, TAGameManager.Instance.CurrentDifficultyModifier);
            Assert.EndsWith("Text: [1]\nhero: position (3, 0, 0) health 15/15\n", chosen);
            var saved = ES3.Load("characterStaterSelection", new List<StarterSelectionData>()).Single();
            Assert.Equal(((CharacterID)3, GameData.Dagger, GameData.Hard), (saved.characterID, saved.weaponID, saved.difficultyID));
            Assert.Empty(Errors);
        }

        [Fact]
        public void AnUpgradeBoughtAtTheStatuesTableTakesItsPriceAndRaisesItsLevelAndIsRefusedWhenTheMaterialIsShort()
        {
            Play(EnterStartArea);
            // Materials earned in earlier runs: the quest to hold 200 is met (it pays 50) and the
            // statue's seal breaks once a hero is chosen.
            DataManager.Instance.AddMaterial(200);

            // The second archetype's hero, six units left of the statue, walks to it; EnterGate opens
            // its upgrade table, Down points at the first upgrade (100, then 200), Select buys it.
            string table = Play(Right + "press Select 60\npress Select 60\nwait 120\nhold Left\\ Horizontal 1 72\nwait 30\npress EnterGate 60\n"
                + Down + "press Select 30\nscreen\n");
            Assert.Contains("Price: 200", table);
            Assert.Contains("Material 1: 150", table);
            Assert.Equal(150, DataManager.Instance.GlobalGameData.material1);
            Assert.Equal(1, DataManager.Instance.GetCurrentUpgradeLevel(PassiveID.AttachSellIncrease));

            // The second level's 200 is more than the 150 left: Select buys nothing. Back closes the table.
            string refused = Play("press Select 30\nscreen\npress Back 60\nscreen\n");
            Assert.Equal(150, DataManager.Instance.GlobalGameData.material1);
            Assert.Equal(1, DataManager.Instance.GetCurrentUpgradeLevel(PassiveID.AttachSellIncrease));
            Assert.EndsWith("Text: [UI_STARTING_AREA_STATUE]\nhero: position (9, 0, 0) health 15/15\n", refused);
            Assert.Empty(Errors);
        }

        [Fact]
        public void EachTextureOfTheHighlightedClasssModificationsIsOnItsPreview()
        {
            Play(EnterStartArea);
            var slot = Object.FindObjectsOfType<CharacterSelectSlot>().Single(s => s.transform.position.x < 0f);
            var mods = new[] { "_BaseMap", "_EmissionMap" }.Select(property => new CharacterData.CharacterModification
                { modMaterial = true, materialProperty = property, texture = new Texture2D(1, 1, TextureFormat.RGBA32, false) }).ToList();
            slot.ArchetypeData.aspects[0].modifications.AddRange(mods);
            var preview = Get<Transform>(slot, "_characterTransform");
            GameData.Mesh("Body", preview);

            // Select opens the class menu, its first class highlighted and its look put on the preview.
            Play("press Select 60\n");
            foreach (var renderer in preview.GetComponentsInChildren<Renderer>())
            {
                var block = Get<object>(Get<MaterialPropertyBlock>(renderer, "_block"), "_properties");
                Assert.All(mods, mod => Assert.Same(mod.texture, block.GetType().GetMethod("GetTexture")
                    .Invoke(block, new object[] { Shader.PropertyToID(mod.materialProperty) })));
            }
            Assert.Empty(Errors);
        }
    }
}
