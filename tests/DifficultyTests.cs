/*
 * Builds the home zone's starting selection screen by hand and drives it the way a player would,
 * to check how difficulties are locked, chosen, flagged as a new best and carried into a run. Each
 * test first calls LoadStartingScreen, which wires every screen field by name through Set, and
 * then OpenStartingOptions and OpenDifficultyPanel, in that order, before it hovers, clicks,
 * steers with the pad or confirms. The three difficulty assets, the hero data and the armory
 * manifest are per-instance fields that the wiring and the assertions both read. The constructor
 * registers English names for the difficulties, so the difficulty row's text can be compared as
 * plain strings.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using NORDEVEX;
using NORDEVEX.Collector;
using NORDEVEX.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.CharacterStatTests;

namespace Game.Tests
{
    public class DifficultyTests : EngineTest
    {
        /// <summary>
        /// Both IDs are given by value. The localized terms below are keyed by "1" and "2" for
        /// them, and by "Normal" for DifficultyID.Normal.
        /// </summary>
        private const DifficultyID Hard = (DifficultyID)1;
        private const DifficultyID Expert = (DifficultyID)2;

        /// <summary>
        /// The list index equals the ID value, so _difficulties[2] is Expert. The list order is
        /// also the order of the panel's buttons and of the arrays that the lock test compares
        /// against.
        /// </summary>
        private readonly List<DifficultyModifierData> _difficulties = new List<DifficultyModifierData>
        {
            Difficulty(DifficultyID.Normal, 0f), Difficulty(Hard, 0.5f), Difficulty(Expert, 1f)
        };
        private readonly CharacterData _hero = Hero(null);
        /// <summary>
        /// Shared with LoadHomeZone through LoadStartingScreen, so a test that adds locked items
        /// must do so before it loads the screen.
        /// </summary>
        private readonly ArmoryRoomItemManifest _armory = ScriptableObject.CreateInstance<ArmoryRoomItemManifest>();
        /// <summary>
        /// These three stay null until LoadStartingScreen's scene callback runs; the helpers below
        /// need it to have run first.
        /// </summary>
        private UIStartingSelection _selection;
        private UIDifficultyPanel _panel;
        private StartingButton _difficultyRow;

        /// <summary>
        /// The hero's starting weapon and item IDs match the IDs given to StartingItem in the
        /// tests, so the saved and offered starts refer to items that exist in the manifests.
        /// </summary>
        public DifficultyTests()
        {
            _hero.characterID = CharacterID.Yurij;
            _hero.startingWeaponsSelection = new List<ItemID> { ItemID.Test };
            _hero.startingItemsSelection = new List<ItemID> { ItemID.ItemNil };
            var terms = new LanguageSourceData();
            terms.languages.Add("English");
            foreach (var (id, name) in new[] { ("Normal", "Normal"), ("1", "Hard"), ("2", "Expert") })
            {
                // The row shows whatever these terms resolve to. For Hard the term key is
                // "UI_Difficulty_Data_1_Name", which resolves to "Hard".
                terms.terms.Add(new TermData { Term = $"UI_Difficulty_Data_{id}_Name", Languages = new[] { name } });
            }
            LocalizationManager.AddSource(terms);
        }

        /// <summary>
        /// The modifier feeds all three stats at different scales: enemy health gets m, elite
        /// damage m/2 and boss speed m/4. For Expert that is 1, 0.5 and 0.25. The red channel of
        /// the colour is also m, so each difficulty's colour is distinct for the title test.
        /// </summary>
        private static DifficultyModifierData Difficulty(DifficultyID id, float modifier)
        {
            var difficulty = ScriptableObject.CreateInstance<DifficultyModifierData>();
            difficulty.difficultyID = id;
            difficulty.color = new Color(modifier, 0f, 0f);
            difficulty.enemyHealthModifier = modifier;
            difficulty.eliteDamageModifier = modifier / 2f;
            difficulty.bossSpeedModifier = modifier / 4f;
            return difficulty;
        }

        /// <summary>
        /// Single throws unless exactly one button carries the ID.
        /// </summary>
        private DifficultyUberButton Button(DifficultyID id) => _panel.ListButtons.Single(b => b.difficultyID == id).button;

        private string ShownDifficulty => Get<TextMeshProUGUI>(_difficultyRow, "iconText").text;

        /// <summary>
        /// Checks the Image's own activeSelf flag, not whether it is active in the hierarchy.
        /// </summary>
        private static bool Shown(Component component, string part) => Get<Image>(component, part).gameObject.activeSelf;

        /// <summary>
        /// Every field is filled by name, so renaming one of them in StartingButton breaks this
        /// wiring. The particle system sits under the effect object, where the flag test looks it
        /// up with inactive children included.
        /// </summary>
        private static StartingButton Row(StartingButtonType type, Transform parent)
        {
            var row = UI<StartingButton>(type.ToString(), parent);
            Set(row, "buttonType", type);
            Set(row, "title", UI<TextMeshProUGUI>("Title", row.transform));
            var icon = UI<RectTransform>("IconObject", row.transform);
            Set(row, "iconObject", icon.gameObject);
            Set(row, "icon", UI<Image>("Icon", icon));
            Set(row, "glow", UI<Image>("Glow", icon));
            Set(row, "iconText", UI<TextMeshProUGUI>("IconText", icon));
            Set(row, "iconNone", Sprite.Create(null, new Rect(0f, 0f, 8f, 8f), Vector2.zero));
            var effect = UI<UIParticleEffect>("Effect", row.transform);
            UI<ParticleSystem>("Particles", effect.transform);
            Set(row, "_effect", effect);
            return row;
        }

        /// <summary>
        /// Returns the panel's list entry, which pairs a difficulty ID with its button.
        /// LoadStartingScreen builds one of these per difficulty, in list order.
        /// </summary>
        private static DifficultyButton DifficultyButton(DifficultyID id, Transform parent)
        {
            var button = UI<DifficultyUberButton>("Difficulty " + id, parent);
            Set(button, "text", UI<TextMeshProUGUI>("Text", button.transform));
            Set(button, "button", button.gameObject.AddComponent<Button>());
            var icon = UI<Image>("Icon", button.transform);
            Set(button, "iconButton", icon);
            Set(button, "iconButtonRectTransform", icon.GetComponent<RectTransform>());
            Set(button, "iconButtonLock", UI<Image>("Lock", button.transform));
            Set(button, "highlight", UI<Image>("Highlight", button.transform));
            return new DifficultyButton { difficultyID = id, button = button };
        }

        /// <summary>
        /// The home zone's services and the starting selection screen as the scene holds it: the
        /// character's class, weapon, item and difficulty rows, the difficulty panel (a button for each
        /// of the three difficulties, its info panel) and the item panel, closed. The first frame runs.
        /// </summary>
        private void LoadStartingScreen(params InventoryItemData[] items)
        {
            // A single level holds all three difficulties. The info panel reads this manifest when
            // a button is hovered.
            var difficulties = ScriptableObject.CreateInstance<DifficultyManifest>();
            difficulties.levels.Add(new DifficultyManifest.DifficultyLevel { difficulties = _difficulties });
            var itemManifest = ScriptableObject.CreateInstance<InventoryItemManifest>();
            itemManifest.items.AddRange(items);
            // The info panel instantiates this prefab for each description line, so it must carry
            // a TextMeshProUGUI.
            var line = EngineLoop.Prefab("Line");
            line.AddComponent<TextMeshProUGUI>();

            LoadHomeZone(game =>
            {
                // Normal is set as the game's selected difficulty before the screen exists. That
                // is why the row shows "Normal" until something else is chosen.
                Set(game, "selectedDifficulty", _difficulties[0]);
                var screen = new GameObject("StartingSelection", typeof(RectTransform));
                _selection = screen.AddComponent<UIStartingSelection>();
                var controller = screen.AddComponent<UIStartingSelectionController>();
                Set(_selection, "canvasGroup", screen.AddComponent<CanvasGroup>());
                Set(_selection, "_controller", controller);
                Set(_selection, "_itemManifest", itemManifest);
                // The difficulty row is kept in a field and placed last in listButton.
                // ListButton[0] is the character class row, whose title the last test reads.
                _difficultyRow = Row(StartingButtonType.Difficulty, screen.transform);
                Set(_selection, "listButton", new List<StartingButton>
                {
                    Row(StartingButtonType.CharacterClass, screen.transform), Row(StartingButtonType.Weapon, screen.transform),
                    Row(StartingButtonType.Item, screen.transform), _difficultyRow
                });
                var confirm = UI<Button>("Confirm", screen.transform);
                Set(_selection, "buttonConfirmed", confirm);
                Set(_selection, "buttonConfirmedHandlePointer", confirm.gameObject.AddComponent<UIHandlePointer>());

                _panel = UI<UIDifficultyPanel>("DifficultyPanel", screen.transform);
                Set(_panel, "txtArchetypeName", UI<TextMeshProUGUI>("Name", _panel.transform));
                Set(_panel, "canvasGroup", _panel.gameObject.AddComponent<CanvasGroup>());
                Set(_panel, "_controller", _panel.gameObject.AddComponent<UIDifficultyPanelController>());
                Set(_panel, "_listButtons", _difficulties.Select(d => DifficultyButton(d.difficultyID, _panel.transform)).ToList());
                var info = UI<UIDifficultyInfoPanel>("Info", _panel.transform);
                Set(info, "canvasGroup", info.gameObject.AddComponent<CanvasGroup>());
                Set(info, "contentTransform", UI<RectTransform>("Content", info.transform));
                Set(info, "textTitle", UI<TextMeshProUGUI>("Title", info.transform));
                Set(info, "descriptionLinePrefab", line);
                Set(info, "styleManifest", ScriptableObject.CreateInstance<UITooltipStyleManifest>());
                Set(info, "_difficultyManifest", difficulties);
                Set(_panel, "_infoPanel", info);
                Set(_selection, "_difficultyPanel", _panel);

                var itemPanel = UI<UIStartingItemPanel>("ItemPanel", screen.transform);
                Set(itemPanel, "canvasGroup", itemPanel.gameObject.AddComponent<CanvasGroup>());
                Set(itemPanel, "rectDiv", UI<RectTransform>("Div", itemPanel.transform));
                // The tooltip starts disabled, with a non-interactable canvas group.
                var tooltip = UI<UIStartingItemInfor>("Tooltip", screen.transform);
                tooltip.enabled = false;
                var tooltipGroup = tooltip.gameObject.AddComponent<CanvasGroup>();
                tooltipGroup.interactable = false;
                Set(tooltip, "canvasGroup", tooltipGroup);
                Set(itemPanel, "tooltip", tooltip);
                Set(_selection, "_uiStartingItemPanel", itemPanel);
            }, _armory);
        }

        /// <summary>
        /// The home zone's services as its scene holds them: the collector in the scope, the data and game
        /// managers (the run's frame loop off), the sound and cursor managers (the mouse's mode throughout) and
        /// the UI input; the game config (<paramref name="config"/> or a new one) with the armory manifest, and
        /// the unlock conditions of <paramref name="entries"/>. <paramref name="scene"/> adds the screen. The
        /// first frame runs.
        /// </summary>
        internal static void LoadHomeZone(System.Action<TAGameManager> scene, ArmoryRoomItemManifest armory = null, GameConfig config = null,
            params UnlockableEntry[] entries)
        {
            // A caller may pass its own config, but the armory manifest is always written into it:
            // the given one, or an empty one.
            config ??= ScriptableObject.CreateInstance<GameConfig>();
            Set(config, "armoryManifestMain", armory ?? ScriptableObject.CreateInstance<ArmoryRoomItemManifest>());
            // These assets are registered under their resource paths before the scene is built.
            // Code that loads "Manifests/ConditionManifest_MAIN" by path gets this manifest and
            // the entries passed in, which is an empty list when none are given.
            EngineLoop.RegisterAsset("GameConfig", config);
            EngineLoop.RegisterAsset("Manifests/InventoryItemManifest", ScriptableObject.CreateInstance<InventoryItemManifest>());
            var conditions = ScriptableObject.CreateInstance<ConditionManifest>();
            conditions.list = entries.ToList();
            EngineLoop.RegisterAsset("Manifests/ConditionManifest_MAIN", conditions);
            var sounds = ScriptableObject.CreateInstance<SoundCollection>();
            sounds.sounds = new List<GameSoundElement>();
            sounds.soundVariants = new List<GameSoundVariantElements>();

            EngineLoop.Load(() =>
            {
                var collector = new GameObject("CollectorManager").AddComponent<CollectorManager>();
                // The collector is listed among the scope's auto-registered components, so the
                // container can resolve it.
                Set(new GameObject("GameLifetimeScope").AddComponent<GameLifetimeScope>(), "autoRegisterComponents", new List<Transform> { collector.transform });
                Set(new GameObject("DataManager").AddComponent<DataManager>(), "enemyManifest", ScriptableObject.CreateInstance<EnemyManifest>());
                var game = new GameObject("TAGameManager").AddComponent<TAGameManager>();
                Set(game, "_gameConfig", config);
                game.enabled = false; // the run's frame loop is not part of these screens
                new GameObject("SoundManager", typeof(AudioSource)).AddComponent<SoundManager>().soundCollection = sounds;
                new GameObject("CursorManager").AddComponent<CursorManager>().enabled = false; // the mouse's mode throughout
                new GameObject("UIGetInputRewired").AddComponent<UIGetInputRewired>();
                // The screen callback runs last, once every manager it may look up already exists.
                scene(game);
            });
            Step();
        }

        /// <summary>The character is chosen and its starting options shown, as the character select does.</summary>
        private void OpenStartingOptions()
        {
            // The character is set before UpdateData and Show, so the rows are filled for this
            // hero. One frame then runs.
            _selection.CharacterData = _hero;
            _selection.UpdateData(_difficulties, ScriptableObject.CreateInstance<CharacterArchetypeData>(), _hero);
            _selection.Show();
            Step();
        }

        /// <summary>The pointer goes onto the difficulty row, which opens the panel; its buttons rise in.</summary>
        private void OpenDifficultyPanel()
        {
            _selection.OnHighlight(_difficultyRow);
            // The 30 frames let the panel's buttons finish rising in before a test inspects or
            // clicks them.
            Step(30);
        }

        private static void Hover(DifficultyUberButton button)
        {
            // The pointer event data is null, so OnPointerEnter's handling must not read it.
            button.OnPointerEnter(null);
            Step();
        }

        private void Confirm()
        {
            // The pointer handler is marked as hovering before the click is invoked, as it would
            // be under a real pointer.
            _selection.ButtonConfirmedHandlePointer.IsHover = true;
            _selection.ButtonConfirmed.onClick.Invoke();
        }

        private static InventoryItemData StartingItem<T>(ItemID id) where T : InventoryItemData
        {
            var item = Item<T>();
            // The item ID is written by field name, and each item gets an 8×8 sprite.
            Set(item, "itemID", id);
            item.sprite = Sprite.Create(null, new Rect(0f, 0f, 8f, 8f), Vector2.zero);
            return item;
        }

        [Fact]
        public void TheChosenStartingWeaponItemAndDifficultyAreTheRunsOnceItStarts()
        {
            // The floor map comes from FloorGenerationTests, with the game master turned off.
            var levels = FloorGenerationTests.Manifest(FloorGenerationTests.Map(false));
            levels.useGameMaster = false;
            var weapon = StartingItem<InventoryWeaponData>(ItemID.Test);
            var item = StartingItem<InventoryItemData>(ItemID.ItemNil);
            var manifest = ScriptableObject.CreateInstance<InventoryItemManifest>();
            manifest.items.AddRange(new[] { weapon, item });
            var character = LoadScene(_hero, levels: levels);
            var grid = character.InventoryGrid.GetComponent<InventoryGrid>();
            // The grid helper is given the hero's grid and a manifest that holds only the starting
            // weapon and item, so the run can place both from their IDs.
            EngineLoop.Load(() =>
            {
                var helper = new GameObject("InventoryGridHelper").AddComponent<InventoryGridHelper>();
                Set(helper, "inventoryGrid", grid);
                Set(helper, "inventoryItemManifest", manifest);
            });

            // The starting screen's confirm, then the character select's: the hero is loaded again.
            DataManager.Instance.UpdateDifficultyModifier(_difficulties[2], true);
            // This mirrors the two confirms: Expert becomes the selected modifier and the saved
            // start names Test, ItemNil and Expert. Reloading the hero and starting the run each
            // get three frames.
            DataManager.Instance.SaveStarterSelectionData(new StarterSelectionData { characterID = CharacterID.Yurij, weaponID = ItemID.Test, itemID = ItemID.ItemNil, difficultyID = Expert });
            TAGameManager.Instance.ReloadCharacter(true);
            Step(3);
            TAGameManager.Instance.StartRun();
            Step(3);

            // The placed items are sorted by ItemID, and the weapon is expected first.
            Assert.Equal(new[] { weapon, item }, grid.PlacedItems.Select(p => p.ItemData).OrderBy(i => i.ItemID));
            var spawner = Object.FindObjectOfType<AutoSpawnManager>(true);
            // Each expected value is 1 plus one of Expert's modifiers: health 1 + 1 = 2, damage 1
            // + 0.5 = 1.5 and speed 1 + 0.25 = 1.25. The other argument combinations give exactly
            // 1.
            Assert.Equal(2f, spawner.EnemyHealthModifier(false, false));
            Assert.Equal(1f, spawner.EnemyHealthModifier(false, true));
            Assert.Equal(1.5f, spawner.EnemyDamageModifier(false, true));
            Assert.Equal(1.25f, spawner.EnemySpeedModifier(true, false));
            Assert.Equal(1f, spawner.EnemySpeedModifier(false, false));
        }
        /// <summary>
        /// open is the number of difficulties unlocked: 1 when none has been reached, and 2 when
        /// Hard has been reached. Expert is locked in both cases.
        /// </summary>
        [Theory]
        [InlineData(null, 1)]
        [InlineData(Hard, 2)]
        public void DifficultiesPastTheBestOneReachedAreLockedAndCannotBeChosen(DifficultyID? reached, int open)
        {
            LoadStartingScreen(StartingItem<InventoryWeaponData>(ItemID.Test), StartingItem<InventoryItemData>(ItemID.ItemNil));
            // The best difficulty is saved for CharacterID.Base, not for Yurij, yet it still
            // unlocks difficulties for Yurij.
            if (reached != null)
            {
                // Reached with another character: the difficulties open to every character.
                DataManager.Instance.SaveDifficulty(new DifficultyCharacterData { characterID = CharacterID.Base, maxDifficulty = reached.Value });
            }
            OpenStartingOptions();
            OpenDifficultyPanel();

            // With open = 1, the buttons' interactable states are [true, false, false], the lock
            // icons [false, true, true] and the button icons [true, false, false]. With open = 2,
            // the middle entry of each array flips.
            Assert.Equal(new[] { true, open > 1, false }, _difficulties.Select(d => Button(d.difficultyID).IsInteractable));
            Assert.Equal(new[] { false, open == 1, true }, _difficulties.Select(d => Shown(Button(d.difficultyID), "iconButtonLock")));
            Assert.Equal(new[] { true, open > 1, false }, _difficulties.Select(d => Shown(Button(d.difficultyID), "iconButton")));

            // Pointing at a locked one and clicking it chooses nothing and leaves the panel open.
            Hover(Button(Expert));
            Button(Expert).Button.onClick.Invoke();
            // Sixty frames give a chosen difficulty time to close the panel. The panel must still
            // be open and the row still "Normal".
            Step(60);
            Assert.True(_panel.gameObject.activeSelf);
            Assert.Equal("Normal", ShownDifficulty);

            // The pad's right steps through the open ones only and wraps round to the first.
            var pad = Rewired.ReInput.players.GetPlayer(0);
            var shown = new List<string>();
            for (int i = 0; i < 2; i++)
            {
                // The axis is held for one frame, then ten frames let the row update. After two
                // presses: with Hard open the row shows Hard and then wraps to Normal; with only
                // Normal open it shows Normal both times.
                pad.SetAxis("DPad Right", 1f);
                Step();
                Step(10);
                shown.Add(ShownDifficulty);
            }
            Assert.Equal(open > 1 ? new[] { "Hard", "Normal" } : new[] { "Normal", "Normal" }, shown);

            // Both cases end back on Normal, so confirming selects _difficulties[0].
            Confirm();
            Assert.Same(_difficulties[0], DataManager.Instance.SelectedDifficultyModifier);
        }

        [Fact]
        public void ANewBestDifficultyFlagsTheDifficultyRowUntilItIsPointedAt()
        {
            LoadStartingScreen(StartingItem<InventoryWeaponData>(ItemID.Test), StartingItem<InventoryItemData>(ItemID.ItemNil));
            var data = DataManager.Instance;
            var effect = Get<UIParticleEffect>(_difficultyRow, "_effect").GetComponentInChildren<ParticleSystem>(true);
            // The new-best flag is read straight from PlayerPrefs, defaulting to 0 when the key is
            // unset.
            bool Flagged() => PlayerPrefs.GetInt("UnlockDiff", 0) == 1;

            // Hard is a new best for Yurij, which raises the flag. Showing the options plays the
            // row's particle effect, and opening the panel clears both the flag and the effect.
            data.SaveDifficulty(new DifficultyCharacterData { characterID = CharacterID.Yurij, maxDifficulty = Hard });
            Assert.True(Flagged());
            OpenStartingOptions();
            Assert.True(Get<bool>(effect, "_playing"));
            OpenDifficultyPanel();
            Assert.False(Flagged());
            Assert.False(Get<bool>(effect, "_playing"));

            // As far as the best one of any character is no new best; a lower one is not kept.
            data.SaveDifficulty(new DifficultyCharacterData { characterID = CharacterID.Base, maxDifficulty = Hard });
            data.SaveDifficulty(new DifficultyCharacterData { characterID = CharacterID.Yurij, maxDifficulty = DifficultyID.Normal });
            Assert.False(Flagged());
            Assert.True(data.TryGetDifficultyCharacterData(CharacterID.Yurij, out var yurij));
            Assert.Equal(Hard, yurij.maxDifficulty);

            // Beating the last difficulty opens none, so it flags nothing, but it is kept.
            data.SaveDifficulty(new DifficultyCharacterData { characterID = CharacterID.Base, maxDifficulty = DifficultyID.GrandMaster + 1 });
            Assert.False(Flagged());
            Assert.True(data.TryGetDifficultyCharacterData(CharacterID.Base, out var other));
            Assert.Equal(DifficultyID.GrandMaster + 1, other.maxDifficulty);
        }

        [Fact]
        public void TheSavedStartIsOfferedAgainWithoutAnItemLockedSinceAndTheTitleInTheBeatenDifficultysColour()
        {
            // ItemNil is locked in the armory before the screen loads. The offered start therefore
            // drops it, and the saved item becomes None after confirming.
            _armory.lockItems.Add(new ArmoryRoomItemData { itemID = ItemID.ItemNil });
            LoadStartingScreen(StartingItem<InventoryWeaponData>(ItemID.Test), StartingItem<InventoryItemData>(ItemID.ItemNil));
            var data = DataManager.Instance;
            data.SaveDifficulty(new DifficultyCharacterData { characterID = CharacterID.Yurij, maxDifficulty = Expert });
            data.SaveStarterSelectionData(new StarterSelectionData { characterID = CharacterID.Yurij, weaponID = ItemID.Test, itemID = ItemID.ItemNil, difficultyID = Expert });

            OpenStartingOptions();

            // The saved start's Expert is offered again on the row. The class row's title is
            // expected to be coloured with Hard's colour, _difficulties[1].
            Assert.Equal("Expert", ShownDifficulty);
            var title = Get<TextMeshProUGUI>(_selection.ListButton[0], "title").text;
            Assert.Contains("<color=#" + RGUtility.ColorToHex(_difficulties[1].color) + ">", title);
            // Confirming selects the saved Expert and saves the start again with the item cleared.
            Confirm();
            Assert.Same(_difficulties[2], data.SelectedDifficultyModifier);
            Assert.True(data.TryGetStarterSelectionData(CharacterID.Yurij, out var start));
            Assert.Equal((ItemID.Test, ItemID.None, Expert), (start.weaponID, start.itemID, start.difficultyID));
        }
    }
}
