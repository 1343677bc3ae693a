/*
 * Tests the inventory grid as the inventory screen uses it: placing and refusing items, shaped
 * items, finding room for bought or starting items, saving and reloading, dragging, combining and
 * upgrading, and unlocking cells on level-up. Each test calls LoadScene first, which builds the
 * managers, camera and grid inside EngineLoop.Load and fills the fields the tests act on. Weapon
 * and Mask make item data and all-open starting masks, while Place and At put items in and read
 * the item on a cell by grid coordinates. Drag tests aim the camera with PointAt before each drag
 * call, and level-up tests find and click the spawned buttons through Offered and Click.
 */
using System.Collections.Generic;
using System.Linq;
using MoreMountains.Feedbacks;
using NORDEVEX;
using NORDEVEX.Collector;
using NORDEVEX.UI;
using TMPro;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class InventoryGridTests : EngineTest
    {
        /// <summary>
        /// LoadScene sets these fields and each test reads them afterwards; _screen is the
        /// UIInventoryManagementScreen found on the grid's parent, and _camera is the camera that
        /// PointAt moves.
        /// </summary>
        private SuperInventoryGrid _grid;
        private InventoryCombiner _combiner;
        private InventoryDragDropManager3D _dragDrop;
        private InventoryLevelUpController _levelUp;
        private UIInventoryManagementScreen _screen;
        private Camera _camera;

        /// <summary>
        /// The inventory screen's grid, joined as the game scene joins it: the scene's managers, a
        /// GameLifetimeScope that finds and registers them, the 3D grid built from the character's
        /// starting mask (a one-cell locked border around it), its highlighter, the drag-drop
        /// manager, the combiner and the level-up controller.
        /// </summary>
        private void LoadScene(bool[,] startingMask, bool expansion = false)
        {
            // The config, and below it the grid and the spare slots, come from CharacterStatTests
            // helpers, so these tests share that file's setup.
            var gameConfig = CharacterStatTests.RegisterConfig();
            var mask = ScriptableObject.CreateInstance<ScriptableMask>();
            mask.mask = startingMask;
            var hero = ScriptableObject.CreateInstance<CharacterData>();
            hero.startingInventoryMask = mask;
            var tiers = ScriptableObject.CreateInstance<ColorSchemeCollection>();
            tiers.cellSchemes.colors.Add(new TierScheme.TierColor { tier = ItemRarity.Common });

            // These are built as prefabs before Load. The unlock effect carries an MMF_Player, and
            // the expansion button carries a LevelUpButtonController whose origin and icon are the
            // same child transform with a MeshRenderer.
            var unlockFx = EngineLoop.Prefab("UnlockFx");
            unlockFx.AddComponent<MMF_Player>();
            var expansionButton = EngineLoop.Prefab("ExpansionButton");
            var buttonOrigin = new GameObject("Origin", typeof(MeshRenderer));
            buttonOrigin.transform.SetParent(expansionButton.transform);
            var button = expansionButton.AddComponent<LevelUpButtonController>();
            Set(button, "originTransform", buttonOrigin.transform);
            Set(button, "iconTransform", buttonOrigin.transform);

            EngineLoop.Load(() =>
            {
                var managers = new GameObject("Managers");
                managers.AddComponent<CollectorManager>();
                managers.AddComponent<CursorSetter>();
                var scope = new GameObject("GameLifetimeScope").AddComponent<GameLifetimeScope>();
                Set(scope, "autoRegisterComponents", new List<Transform> { managers.transform });

                // The managers whose services the grid resolves; their own frame loops (the run,
                // the cursor, the sounds, the chest's spare slots) are not part of these rules.
                var dataManager = new GameObject("DataManager").AddComponent<DataManager>();
                Set(dataManager, "enemyManifest", ScriptableObject.CreateInstance<EnemyManifest>());
                var gameManager = new GameObject("TAGameManager").AddComponent<TAGameManager>();
                Set(gameManager, "defaultHeroData", hero);
                Set(gameManager, "_gameConfig", gameConfig);
                var character = new GameObject("CharacterManager").AddComponent<CharacterManager>();
                Set(character, "_characterData", hero);
                var sound = new GameObject("SoundManager", typeof(AudioSource)).AddComponent<SoundManager>();
                sound.soundCollection = ScriptableObject.CreateInstance<SoundCollection>();
                sound.soundCollection.sounds = new List<GameSoundElement>();
                var cursor = new GameObject("CursorManager").AddComponent<CursorManager>();
                var temporary = CharacterStatTests.SpareSlots();
                // Only these five are disabled; the data manager and the components on the
                // Managers object stay enabled.
                foreach (var manager in new Behaviour[] { gameManager, character, sound, cursor, temporary })
                {
                    manager.enabled = false;
                }

                // It is tagged MainCamera so it is the scene's main camera; PointAt later turns it
                // into a top-down orthographic view.
                _camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();

                _grid = CharacterStatTests.Grid();
                var gridObject = _grid.gameObject;
                Set(_grid, "unlockFxPrefab", unlockFx);
                Set(_grid, "colorScheme", tiers);
                // Only the edge-growth test asks for expansion. Without it, the level-up test with
                // a one-cell mask still ends at a 3 x 3 grid.
                if (expansion)
                {
                    var behavior = gridObject.AddComponent<InventoryExpansionBehavior>();
                    Set(behavior, "inventoryGrid", _grid);
                    Set(_grid, "enableExpansionBehavior", true);
                    Set(_grid, "expansionBehavior", behavior);
                }

                // The grid's parent holds the UIInventoryManagementScreen, and the drag-drop
                // manager and the combiner are added beside it on that object. The drag-drop
                // manager manages only this grid.
                var screen = gridObject.transform.parent.gameObject;
                _screen = screen.GetComponent<UIInventoryManagementScreen>();
                _dragDrop = screen.AddComponent<InventoryDragDropManager3D>();
                Set(_dragDrop, "managedInventoryGrids", new List<InventoryGrid> { _grid });
                _combiner = screen.AddComponent<InventoryCombiner>();
                // The level-up controller sits on its own object, which also carries its two
                // feedback players; the expansion button is its button prefab.
                var levelUpObject = new GameObject("LevelUp");
                _levelUp = levelUpObject.AddComponent<InventoryLevelUpController>();
                Set(_levelUp, "buttonPrefab", button);
                Set(_levelUp, "feedbackBeginLevelUp", levelUpObject.AddComponent<MMF_Player>());
                Set(_levelUp, "feedbackFinishLevelUp", levelUpObject.AddComponent<MMF_Player>());
                Set(_levelUp, "EventLanguageChange", ScriptableObject.CreateInstance<VoidEvent>());
                var reroll = new GameObject("Reroll");
                var rerollButton = reroll.AddComponent<UberButton>();
                Set(rerollButton, "button", reroll.AddComponent<Button>());
                Set(rerollButton, "text", reroll.AddComponent<TextMeshProUGUI>());
                Set(_levelUp, "btnReroll", rerollButton);
            });
            Step();
        }

        /// <summary>
        /// Width and height are the unturned footprint: a 2 x 1 Sword placed Down at (1, 1) covers
        /// (1, 1) and (2, 1). Its grid prefab carries a GridItemController with a child Origin
        /// transform.
        /// </summary>
        private static InventoryWeaponData Weapon(string name, int width, int height)
        {
            var gridPrefab = EngineLoop.Prefab(name + "Grid");
            var origin = new GameObject("Origin");
            origin.transform.SetParent(gridPrefab.transform);
            Set(gridPrefab.AddComponent<GridItemController>(), "originTransform", origin.transform);
            var weapon = ScriptableObject.CreateInstance<InventoryWeaponData>();
            weapon.name = name;
            weapon.width = width;
            weapon.height = height;
            weapon.gridPrefab = gridPrefab;
            return weapon;
        }

        /// <summary>
        /// Returns an all-true mask indexed [x, y], with the width as the first index. Mask(3, 2)
        /// opens six cells, which LoadScene's grid puts at (1..3, 1..2).
        /// </summary>
        private static bool[,] Mask(int width, int height)
        {
            var mask = new bool[width, height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    mask[x, y] = true;
                }
            }
            return mask;
        }

        /// <summary>Aims the main camera so that the pointer, which rests at the screen's corner, is over this board point.</summary>
        private void PointAt(float x, float z)
        {
            // Turned 90 degrees about x, the camera looks straight down, with board x to the right
            // and z up on screen. Half the view height is size and half its width is size *
            // aspect, so offsetting the camera by those amounts puts the view's lower-left corner
            // on (x, z). For PointAt(2.5, 1.5) at aspect 2, the camera sits at (12.5, 10, 6.5) and
            // sees x 2.5 to 22.5 and z 1.5 to 11.5.
            const float size = 5f;
            float aspect = Screen.width / (float)Screen.height;
            _camera.orthographic = true;
            _camera.orthographicSize = size;
            _camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            _camera.transform.position = new Vector3(x + size * aspect, 10f, z + size);
        }

        /// <summary>
        /// Asserts that the placement succeeds and returns the GridPlacedItem read back from the
        /// origin cell, so a refused placement fails the test here rather than later.
        /// </summary>
        private GridPlacedItem Place(InventoryItemData data, int x, int y, Dir dir = Dir.Down, ItemRarity rarity = ItemRarity.Common)
        {
            Assert.True(_grid.PlaceItem(new InstancedItem(data, rarity), new Vector2Int(x, y), dir, true));
            return _grid.Grid[new Vector2Int(x, y)].PlacedItem;
        }

        /// <summary>
        /// Returns null when the cell holds no item. Every cell an item covers returns the same
        /// InstancedItem, which is how the tests check footprints.
        /// </summary>
        private InstancedItem At(int x, int y) => _grid.Grid[new Vector2Int(x, y)].PlacedItem?.InstancedItem;

        [Fact]
        public void ItemIsPlacedOnFreeUnlockedCellsAndRefusedOverAnItemALockedCellOrOffTheGrid()
        {
            // A 3 x 2 starting mask: a 5 x 4 grid whose cells (1..3, 1..2) are open.
            LoadScene(Mask(3, 2));
            var sword = Weapon("Sword", 2, 1);
            var first = new InstancedItem(sword, ItemRarity.Common);
            var upright = new InstancedItem(sword, ItemRarity.Common);

            Assert.True(_grid.PlaceItem(first, new Vector2Int(1, 1), Dir.Down, true));
            // Dir.Left at (3, 1) stands the sword upright, the only way it fits in the last column
            // of the open block.
            Assert.True(_grid.PlaceItem(upright, new Vector2Int(3, 1), Dir.Left, true));

            Assert.Same(first, At(1, 1));
            Assert.Same(first, At(2, 1));
            Assert.Null(At(1, 2));
            // Turned a quarter, the 2 x 1 sword stands on (3, 1) and (3, 2).
            Assert.Same(upright, At(3, 1));
            Assert.Same(upright, At(3, 2));
            // Origin cell (1, 1) gives local position (1, 0, 1): grid x maps to local x, and grid
            // y maps to local z.
            Assert.Equal(new Vector3(1f, 0f, 1f), _grid.Grid[new Vector2Int(1, 1)].PlacedItem.transform.localPosition);

            var refused = new InstancedItem(sword, ItemRarity.Common);
            Assert.False(_grid.PlaceItem(refused, new Vector2Int(2, 1), Dir.Down, true)); // over the first sword
            Assert.False(_grid.PlaceItem(refused, new Vector2Int(0, 2), Dir.Down, true)); // (0, 2) is locked
            Assert.False(_grid.PlaceItem(refused, new Vector2Int(-1, 2), Dir.Down, true)); // off the grid
            // (4, 3) is a corner of the 5 x 4 grid and lies in its locked border.
            Assert.False(_grid.PlaceItem(refused, new Vector2Int(4, 3), Dir.Down, true));
            // Both (1, 2) and (2, 2) are open and free, so the same item is accepted here.
            Assert.True(_grid.PlaceItem(refused, new Vector2Int(1, 2), Dir.Down, true));
            Assert.Equal(3, _grid.PlacedItems.Count);
        }

        [Fact]
        public void ShapedItemCoversOnlyTheCellsOfItsMask()
        {
            LoadScene(Mask(3, 2));
            // An L of three cells in a 2 x 2 box: the top right cell is left out.
            var shape = ScriptableObject.CreateInstance<ScriptableMask>();
            // The first index runs along the width, as in Mask; [1, 0] is the only false entry.
            shape.mask = new bool[2, 2];
            shape.mask[0, 0] = shape.mask[0, 1] = shape.mask[1, 1] = true;
            var hook = Weapon("Hook", 2, 2);
            hook.hasMask = true;
            hook.mask = shape;
            // The dagger holds (2, 1), so the hook fits at origin (1, 1) only if its gap falls on
            // that cell.
            var dagger = Place(Weapon("Dagger", 1, 1), 2, 1);

            // Unturned the gap is the top right cell, so the hook would cover the dagger; turned a
            // quarter the gap is the bottom right cell, where the dagger lies.
            Assert.False(_grid.IsItemPlaceable(hook, new Vector2Int(1, 1), Dir.Down));
            var placed = Place(hook, 1, 1, Dir.Left);

            Assert.Same(placed.InstancedItem, At(1, 1));
            Assert.Same(placed.InstancedItem, At(1, 2));
            Assert.Same(placed.InstancedItem, At(2, 2));
            Assert.Same(dagger.InstancedItem, At(2, 1));
        }

        [Fact]
        public void BoughtItemIsInsertedWhereItFitsInSomeDirectionAndNowhereWhenFull()
        {
            LoadScene(Mask(3, 2));
            var dagger = Weapon("Dagger", 1, 1);
            var sword = Weapon("Sword", 2, 1);
            // The daggers fill the four open cells of columns 1 and 2, leaving (3, 1) and (3, 2)
            // free.
            foreach (var cell in new[] { (1, 1), (2, 1), (1, 2), (2, 2) })
            {
                Place(dagger, cell.Item1, cell.Item2);
            }

            // Only the column x = 3 is left, so the sword must stand upright there.
            var insert = _screen.FindInsertPosition(sword);

            Assert.Equal(new Vector2Int(3, 1), insert.position);
            // Dir.Right, like Dir.Left in the first test, stands the 2 x 1 sword upright from (3,
            // 1) over (3, 2).
            Assert.Equal(Dir.Right, insert.dir);

            // With a dagger on (3, 1), only the single cell (3, 2) is free, too small for the
            // sword in any direction, so null is returned.
            Place(dagger, 3, 1);
            Assert.Null(_screen.FindInsertPosition(sword));
        }

        [Fact]
        public void StartingItemsArePackedIntoTheOpenCellsAllOrNone()
        {
            LoadScene(Mask(3, 2));
            var bow = Weapon("Bow", 3, 1);
            Set(bow, "itemID", ItemID.Test);
            var ring = Weapon("Ring", 1, 1);
            Set(ring, "itemID", ItemID.ItemNil);
            var manifest = ScriptableObject.CreateInstance<InventoryItemManifest>();
            manifest.items.AddRange(new InventoryItemData[] { bow, ring });
            InventoryGridHelper helper = null;
            EngineLoop.Load(() =>
            {
                helper = _grid.gameObject.AddComponent<InventoryGridHelper>();
                Set(helper, "inventoryGrid", _grid);
                Set(helper, "inventoryItemManifest", manifest);
            });

            // Two bows and a ring need seven of the six open cells: nothing is placed.
            Assert.False(helper.InsertItemsSmart(new List<(ItemID, ItemRarity)> { (ItemID.Test, ItemRarity.Common), (ItemID.Test, ItemRarity.Common), (ItemID.ItemNil, ItemRarity.Common) }));
            // A refused batch leaves nothing behind, not even the items that would have fit on
            // their own.
            Assert.Empty(_grid.PlacedItems);

            Assert.True(helper.InsertItemsSmart(new List<(ItemID, ItemRarity)> { (ItemID.ItemNil, ItemRarity.Rare), (ItemID.Test, ItemRarity.Common) }));

            Assert.Equal(2, _grid.PlacedItems.Count);
            // The bow covers three cells and the ring one, so four cells hold items.
            Assert.Equal(4, _grid.Grid.AllCellsWhere(c => c.HasPlacedItem).Count());
            Assert.All(_grid.Grid.AllCellsWhere(c => c.HasPlacedItem), cell => Assert.False(_grid.Grid[cell].IsLocked));
            Assert.Equal(ItemRarity.Rare, _grid.PlacedItems.Single(p => p.ItemData == ring).InstancedItem.Rarity);

            // A unique item with no weapon to go before it is placed too.
            var charm = ScriptableObject.CreateInstance<InventoryItemData>();
            charm.width = 1;
            charm.height = 1;
            charm.isUnique = true;
            // The charm is plain InventoryItemData rather than weapon data and borrows the ring's
            // grid prefab; two open cells are still free for it.
            charm.gridPrefab = ring.gridPrefab;
            Set(charm, "itemID", ItemID.WarriDumb);
            manifest.items.Add(charm);
            Assert.True(helper.InsertItemsSmart(new List<(ItemID, ItemRarity)> { (ItemID.WarriDumb, ItemRarity.Common) }));
            Assert.Contains(_grid.PlacedItems, p => p.ItemData == charm);
        }

        [Fact]
        public void SavedInventoryIsReadBackIntoAFreshGridWithItsOpenCellsAndItems()
        {
            // Item data and the manifest are built before the first load and reused after the
            // reset, so Assert.Same can compare the reloaded items with them.
            var sword = Weapon("Sword", 2, 1);
            Set(sword, "itemID", ItemID.Test);
            var dagger = Weapon("Dagger", 1, 1);
            Set(dagger, "itemID", ItemID.ItemNil);
            var manifest = ScriptableObject.CreateInstance<InventoryItemManifest>();
            manifest.items.AddRange(new InventoryItemData[] { sword, dagger });
            LoadScene(Mask(3, 2));
            // (0, 1) lies in the locked border. Unlocking it before saving shows that the saved
            // open cells are restored rather than the new starting mask's.
            _grid.UnlockCell(new Vector2Int(0, 1));
            Place(sword, 3, 1, Dir.Left, ItemRarity.Rare);
            Place(dagger, 0, 1);
            // The data makes a round trip through JsonUtility text, so only what it serializes
            // reaches the fresh grid.
            var json = JsonUtility.ToJson(_grid.Serialize());

            EngineLoop.Reset();
            // The fresh grid starts from a one-cell mask, which gives a 3 x 3 grid, so the larger
            // size and the extra open cells below come from the saved data.
            LoadScene(Mask(1, 1));
            EngineLoop.RegisterAsset("Manifests/InventoryItemManifest", manifest);
            _grid.Deserialize(JsonUtility.FromJson<SerializableInventoryData>(json));

            Assert.Equal(new Vector2Int(5, 4), _grid.GetSizeInventory());
            // The expected open cells are (0, 1) plus the six cells (1..3, 1..2), seven in all.
            var open = new List<Vector2Int> { new Vector2Int(0, 1) };
            for (int x = 1; x <= 3; x++)
            {
                open.Add(new Vector2Int(x, 1));
                open.Add(new Vector2Int(x, 2));
            }
            // Both sides are sorted by x then y, because Assert.Equal compares sequences in order.
            Assert.Equal(open.OrderBy(p => p.x).ThenBy(p => p.y), _grid.Grid.AllCellsWhere(c => !c.IsLocked).OrderBy(p => p.x).ThenBy(p => p.y));
            Assert.Equal(2, _grid.PlacedItems.Count);
            Assert.Same(sword, At(3, 1)?.ItemData);
            // Both cells of the upright sword hold the same item, so the reloaded sword keeps its
            // quarter turn.
            Assert.Same(At(3, 1), At(3, 2));
            Assert.Equal(ItemRarity.Rare, At(3, 1).Rarity);
            Assert.Same(dagger, At(0, 1)?.ItemData);
        }

        [Fact]
        public void DraggedItemMovesToTheCellUnderThePointerAndReturnsWhenTheDropDoesNotFit()
        {
            LoadScene(Mask(3, 2));
            var sword = Weapon("Sword", 2, 1);
            var dagger = Weapon("Dagger", 1, 1);
            var moved = Place(sword, 1, 1);
            var blocker = Place(dagger, 3, 2);

            // Picked up by its right half, dropped with that half over (3, 1).
            PointAt(2.5f, 1.5f);
            // The pick is aimed at 2.5, 1.5 and the drop at 3.5, 1.5, one cell further right, so
            // the sword's origin shifts from (1, 1) to (2, 1).
            _dragDrop.StartedDragging(_grid, moved);
            PointAt(3.5f, 1.5f);
            _dragDrop.StoppedDragging(_grid, moved, false, out _, out _);
            Step();

            Assert.Null(At(1, 1));
            Assert.Same(moved.InstancedItem, At(2, 1));
            Assert.Same(moved.InstancedItem, At(3, 1));
            Assert.Equal(2, _grid.PlacedItems.Count);
            Assert.False(_dragDrop.IsDragging);

            // Dropped with its left half over the dagger: the sword goes back where it was.
            var again = _grid.Grid[new Vector2Int(2, 1)].PlacedItem;
            PointAt(2.5f, 1.5f);
            _dragDrop.StartedDragging(_grid, again);
            // The drop is one cell right and one up from the pick, so the sword would start on the
            // dagger at (3, 2) and run on to the locked (4, 2); it is refused and the sword stays
            // on (2, 1) and (3, 1).
            PointAt(3.5f, 2.5f);
            _dragDrop.StoppedDragging(_grid, again, false, out _, out _);
            Step();

            Assert.Same(moved.InstancedItem, At(2, 1));
            Assert.Same(moved.InstancedItem, At(3, 1));
            Assert.Same(blocker.InstancedItem, At(3, 2));
            Assert.Null(At(2, 2));
            Assert.Equal(2, _grid.PlacedItems.Count);
        }

        [Fact]
        public void CombiningTwoEqualWeaponsRemovesTheHeldOneAndRaisesTheOtherATier()
        {
            LoadScene(Mask(3, 2));
            var sword = Weapon("Sword", 1, 1);
            var held = Place(sword, 1, 1);
            var target = Place(sword, 3, 2);
            _combiner.Initialization();
            int finished = 0;
            // finished counts OnFinishCombine events, so the assertions can check that each
            // combine ended exactly once.
            _combiner.OnFinishCombine += () => finished++;

            _combiner.BeginCombine(held);
            // Combine returning true only accepts the pair; the removal and the tier rise are
            // checked after Step(20).
            Assert.True(_combiner.Combine(target));
            Step(20);

            Assert.Null(At(1, 1));
            Assert.Same(target.InstancedItem, At(3, 2));
            Assert.Equal(ItemRarity.Rare, target.InstancedItem.Rarity);
            Assert.Single(_grid.PlacedItems);
            Assert.Equal(1, finished);
            Assert.Null(_combiner.CombiningItem);

            // Cancelled while the two move together (Back or Next), the combine still ends once.
            held = Place(sword, 1, 1, Dir.Down, ItemRarity.Rare);
            _combiner.BeginCombine(held);
            Assert.True(_combiner.Combine(target));
            _combiner.CancelCombine();
            Step(20);

            Assert.Null(At(1, 1));
            Assert.Equal(ItemRarity.Epic, target.InstancedItem.Rarity);
            Assert.Equal(2, finished);
        }

        [Fact]
        public void CombineIsRefusedForOtherWeaponsOtherTiersAndFromEpicUp()
        {
            LoadScene(Mask(3, 2));
            var sword = Weapon("Sword", 1, 1);
            var axe = Weapon("Axe", 1, 1);
            var commonSword = Place(sword, 1, 1);
            var commonAxe = Place(axe, 2, 1);
            var rareSword = Place(sword, 3, 1, rarity: ItemRarity.Rare);
            var epicSword = Place(sword, 1, 2, rarity: ItemRarity.Epic);
            var otherEpicSword = Place(sword, 2, 2, rarity: ItemRarity.Epic);
            _combiner.Initialization();

            // Each pair breaks one rule: different weapons, different tiers, or both already Epic.
            // Each refused combine is cancelled before the next BeginCombine.
            foreach (var (held, target) in new[] { (commonSword, commonAxe), (commonSword, rareSword), (epicSword, otherEpicSword) })
            {
                _combiner.BeginCombine(held);
                Assert.False(_combiner.Combine(target));
                _combiner.CancelCombine();
            }
            Step(20);

            Assert.Equal(5, _grid.PlacedItems.Count);
            Assert.Equal(ItemRarity.Common, commonAxe.InstancedItem.Rarity);
            Assert.Equal(ItemRarity.Rare, rareSword.InstancedItem.Rarity);
            Assert.Equal(ItemRarity.Epic, otherEpicSword.InstancedItem.Rarity);
        }

        [Fact]
        public void UpgradeItemIsUsedUpToRaiseAWeaponBelowEpic()
        {
            LoadScene(Mask(3, 2));
            // The whetstone is plain item data marked isUpgradeable, borrowing a weapon's grid
            // prefab.
            var whetstone = ScriptableObject.CreateInstance<InventoryItemData>();
            whetstone.isUpgradeable = true;
            whetstone.gridPrefab = Weapon("Whetstone", 1, 1).gridPrefab;
            var sword = Weapon("Sword", 1, 1);
            var stone = Place(whetstone, 1, 1);
            var target = Place(sword, 2, 1);
            var epic = Place(sword, 3, 1, rarity: ItemRarity.Epic);
            _combiner.Initialization();

            _combiner.BeginCombine(stone);
            // The refusal on the Epic sword leaves the stone held, so the same BeginCombine goes
            // on to combine with the Common target.
            Assert.False(_combiner.Combine(epic));
            Assert.True(_combiner.Combine(target));
            Step(20);

            Assert.Null(At(1, 1));
            Assert.Equal(ItemRarity.Rare, target.InstancedItem.Rarity);
            Assert.Equal(ItemRarity.Epic, epic.InstancedItem.Rarity);
            // The stone is used up, leaving two of the three items.
            Assert.Equal(2, _grid.PlacedItems.Count);
        }

        /// <summary>
        /// Lists the ExpansionPosition of every LevelUpButtonController in the scene, sorted by x
        /// then y, so the expected cells below are written in that order.
        /// </summary>
        private List<Vector2Int> Offered() => Object.FindObjectsOfType<LevelUpButtonController>()
            .Select(b => b.ExpansionPosition).OrderBy(p => p.x).ThenBy(p => p.y).ToList();

        /// <summary>
        /// Clicks the one button offered for this cell, failing through Single if none or several
        /// match, then runs one Step before the test continues.
        /// </summary>
        private void Click(Vector2Int cell)
        {
            Object.FindObjectsOfType<LevelUpButtonController>().Single(b => b.ExpansionPosition == cell).EmitOnclick();
            Step();
        }

        [Fact]
        public void LevelUpOffersTheLockedCellsBesideOpenOnesAndUnlocksOnePerPoint()
        {
            // A one-cell mask: a 3 x 3 grid with only (1, 1) open.
            LoadScene(Mask(1, 1));
            var dagger = Weapon("Dagger", 1, 1);
            // Two level-up points are given, and each click below spends one.
            _levelUp.BeginLevelUp(2, _grid);
            Step();

            // With only (1, 1) open, its four neighbours are offered, all inside the 3 x 3 grid.
            Assert.Equal(new[] { new Vector2Int(0, 1), new Vector2Int(1, 0), new Vector2Int(1, 2), new Vector2Int(2, 1) }, Offered());
            // Until it is bought, (2, 1) stays locked, so even a 1 x 1 dagger is refused there.
            Assert.False(_grid.IsItemPlaceable(dagger, new Vector2Int(2, 1), Dir.Down));

            // Buying (2, 1) adds (2, 0) and (2, 2) as neighbours. (3, 1) lies outside the 3 x 3
            // grid, which does not grow without expansion, so it is not offered.
            Click(new Vector2Int(2, 1));

            Assert.False(_grid.Grid[new Vector2Int(2, 1)].IsLocked);
            Assert.True(_grid.IsItemPlaceable(dagger, new Vector2Int(2, 1), Dir.Down));
            // The second point is offered around both open cells.
            Assert.Equal(new[] { new Vector2Int(0, 1), new Vector2Int(1, 0), new Vector2Int(1, 2), new Vector2Int(2, 0), new Vector2Int(2, 2) }, Offered());

            Click(new Vector2Int(1, 2));

            Assert.False(_grid.Grid[new Vector2Int(1, 2)].IsLocked);
            Assert.Equal(3, _grid.Grid.AllCellsWhere(c => !c.IsLocked).Count());
            // The size stays 3 x 3 because this scene has no expansion behaviour.
            Assert.Equal(new Vector2Int(3, 3), _grid.GetSizeInventory());
        }

        [Fact]
        public void LevelUpOnTheEdgeGrowsTheGridByALockedColumnAndItemsKeepTheirCells()
        {
            LoadScene(Mask(1, 1), expansion: true);
            var dagger = Weapon("Dagger", 1, 1);
            var placed = Place(dagger, 1, 1);
            // One point is given, to be spent on (0, 1) on the grid's left edge.
            _levelUp.BeginLevelUp(1, _grid);
            Step();

            Click(new Vector2Int(0, 1));

            // The opened cell lies on the left edge, so a locked column is added beyond it.
            Assert.Equal(new Vector2Int(4, 3), _grid.GetSizeInventory());
            // Every cell shifts one column right: the new column 0 is locked, the bought cell
            // moves from (0, 1) to (1, 1), and the old open (1, 1) moves to (2, 1), so the 3 x 3
            // grid becomes 4 x 3.
            Assert.True(_grid.Grid[new Vector2Int(0, 1)].IsLocked);
            Assert.False(_grid.Grid[new Vector2Int(1, 1)].IsLocked);
            Assert.False(_grid.Grid[new Vector2Int(2, 1)].IsLocked);
            Assert.Equal(2, _grid.Grid.AllCellsWhere(c => !c.IsLocked).Count());
            // The dagger follows the shift: its origin (1, 1) becomes (2, 1), with local position
            // (2, 0, 1).
            Assert.Equal(new Vector2Int(2, 1), placed.GridOrigin);
            Assert.Same(placed.InstancedItem, At(2, 1));
            Assert.Equal(new Vector3(2f, 0f, 1f), placed.transform.localPosition);
        }
    }
}
