/*
 * Drives the inventory screen's item tooltip, stat panel and stat descriptions through a shop
 * opened on a shared game data set, and checks the exact rich-text lines they show. The
 * constructor builds the data, writes two tooltip colours and registers English terms, so every
 * name and text a test expects comes from that term table. Each test shapes items or hero stats
 * first and then calls OpenShop, because the screen and hero fields are set only there. Tooltips
 * are shown, one Step lets them build, and the Lines and Rows helpers read their texts back for
 * comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameStart;
using I2.Loc;
using NORDEVEX;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class TooltipTests : EngineTest
    {
        // The tooltip colours as hex: label, plain value, bonus, the base value beside a bonus, the panel's positive value, negative.
        private const string Label = "808080", Plain = "FFFFFF", Bonus = "00FF00", Base = "0000FF", Cyan = "00FFFF", Negative = "FF0000";

        /// <summary>
        /// Made fresh by each test's constructor; tests change its items and hero stats in place
        /// before the shop opens.
        /// </summary>
        private readonly GameData _data;
        /// <summary>
        /// Both of these are set by OpenShop and stay null until it runs.
        /// </summary>
        private UIInventoryManagementScreen _screen;
        private CharacterManager _hero;

        /// <summary>
        /// The terms are added before any test opens the shop, so each text in the table is what a
        /// tooltip shows, such as Item_Name_Test giving Sword.
        /// </summary>
        public TooltipTests()
        {
            _data = ShopTests.ShopData();
            // Its return value is dropped here; the call is made for the colours it writes into
            // the manifest.
            Style();
            var terms = new LanguageSourceData();
            terms.languages.Add("English");
            foreach (var (term, text) in new[]
                     {
                         ("Item_Name_Test", "Sword"), ("Item_Tag_Blade", "blade"), ("Item_Stat_Damage", "Damage"), ("Item_Stat_DPS", "DPS"),
                         ("Item_Stat_CritChance", "Crit chance"), ("Item_Stat_CritModifier", "Crit damage"), ("Item_Stat_Range", "Range"),
                         ("Item_Stat_LifeSteal", "Life steal"), ("Item_Stat_AttackSpeed", "Attack speed"), ("Item_Stat_IncreasedGold", "Gold"),
                         ("Item_Name_ItemNil", "Ring"), ("Item_Name_WarriDumb", "Potion"), ("PowerUpStat_Armor", "Armor"),
                         ("PowerUpStat_MoveSpeed", "Move speed"), ("PowerUpStat_Dodge", "Dodge"), ("PowerUpStat_Curse", "Curse"),
                         ("PowerUpStat_EnemyAmount", "Enemies"), ("ROUTINE_StatIncrease", "Raises a stat by {0}"), ("UI_ContextMenu_Use", "Use"),
                         ("Item_Description_Test", "Burns {SECONDARY_ProcChance} of foes {SECONDARY_ProcAmount} times; {RULE_PowerUp@0@0} armor and {RULE_PowerUp@0@1} move speed beside a blade."),
                         ("Character_currentHealth_Stat", "Health"), ("Character_armor_Stat", "Armor"), ("Character_critChance_Stat", "Crit chance"),
                         ("Character_critChance_Stat_Description_Positive", "Crits {0}% more often")
                     })
            {
                // Each term holds one text, for the single language added above.
                terms.terms.Add(new TermData { Term = term, Languages = new[] { text } });
            }
            LocalizationManager.AddSource(terms);
        }

        /// <summary>The start's tooltip style, the stat panel's base value in blue and its positive value in cyan.</summary>
        private static UITooltipStyleManifest Style()
        {
            // The colours are written onto the loaded manifest itself; no copy is made here.
            var style = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            style.colorPanelTextStatColor = Color.blue;
            style.colorPanelTextStatValue = Color.cyan;
            return style;
        }

        /// <summary>
        /// The cast throws if the Sword entry is not a weapon; List.Find returns null when no item
        /// has the name, so Item gives null for a missing name.
        /// </summary>
        private InventoryWeaponData Sword => (InventoryWeaponData)Item("Sword");

        private InventoryItemData Item(string name) => _data.itemManifest.items.Find(item => item.name == name);

        /// <summary>
        /// The tooltip belongs to the screen, so it is reachable only once OpenShop has set
        /// _screen.
        /// </summary>
        private UIItemInfo Tooltip => Get<UIItemInfo>(_screen, "uiItemInfo");

        /// <summary>The texts of the tooltip's lines under one of its parts (content, description, custom).</summary>
        private List<string> Lines(string part = "contentTransform")
        {
            // Each direct child counts as one line, read from its first text in children; children
            // with no text component or an empty text are skipped, so blank rows never appear in
            // the expected arrays.
            return Get<Transform>(Tooltip, part).Cast<Transform>().Select(line => line.GetComponentInChildren<TextMeshProUGUI>())
                .Where(text => text != null && text.text != "").Select(text => text.text).ToList();
        }

        /// <summary>The stats panel's rows (the inventory's by default): each stat's name and value text.</summary>
        private List<(string, string)> Rows(UIStatPanel panel = null)
        {
            // With no panel given, the inventory screen's own stat panel is read.
            panel ??= Get<UIStatPanel>(_screen, "uiStatPanel");
            // Children without a StatValue component are skipped.
            return Get<Transform>(panel, "contentTransform").Cast<Transform>().Select(row => row.GetComponent<StatValue>()).Where(row => row != null)
                .Select(row => (Get<TextMeshProUGUI>(row, "textName").text, Get<TextMeshProUGUI>(row, "textValue").text)).ToList();
        }

        /// <summary>
        /// Opens the first floor's shop with the hero's stats (the start's stats panel lists health, armor and
        /// crit chance).
        /// </summary>
        private void OpenShop(Action<CharacterStat> stat = null)
        {
            // Hero stats are set before the shop opens, so the hero found afterwards already
            // carries them.
            Hero(stat);
            _screen = ShopTests.OpenShop(_data);
            // FindObjectOfType returns the first CharacterManager it finds, so a second one in the
            // scene could be picked instead.
            _hero = UnityEngine.Object.FindObjectOfType<CharacterManager>();
        }

        /// <summary>The hero's stats, with 20 max health.</summary>
        private void Hero(Action<CharacterStat> stat)
        {
            // The callback runs first, so a test cannot change max health: 20 is written after it
            // every time.
            stat?.Invoke(_data.character.stat);
            _data.character.stat.maxHealthBase = 20f;
        }

        /// <summary>A weapon of one tier: its damage (with a share of the melee power), attack speed and crit.</summary>
        private static void Weapon(InventoryWeaponData weapon, float damage, float strengthScale, float attackSpeed, float critChance, float critModifier)
        {
            // Every weapon set up here takes the Test item ID, matching the Item_..._Test terms
            // registered in the constructor.
            Set(weapon, "itemID", ItemID.Test);
            // Each call appends one tier to each list, so a second call on the same weapon adds a
            // second tier and leaves the first in place.
            weapon.damage.Add(new TieredDamage { baseDamage = damage, strengthScale = strengthScale });
            weapon.attackSpeed.Add(new TieredValue { value = attackSpeed });
            weapon.critChance.Add(new TieredValue { value = critChance });
            weapon.critModifier.Add(new TieredValue { value = critModifier });
        }

        /// <summary>
        /// The label's colour tag is left open, and the value part brings its own tags, so
        /// Line("Damage", "x") gives &lt;color=#808080&gt;Damage: x.
        /// </summary>
        private static string Line(string label, string value) => $"<color=#{Label}>{label}: {value}";

        [Fact]
        public void AWeaponInTheHerosGridShowsItsDamageWithTheHerosBonusMarked()
        {
            // Expected values trace as: damage 10 + 0.5 × melee power 10 = 15; DPS 15 at one
            // attack a second = 15.0; crit chance 5% + the hero's 10 = 15%; crit modifier 1.5
            // prints as 150%. Only values the hero raises get the bonus | base pair.
            Weapon(Sword, 10f, 0.5f, 1f, 0.05f, 1.5f);
            OpenShop(stat =>
            {
                stat.meleePower = 10f;
                stat.critChance = 10f;
            });
            var placed = CharacterStatTests.Place(_hero, Sword, 0, 0);

            placed.ShowTooltip(true);
            // One step lets the tooltip build its lines before they are read.
            Step();

            Assert.Equal(new[]
            {
                "Sword", "Blade",
                Line("Damage", $"<color=#{Bonus}>15</color> | <color=#{Base}>10</color>"),
                Line("DPS", $"<color=#{Bonus}>15.0</color> | <color=#{Base}>10.0</color>"),
                Line("Crit chance", $"<color=#{Bonus}>15%</color> | <color=#{Base}>5%</color>"),
                Line("Crit damage", $"<color=#{Plain}>150%</color>"),
                Line("Range", $"<color=#{Plain}>20"),
                Line("Attack speed", $"<color=#{Plain}>1s</color>")
            }, Lines());
            Assert.Equal(1f, Get<CanvasGroup>(Tooltip, "canvasGroup").alpha);

            // Alpha 1 meant visible; hiding drops it to 0 at once, with no Step in between.
            placed.ShowTooltip(false);
            Assert.Equal(0f, Get<CanvasGroup>(Tooltip, "canvasGroup").alpha);
        }

        [Fact]
        public void TheStatsPanelListsTheHerosCurrentStats()
        {
            OpenShop(stat => stat.armor = 1f);

            // Health reads current / max, full at the 20 max health that Hero sets; crit chance
            // stays 0 because nothing raises it here.
            Assert.Equal(new[] { ("Health", "20 / 20"), ("Armor", "1"), ("Crit chance", "0") }, Rows());

            var amulet = Item("Amulet");
            // Armor 1 + 2 = 3; HealHP 5 lifts max health to 25 while current health stays 20,
            // which gives 20 / 25.
            amulet.powerups.Add(CharacterStatTests.Up(PowerUpStatID.Armor, 2f));
            amulet.powerups.Add(CharacterStatTests.Up(PowerUpStatID.HealHP, 5f));
            CharacterStatTests.Place(_hero, amulet, 0, 0);

            Assert.Equal(new[] { ("Health", "20 / 25"), ("Armor", "3"), ("Crit chance", "0") }, Rows());
        }

        [Fact]
        public void AnOfferInTheShopShowsTheWeaponsStatsWithTheHerosBonuses()
        {
            // Every weapon in the manifest gets the same tier, so whichever weapon the shop offers
            // shows these values.
            foreach (var weapon in _data.itemManifest.items.OfType<InventoryWeaponData>())
            {
                Weapon(weapon, 10f, 0.5f, 1f, 0.05f, 1.5f);
                weapon.lifeSteal.Add(new TieredValue { value = 0.1f });
            }
            OpenShop(stat =>
            {
                stat.meleePower = 10f;
                // Attack speed 100 halves the one-second interval to 0.5s, so DPS becomes damage
                // 15 / 0.5 = 30.0; crit chance is not raised, so it prints plain.
                stat.attackSpeed = 100f;
            });
            // Picks the first offer whose item is a weapon; First throws if the shop offers none.
            var offer = Get<UIShopPresenter>(_screen, "shopPresenter").Items3D.First(item => item.InstancedItem.ItemData is InventoryWeaponData);

            offer.ShowTooltip(true);
            Step();

            Assert.Equal(new[]
            {
                "Sword", "Blade",
                Line("Damage", $"<color=#{Bonus}>15</color> | <color=#{Base}>10</color>"),
                Line("DPS", $"<color=#{Bonus}>30.0</color> | <color=#{Base}>10.0</color>"),
                Line("Crit chance", $"<color=#{Plain}>5%</color>"),
                Line("Crit damage", $"<color=#{Plain}>150%</color>"),
                Line("Range", $"<color=#{Plain}>20"),
                Line("Life steal", $"<color=#{Plain}>10%</color>"),
                // Fewer seconds between attacks is a gain too.
                Line("Attack speed", $"<color=#{Bonus}>0.5s</color> | <color=#{Base}>1s</color>")
            }, Lines());
            Assert.Equal(1f, Get<CanvasGroup>(Tooltip, "canvasGroup").alpha);
        }

        [Fact]
        public void PowerUpLinesAreSignedAndReverseStatsTakeTheOtherColour()
        {
            // The item takes the ItemNil ID, whose name term reads Ring.
            var ring = Item("Ring");
            Set(ring, "itemID", ItemID.ItemNil);
            // Colours are judged per stat: gains are green and losses red, so +10 curse is red and
            // -1 enemies is green; move speed and dodge print with a percent sign.
            ring.powerups.AddRange(new[]
            {
                CharacterStatTests.Up(PowerUpStatID.Armor, 2f), CharacterStatTests.Up(PowerUpStatID.MoveSpeed, 20f),
                CharacterStatTests.Up(PowerUpStatID.Dodge, -5f), CharacterStatTests.Up(PowerUpStatID.Curse, 10f),
                CharacterStatTests.Up(PowerUpStatID.EnemyAmount, -1f), CharacterStatTests.Up(PowerUpStatID.Armor, 1f)
            });
            OpenShop();

            CharacterStatTests.Place(_hero, ring, 0, 0).ShowTooltip(true);
            Step();

            // The two armor power-ups make one line.
            Assert.Equal(new[]
            {
                "Ring",
                $"<color=#{Bonus}>+3</color> Armor",
                $"<color=#{Bonus}>+20%</color> Move speed",
                $"<color=#{Negative}>-5%</color> Dodge",
                $"<color=#{Negative}>+10</color> Curse",
                $"<color=#{Bonus}>-1</color> Enemies"
            }, Lines());
        }

        [Fact]
        public void TheDescriptionFillsItsPlaceholdersFromTheItemsTierAndRules()
        {
            // Placeholders trace as: BurnChance 0.25 gives 25% for SECONDARY_ProcChance, ProcCount
            // 3 gives 3 for SECONDARY_ProcAmount, and RULE_PowerUp@0@0 and @0@1 take the first
            // rule's first and second power-ups, +3 armor and +25% move speed from 0.25.
            Weapon(Sword, 10f, 0f, 1f, 0f, 1f);
            Sword.hasDescription = true;
            Sword.secondaryStats.Add(new KeyedTieredValue { statID = ItemStatID.BurnChance, value = 0.25f });
            Sword.secondaryStats.Add(new KeyedTieredValue { statID = ItemStatID.ProcCount, value = 3f });
            Sword.combinationData.rules.Add(new CombinationRule
            {
                powerUps = { CharacterStatTests.Up(PowerUpStatID.Armor, 3f), CharacterStatTests.Up(PowerUpStatID.MoveSpeed, 0.25f) }
            });
            var ring = Item("Ring");
            Set(ring, "itemID", ItemID.ItemNil);
            ring.hasDescription = true;
            ring.description = "A plain ring.";
            OpenShop();

            CharacterStatTests.Place(_hero, Sword, 0, 0).ShowTooltip(true);
            Step();
            // Description lines are read under descriptionItem, not the content part.
            Assert.Equal(new[] { "<color=#FFEB04>Burns 25% of foes 3 times; +3 armor and +25% move speed beside a blade." }, Lines("descriptionItem"));

            // An item whose description has no term shows its own text.
            CharacterStatTests.Place(_hero, ring, 1, 0).ShowTooltip(true);
            // The ring goes into a second cell, so both items stay in the grid.
            Step();
            Assert.Equal(new[] { "<color=#FFEB04>A plain ring." }, Lines("descriptionItem"));
        }

        [Fact]
        public void AnItemStatLineAddsThePowerUpsTheGridGivesTheWeaponToItsOwnValue()
        {
            Weapon(Sword, 10f, 0f, 1f, 0f, 1f);
            // The weapon's own gold 10 plus the rule's 5 gives 15, which is shown as a bonus over
            // the base 10.
            Sword.secondaryStats.Add(new KeyedTieredValue { statID = ItemStatID.IncreasedGold, value = 10f });
            // With no item in its mask, the weapon gives itself 5 more gold.
            Sword.combinationData.rules.Add(new CombinationRule
            {
                effectType = CombinationEffectType.EffectOnOtherItems, negate = true, modifyWeapons = true,
                itemPowerUps = { new ItemPowerUp { itemStatID = ItemStatID.IncreasedGold, value = 5f } }
            });
            OpenShop();

            CharacterStatTests.Place(_hero, Sword, 0, 0).ShowTooltip(true);
            Step();

            Assert.Contains($"Gold: <color=#{Bonus}>15</color> | <color=#{Base}>10</color>", Lines());
        }

        [Fact]
        public void ProjectileCountsAreMarkedBesideTheDamage()
        {
            // Builds lines directly, with no screen, from the same style manifest and the weapon
            // stat format manifest.
            var builder = new TooltipBuilder(Style(), Resources.Load<WeaponStatFormatManifest>("Manifests/WeaponStatFormatManifest"));

            // More projectiles than the weapon's own mark the damage as a bonus, each count beside its value.
            builder.AddStatLine("Damage", 10f, 0f, "", 10f, true, WeaponStatType.Damage, projectile: 3f, intrinsicValue: 2f);
            // A single projectile gets no marker.
            builder.AddStatLine("Damage", 10f, 0f, "", 10f, true, WeaponStatType.Damage, projectile: 1f, intrinsicValue: 1f);
            // The projectile counts are equal at 3, so here the bonus marking comes from the value
            // 12 against the base 10.
            builder.AddStatLine("Damage", 12f, 2f, "", 10f, true, WeaponStatType.Damage, projectile: 3f, intrinsicValue: 3f);

            Assert.Equal(new[]
            {
                Line("Damage", $"<color=#{Bonus}>10x3</color> | <color=#{Base}>10x2</color>"),
                Line("Damage", $"<color=#{Plain}>10</color>"),
                Line("Damage", $"<color=#{Bonus}>12x3</color> | <color=#{Base}>10x3</color>")
            }, builder.Lines.Select(line => line.left));
        }

        [Fact]
        public void PointingAtAStatRowShowsItsDescriptionWithTheValueAfterTheDelay()
        {
            OpenShop(stat => stat.critChance = 10f);
            var panel = Get<UIStatPanel>(_screen, "uiStatPanel");
            // Single throws unless exactly one row has the critChance ID.
            var row = Get<Transform>(panel, "contentTransform").GetComponentsInChildren<StatValue>().Single(value => value._ID == "critChance");
            // Passing true also finds inactive objects, which is needed because the description
            // starts hidden.
            var description = UnityEngine.Object.FindObjectOfType<UIDescriptionStat>(true);

            row.OnPointerEnter(new PointerEventData());
            // Still hidden after 20 steps and shown after 35, so the hover delay falls between
            // those frame counts.
            Step(20);
            Assert.False(description.gameObject.activeSelf);
            Step(15);

            Assert.True(description.gameObject.activeSelf);
            Assert.Equal("Crit chance", Get<TextMeshProUGUI>(description, "statName").text);
            // The value 10 fills the term's {0}, drawn in the stat panel's positive-value colour
            // that Style set to cyan.
            Assert.Equal($"Crits <color=#{Cyan}>10</color>% more often", Get<TextMeshProUGUI>(description, "statDescription").text);

            // Leaving the row hides the description at once, with no Step.
            row.OnPointerExit(new PointerEventData());
            Assert.False(description.gameObject.activeSelf);
        }

        [Fact]
        public void UsingAConsumableRaisesAStatAndItsRowShowsTheNewValueInTheFlashColour()
        {
            // The manifest's Belt item takes the WarriDumb ID, whose name term reads Potion.
            var potion = Item("Belt");
            Set(potion, "itemID", ItemID.WarriDumb);
            potion.isConsumable = true;
            var raise = ScriptableObject.CreateInstance<StatIncreaseRoutine>();
            raise.i2Key = "StatIncrease";
            raise.availablePowerUps = new List<PowerUpStatID> { PowerUpStatID.Armor };
            // The routine's text comes from the ROUTINE_StatIncrease term, and the value 2 fills
            // its {0}, as the tooltip's second line shows.
            potion.routines.Add(new ParameterizedRoutine { routine = raise, value = 2f });
            OpenShop(stat => stat.armor = 1f);

            CharacterStatTests.Place(_hero, potion, 0, 0).ShowTooltip(true);
            Step();
            Assert.Equal(new[] { "Potion", "Raises a stat by 2" }, Lines());

            // The Use button is found by its label text among the tooltip's context menu buttons.
            var use = Get<UIContextMenu>(Tooltip, "contextMenu").ListBtn.Single(button => button.GetComponentInChildren<TextMeshProUGUI>().text == "Use");
            use.GetComponent<Button>().onClick.Invoke();

            var armor = Get<Transform>(Get<UIStatPanel>(_screen, "uiStatPanel"), "contentTransform").GetComponentsInChildren<StatValue>().Single(value => value._ID == "armor");
            var text = Get<TextMeshProUGUI>(armor, "textValue");
            // Armor 1 + 2 = 3 is first drawn red; after 70 steps it is white again, and the used
            // potion has left the grid.
            Assert.Equal("3", text.text);
            Assert.Equal(Color.red, text.color);
            Assert.Empty(_hero.InventoryGrid.GetComponent<InventoryGrid>().AllInstancedItems());
            Step(70);
            Assert.Equal(Color.white, text.color);
        }
    }
}
