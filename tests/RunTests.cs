using System.Collections.Generic;
using System.Linq;
using DamageNumbersPro;
using MoreMountains.Tools;
using NORDEVEX;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using SCPE;
using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// A run's floors and the inventory between them, played with typed lines from the main menu:
    /// the first character with its first starting weapon, the walk to the tower gate, its entrance.
    /// </summary>
    public class RunTests : TypedStartTest
    {
        /// <summary>
        /// The main menu's Start, the first archetype's slot and class, its starting selection
        /// confirmed; then 12 units up to the tower gate, whose entrance is taken.
        /// </summary>
        private const string EnterTower = "wait 300\nuse joystick\npress Select 60\npress Select 60\npress Select 60\npress Select 60\n"
            + "hold Left\\ Vertical 1 130\nwait 10\npress EnterGate 30\n";

        private static EntityManager Entities => World.DefaultGameObjectInjectionWorld.EntityManager;
        private static CharacterManager Hero => CharacterManager.Instance;
        private static StateID State => GameStateMachine.Instance.CurrentStateID;

        private static List<Entity> Enemies()
        {
            var entities = Entities.CreateEntityQuery(typeof(UnitStatComponent), typeof(Translation)).ToEntityArray(Allocator.Temp);
            var enemies = entities.ToArray().ToList();
            entities.Dispose();
            return enemies;
        }

        [Fact]
        public void AFloorIsBuiltItsWavesComeAtTheHeroWhoseWeaponKillsThemAndItEndsOnItsTime()
        {
            string hud = Play(EnterTower + "wait 120\nscreen\n");

            // The floor's map pieces, its elevator arrived with the hero, its time counting down.
            var map = Object.FindObjectOfType<LevelManager>().transform.Find("Map Transform");
            Assert.True(map.GetComponentsInChildren<Transform>().Length > 16);
            Assert.True(Object.FindObjectOfType<ElevatorController>().IsReady);
            Assert.Equal(MasterGameState.InGame, TAGameManager.Instance.CurrentMasterGameState);
            Assert.Contains("Time: 0:1", hud);
            Assert.Contains("Health Value: 10/10", hud);

            // The hero stands at the elevator; the first wave comes at it and its dagger strikes.
            float closest = float.MaxValue;
            bool struck = false;
            var seen = new HashSet<Entity>();
            int killed = 0;
            for (int i = 0; i < 120 && killed == 0; i++)
            {
                Play("wait 5\n");
                var enemies = Enemies();
                killed = seen.Count(enemy => !enemies.Contains(enemy));
                seen.UnionWith(enemies);
                foreach (var enemy in enemies)
                {
                    closest = Mathf.Min(closest, Vector3.Distance(Entities.GetComponentData<Translation>(enemy).Value, TAGameManager.Instance.HeroTransform.position));
                }
                struck |= Object.FindObjectsOfType<DamageNumber>().Length > 0;
            }
            Assert.True(killed > 0);
            Assert.True(closest < 2f, $"the enemies came no closer than {closest}");
            Assert.True(struck);

            // Until the last seconds the enemies keep coming: they reach the hero, who is hurt, and
            // drop their gold and experience, which the hero picks up; the HUD shows them.
            string late = Play($"wait {(int)((19f - LevelManager.Instance.ElapsedTime) * 60f)}\nscreen\n");
            Assert.True(LevelManager.Instance.ElapsedTime < 20f);
            Assert.NotEmpty(Enemies());
            Assert.True(Hero.Health < Hero.MaxHealth);
            Assert.True(Hero.Gold > 0);
            Assert.Contains($"Gold: {Hero.Gold}", late);
            Assert.Contains($"Health Value: {Hero.Health:F0}/{Hero.MaxHealth:F0}", late);
            Assert.True(Hero.Experience > 0 || Hero.CharacterLevel > 0);
            var experienceBar = Get<MMProgressBar>(Object.FindObjectOfType<UIDisplayStats>(), "experienceBar");
            Assert.Equal(Hero.Experience / Hero.RequiredExperience(), Get<float>(experienceBar, "_barProgress"), 3);
            Assert.True(Get<Volume>(Object.FindObjectOfType<UIDanger>(), "_targetVolume").profile.TryGet<Danger>(out var danger));
            Assert.True(danger.intensity.value > 0f);

            // The floor's time is up: the stage clears, its enemies gone, and the inventory opens.
            Play("wait 300\n");
            Assert.Empty(Enemies());
            Assert.Equal(StateID.INVENTORY, State);
            Assert.Empty(Errors);
        }

        private static UIShopPresenter Shop => Object.FindObjectOfType<UIShopPresenter>(true);
        private static InventoryMovement Movement => Object.FindObjectOfType<InventoryMovement>();
        private static SuperInventoryGrid Board => Object.FindObjectOfType<SuperInventoryGrid>(true);
        private static UIInventoryManagementScreen Inventory => Object.FindObjectOfType<UIInventoryManagementScreen>(true);
        private static List<UIShopItem3D> Offers => Shop.Items3D.ToList();
        private static List<string> OfferNames => Offers.Select(offer => offer.InstancedItem.ItemData.name).ToList();
        private static UIShopItem3D Selected => Get<GameObject>(Object.FindObjectOfType<ShopMovement>(), "itemSelected")?.GetComponent<UIShopItem3D>();
        private static List<GridPlacedItem> Placed(string name) => Board.AllPlacedItems().Where(item => item.ItemData.name == name).ToList();

        /// <summary>One push of the left stick along an axis ("Horizontal" or "Vertical").</summary>
        private void Stick(string axis, int value) => Play($"hold Left\\ {axis} {value} 1\nwait 10\n");

        /// <summary>
        /// Moves through the shop's offers with the stick until the named one is selected: left
        /// goes round them all (right leaves for the board past the last slot).
        /// </summary>
        private void SelectOffer(string name)
        {
            Assert.Equal(Region.Shop, Movement.CurrentRegion);
            for (int i = 0; i < 6 && Selected?.InstancedItem.ItemData.name != name; i++)
            {
                Stick("Horizontal", -1);
            }
            Assert.True(name == Selected?.InstancedItem.ItemData.name, $"{name} not selected among {string.Join(", ", OfferNames)}");
        }

        /// <summary>From the shop: Switch Left to its reroll button, Select, and up to the shop again.</summary>
        private void Reroll()
        {
            Assert.Equal(Region.Shop, Movement.CurrentRegion);
            Play("press Switch\\ Left 10\n");
            Assert.Equal(Region.Roll, Movement.CurrentRegion);
            Play("press Select 10\n");
            Stick("Vertical", 1);
            Assert.Equal(Region.Shop, Movement.CurrentRegion);
        }

        /// <summary>Moves the board's highlight with the stick to a cell.</summary>
        private void MoveTo(Vector2Int cell) => MoveTo(cell, () => Movement.CurrentHighlightCellPosition);

        /// <summary>Moves with the stick, one push a step, until the position read is the cell.</summary>
        private void MoveTo(Vector2Int cell, System.Func<Vector2Int> position)
        {
            for (int i = 0; i < 16 && position() != cell; i++)
            {
                var step = cell - position();
                if (step.x != 0)
                {
                    Stick("Horizontal", System.Math.Sign(step.x));
                }
                else
                {
                    Stick("Vertical", System.Math.Sign(step.y));
                }
            }
            Assert.Equal(cell, position());
        }

        /// <summary>Opens the context menu of the highlighted item and takes its entry: the stick goes up from the last one.</summary>
        private void Menu(string entry)
        {
            Play("press Open\\ Menu\\ Context 10\n");
            var entries = UIContextMenu.Instance.ListBtn.Select(button => button.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text).ToList();
            Assert.Contains(entry, entries);
            for (int i = entries.Count - 1; i > entries.IndexOf(entry); i--)
            {
                Stick("Vertical", 1);
            }
            Play("press Select 10\n");
        }

        [Fact]
        public void BetweenFloorsTheHeroLevelsUpAndBuysRerollsSellsMovesAndCombinesItemsThenTheNextFloorIsBuilt()
        {
            // The first floor played standing at the elevator, until its stage is cleared.
            Play(EnterTower);
            bool cleared = false;
            for (int i = 0; i < 40 && State != StateID.INVENTORY; i++)
            {
                Play("wait 60\n");
                cleared |= State == StateID.STAGECLEAR;
            }
            Assert.True(cleared);
            Assert.Equal(StateID.INVENTORY, State);
            Assert.Equal(0, LevelManager.Instance.CurrentLevel);

            // The hero levelled: Select opens the focused cell of the level-up on the board.
            Assert.Equal(InventoryState.BeginLevelUp, Inventory.InventoryState);
            int open = Board.Grid.AllCells().Count(cell => !Board.Grid[cell].IsLocked);
            var focused = Get<LevelUpButtonController>(Object.FindObjectOfType<InventoryLevelUpController>(), "btnSelected").ExpansionPosition;
            Play("press Select 60\n");
            Assert.Equal(open + 1, Board.Grid.AllCells().Count(cell => !Board.Grid[cell].IsLocked));
            Assert.False(Board.Grid[focused].IsLocked);

            // The shop, left of the board, where the stick goes through the offers.
            Stick("Horizontal", -1);
            Play("press Switch\\ Left 10\n");
            Assert.Equal(Region.Shop, Movement.CurrentRegion);

            // Buying a common weapon takes its price.
            string weapon = OfferNames.First(name => name == "Sword" || name == "Axe");
            int price = Inventory.GetBuyPrice(Offers.First(offer => offer.InstancedItem.ItemData.name == weapon).InstancedItem);
            int gold = Hero.Gold;
            SelectOffer(weapon);
            Play("press Select 10\n");
            Assert.Equal(gold - price, Hero.Gold);
            Assert.Single(Placed(weapon));
            Assert.DoesNotContain(weapon, OfferNames);

            // A locked ring stays through a reroll, whose price is taken; the others are rolled again.
            SelectOffer("Ring");
            Play("press LockItemShop 10\n");
            Assert.True(Selected.IsLock);
            gold = Hero.Gold;
            Reroll();
            Assert.Equal(gold - 1, Hero.Gold);
            Assert.Contains(Offers, offer => offer.InstancedItem.ItemData.name == "Ring" && offer.IsLock);

            // Unlocked, the ring is rolled again with the rest by the next reroll (2 gold, each one
            // a gold dearer), which the hero repeats until the weapon is offered again, and buys it.
            SelectOffer("Ring");
            Play("press LockItemShop 10\n");
            Assert.False(Selected.IsLock);
            for (int cost = 2; cost == 2 || cost < 6 && !OfferNames.Contains(weapon); cost++)
            {
                gold = Hero.Gold;
                Reroll();
                Assert.Equal(gold - cost, Hero.Gold);
            }
            SelectOffer(weapon);
            gold = Hero.Gold;
            Play("press Select 10\n");
            Assert.Equal(gold - price, Hero.Gold);
            Assert.Equal(2, Placed(weapon).Count);

            // The amulet costs more than the hero has left: its purchase is refused.
            SelectOffer("Amulet");
            gold = Hero.Gold;
            Assert.True(Inventory.GetBuyPrice(Selected.InstancedItem) > gold);
            Play("press Select 10\n");
            Assert.Equal(gold, Hero.Gold);
            Assert.Contains("Amulet", OfferNames);
            Assert.Empty(Placed("Amulet"));

            // On the board: the first weapon's Upgrade, then Select on the second combines them
            // into one of the next tier.
            while (Movement.CurrentRegion == Region.Shop)
            {
                Stick("Horizontal", 1);
            }
            Assert.Equal(Region.Inventory, Movement.CurrentRegion);
            var pair = Placed(weapon);
            MoveTo(pair[0].GridOrigin);
            Menu("Upgrade");
            Assert.Equal(InventoryState.CombineWeapon, Inventory.InventoryState);
            MoveTo(pair[1].GridOrigin);
            Play("press Select 30\n");
            Assert.Single(Placed(weapon));
            Assert.Equal(ItemRarity.Rare, Placed(weapon)[0].InstancedItem.Rarity);

            // The starting dagger moved aside from its menu: off the board, into a waiting slot;
            // down past the board's last row to it, Drag, the stick onto its old cell and Confirm
            // bring it back.
            var daggerCell = Placed("Dagger").Single().GridOrigin;
            MoveTo(daggerCell);
            Menu("Move aside");
            Assert.Empty(Placed("Dagger"));
            var waiting = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporary>();
            Assert.True(waiting.HaveTemporaryWeapon);
            for (int i = 0; i < 6 && Movement.CurrentRegion != Region.Temporary; i++)
            {
                Stick("Vertical", -1);
            }
            Play("press Drag 10\n");
            MoveTo(daggerCell, () => Get<Vector2Int>(Object.FindObjectOfType<InventoryDragDropManager3D>(), "_controllerCurrentGridOrigin"));
            Play("press Confirm 10\n");
            Assert.Equal(daggerCell, Placed("Dagger").Single().GridOrigin);
            Assert.False(waiting.HaveTemporaryWeapon);

            // The starting dagger sold from its menu: gone from the board, its price paid.
            MoveTo(daggerCell);
            gold = Hero.Gold;
            Menu("Sell");
            Assert.Empty(Placed("Dagger"));
            Assert.True(Hero.Gold > gold);

            // The combined weapon dragged, turned and dropped on free cells elsewhere on the board.
            var combined = Placed(weapon)[0];
            var turned = InventoryItemData.GetNextDir(combined.Direction);
            var occupied = Board.AllPlacedItems().Where(item => item != combined)
                .SelectMany(item => item.ItemData.GetGridPositionList(item.GridOrigin, item.Direction)).ToList();
            var cells = Board.Grid.AllCells().ToList();
            bool Free(Vector2Int cell) => cells.Contains(cell) && !Board.Grid[cell].IsLocked && !occupied.Contains(cell);
            var target = cells.First(cell => cell != combined.GridOrigin && combined.ItemData.GetGridPositionList(cell, turned).All(Free));
            MoveTo(combined.GridOrigin);
            Play("press Drag 10\npress Rotate 10\n");
            // While it is dragged, the stick moves the item's cell on the board.
            var dragged = Object.FindObjectOfType<InventoryDragDropManager3D>();
            MoveTo(target, () => Get<Vector2Int>(dragged, "_controllerCurrentGridOrigin"));
            Play("press Confirm 10\n");
            var dropped = Placed(weapon).Single();
            Assert.Same(combined.InstancedItem, dropped.InstancedItem);
            Assert.Equal(target, dropped.GridOrigin);
            Assert.Equal(turned, dropped.Direction);

            // Right of the board, the next floor's button: Select builds the second floor, where the
            // hero fights with the combined weapon.
            Play("press Switch\\ Right 10\n");
            Assert.Equal(Region.NextLevel, Movement.CurrentRegion);
            Play("press Select 10\n");
            for (int i = 0; i < 20 && !(State == StateID.NORMAL && LevelManager.Instance.ElapsedTime > 1f); i++)
            {
                Play("wait 30\n");
            }
            Assert.Equal(1, LevelManager.Instance.CurrentLevel);
            Assert.Equal(StateID.NORMAL, State);
            Assert.Equal(MasterGameState.InGame, TAGameManager.Instance.CurrentMasterGameState);
            Assert.True(Object.FindObjectOfType<ElevatorController>().IsReady);
            Assert.Contains(Object.FindObjectsOfType<ItemPlayerBase>(), player => player.InstancedItem?.ItemData.name == weapon && player.InstancedItem.Rarity == ItemRarity.Rare);
            Assert.Empty(Errors);
        }
    }
}
