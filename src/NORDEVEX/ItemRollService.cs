/*
 * Builds a per-run pool of rollable items and draws shop offers from it: weapons are grouped into
 * one weighted catalog per tag, and other items go into a flat accessory list. Initialization
 * hooks PrepareForRun to run start, which reseeds the random source, clears purchase counts and
 * rebuilds both pools, so Roll and RollAccessories return nothing until a run has started. Roll
 * picks a tag, boosted for tags already owned, then an item from that tag's table filtered by
 * rarity and exclusions, with two fallbacks. RollAccessories draws from the accessory list,
 * weighting items with preferred character tags. Purchases recorded through RegisterPurchase lower
 * the chance of items with a dynamic roll modifier.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VContainer;
using VContainer.Unity;

namespace NORDEVEX
{
    public class ItemRollService : MonoBehaviour, IInitialization
    {
        /// <summary>
        /// Returns true only when unlock data exists for the item and the provider reports it as
        /// not unlocked; with no data present the result is false. BuildCatalog drops every item
        /// for which this returns true.
        /// </summary>
        public bool IsItemRewardLocked(InventoryItemData item)
        {
            var isLocked = _collectorManager.IsItemUnlocked(item, out var isDataPresent);
            return !isLocked && isDataPresent;
        }

        /// <summary>
        /// One entry of the tag-chance snapshot that Roll and RollWeaponTest record while
        /// inspectTagTable is set: the tag and the chance it was added to the tag table with.
        /// </summary>
        [System.Serializable]
        public struct InspectTag
        {
            public ItemTag tag;
            public float chance;
        }

        [SerializeField] private InventoryItemManifest inventoryItemManifest;
        [SerializeField] private TagManifest tagManifest;
        [SerializeField] private GameConfig gameConfig;

        /// <summary>
        /// One entry per weapon tag, rebuilt by BuildCatalog at each run start; a weapon with
        /// several tags appears in each of its tags' entries. The key count sets the base tag
        /// chance in Roll.
        /// </summary>
        private Dictionary<ItemTag, CatalogItem> _catalog = new Dictionary<ItemTag, CatalogItem>();
        /// <summary>
        /// Times each item data was bought this run, keyed by the item data reference and cleared
        /// in PrepareForRun. Feeds the dynamic roll modifier and the exclusion of purchased unique
        /// items in Roll.
        /// </summary>
        private Dictionary<InventoryItemData, int> _purchaseCounter = new Dictionary<InventoryItemData, int>();
        
        /// <summary>
        /// BuildCatalog clears it with the catalog, so a second run start does not add the same
        /// accessories once more.
        /// </summary>
        private List<InventoryItemData> _accessoryItems = new List<InventoryItemData>();

        /// <summary>
        /// Holds only the tag chances of the most recent Roll or RollWeaponTest call, because both
        /// clear it before refilling, and only while inspectTagTable is set.
        /// </summary>
        private List<InspectTag> inspectedTagTables = new List<InspectTag>();
        
        private IInventoryManager _inventoryManager;
        private IGameStateProvider _gameStateProvider;
        private IUnlockStatusProvider _collectorManager;
        private ICharacterStatProvider _statProvider;

        /// <summary>
        /// Seeded in PrepareForRun, so it is null until the first run start; every rarity, tag and
        /// item draw in this class uses it.
        /// </summary>
        private URandom _random;
        
        /// <summary>
        /// When true, tag chance snapshots are collected into inspectedTagTables; the rolls
        /// themselves do not read it.
        /// </summary>
        [SerializeField]
        private bool inspectTagTable;
        
        /// <summary>
        /// Weapons sharing one tag, plus a prebuilt table over all of them that ignores rarity and
        /// exclusions; chanceTable stays null until BuildChanceTable runs at the end of
        /// BuildCatalog.
        /// </summary>
        public class CatalogItem
        {
            public ItemTag itemTag;
            public List<InventoryItemData> items;
            public ChancefTable<InventoryItemData> chanceTable;

            /// <summary>
            /// Gives each item 1 divided by its tag count, so an item filed under three tags gets
            /// 1/3 in each of the three catalogs and its chances across catalogs add up to 1, the
            /// same as a single-tag item. RollOne uses this table only in its last fallback.
            /// </summary>
            public void BuildChanceTable()
            {
                chanceTable = new ChancefTable<InventoryItemData>();
                foreach (var item in items)
                {
                    var itemChance = item.tags.Count > 1 ? 1f / item.tags.Count : 1f;
                    chanceTable.AddRange(itemChance, item);
                }
            }
            
            /// <summary>
            /// Builds a new table on each call, so it reflects the current exclusions and purchase
            /// counts. Items are skipped when unique (unless includeUnique is set and targetRarity
            /// is Legendary or higher), when excluded, when their minimum tier is above
            /// targetRarity, or when fixed to a tier other than targetRarity (a fixed tier of None
            /// passes). Kept items start at 1 divided by their tag count and are multiplied by the
            /// unique modifier, their static roll modifier and the purchase reduction.
            /// </summary>
            public ChancefTable<InventoryItemData> BuildChanceTableWithExclusion(ItemRollService rollService, List<InventoryItemData> exclusions, ItemRarity targetRarity, 
                                                                          bool includeUnique, float uniqueItemChanceMod)
            {
                var chanceTable = new ChancefTable<InventoryItemData>();
                foreach (var item in items)
                {
                    if (item.isUnique && !(includeUnique && targetRarity >= ItemRarity.Legendary)) continue;

                    if (exclusions.FindIndex(x => x == item) != -1) continue;
                    
                    if (item.tierSetting.hasMinimumTier && item.tierSetting.mininumTier > targetRarity) continue;
                
                    if (item.tierSetting.fixedTierItem && item.tierSetting.fixedTier != targetRarity && item.tierSetting.fixedTier != ItemRarity.None) continue;
                
                    var itemChance = item.tags.Count > 1 ? 1f / item.tags.Count : 1f;
                    
                    if (item.isUnique)
                    {
                        itemChance *= uniqueItemChanceMod;
                    }
                    
                    if (item.rollSetting.hasRollModifier)
                    {
                        itemChance *= item.rollSetting.rollChanceModifier;
                    }

                    // Example: a reduction of 0.25 per purchase with 2 purchases gives 1 - 0.5 =
                    // 0.5. From 4 purchases on, the factor is clamped to 0 instead of going
                    // negative, and the item is still added with zero chance.
                    if (item.rollSetting.hasDynamicRollModifier && item.rollSetting.chanceReductionPerPurchase > 0f)
                    {
                        var modifier = Mathf.Max(0, 1f - rollService.GetPurchaseCount(item) * item.rollSetting.chanceReductionPerPurchase);
                        itemChance *= modifier;
                    }
                
                    chanceTable.AddRange(itemChance, item);
                }
                return chanceTable;
            }
        }

        /// <summary>
        /// Resolves its dependencies from the shared container, then hooks PrepareForRun to run
        /// start. It has to run before a run starts; otherwise that run gets no catalog and no
        /// seeded random source.
        /// </summary>
        public void Initialization()
        {
            Debug.Log("ItemRollService Init");
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _collectorManager = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
            _statProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            
            _gameStateProvider.OnRunStart += PrepareForRun;
        }

        /// <summary>
        /// All three steps happen before the first roll of the run. Resetting the counts means
        /// earlier purchases no longer reduce chances or exclude unique items.
        /// </summary>
        private void PrepareForRun()
        {
            _random = URandom.CreateSeeded();
            _purchaseCounter.Clear();
            BuildCatalog();
        }

        /// <summary>
        /// Counts by the item's data, so all instances of the same data share one counter; the
        /// first purchase stores 1.
        /// </summary>
        public void RegisterPurchase(InstancedItem item)
        {
            if (_purchaseCounter.ContainsKey(item.ItemData))
            {
                _purchaseCounter[item.ItemData] += 1;
            }
            else
            {
                _purchaseCounter[item.ItemData] = 1;
            }
        }

        /// <summary>
        /// Items never bought return 0, which makes the dynamic reduction factor 1.
        /// </summary>
        public int GetPurchaseCount(InventoryItemData itemData)
        {
            if (!_purchaseCounter.ContainsKey(itemData))
            {
                return 0;
            }

            return _purchaseCounter[itemData];
        }

        /// <summary>
        /// Appends the item to the tag's catalog, creating the catalog on first use; an item
        /// already listed under that tag is not added again.
        /// </summary>
        private void Insert(ItemTag itemTag, InventoryItemData item)
        {
            if (_catalog.ContainsKey(itemTag))
            {
                var catalog = _catalog[itemTag];
                if (catalog.items.Contains(item))
                {
                    return;
                }
                else
                {
                    catalog.items.Add(item);
                }
            }
            else
            {
                var catalog = new CatalogItem
                {
                    itemTag = itemTag,
                    items = new List<InventoryItemData> {item}
                };
                _catalog.Add(itemTag, catalog);
            }
        }

        /// <summary>
        /// Union of the regular tags and meta tags over the given items. Tags outside the catalog
        /// are collected too, but Roll only looks up catalog keys, so they have no effect.
        /// </summary>
        private HashSet<ItemTag> ExtractTags(List<InstancedItem> items)
        {
            var tagsOnHand = new HashSet<ItemTag>();
            
            foreach (var item in items)
            {
                foreach (var itemTag in item.ItemData.tags)
                {
                    tagsOnHand.Add(itemTag);
                }
                foreach (var metaTag in item.ItemData.metaTags)
                {
                    tagsOnHand.Add(metaTag);
                }
            }

            return tagsOnHand;
        }

        /// <summary>
        /// Rebuilds from the manifest for the current character. It drops unique non-weapons, items
        /// the config filter rejects, items the character cannot use, items not unlocked and items
        /// whose reward is still locked. Remaining weapons are filed under each of their tags, and
        /// everything else goes to the accessory list. Clearing both collections first keeps a new
        /// run from stacking on the previous run's entries.
        /// </summary>
        private void BuildCatalog()
        {
            var characterData = _gameStateProvider.CurrentCharacterData;
            var filter = GetItemFilter();
            _catalog.Clear();
            _accessoryItems.Clear();
            foreach (var item in inventoryItemManifest.items)
            {
                var isWeapon = item is InventoryWeaponData;
                if (item.isUnique && !isWeapon)
                {
                    continue;   
                }
                if (!filter.IsValid(item))
                {
                    continue;
                }
                if (!characterData.CanUseItem(item))
                {
                    continue;
                }

                if (!DataManager.Instance.IsItemUnlocked(item.ItemID) || IsItemRewardLocked(item))
                {
                    continue;
                }
                
                if (isWeapon)
                {
                    foreach (var itemTag in item.tags)
                    {
                        Insert(itemTag, item);
                    }
                }
                else
                {
                    _accessoryItems.Add(item);
                }
            }
            // Runs after all inserts, so each table covers the finished item list of its tag.
            foreach (var catalog in _catalog)
            {
                catalog.Value.BuildChanceTable();
            }
        }

        private ItemFilter GetItemFilter()
        {
            return gameConfig.itemFilter;
        }

        /// <summary>
        /// Rolls rollCount weapons. existingItems only steers tag chances. Locked items and unique
        /// items bought this run are excluded, and each rolled item joins the exclusions, so the
        /// primary path in RollOne does not repeat an item within one call. Returns an empty list
        /// when the catalog has no tags.
        /// </summary>
        public List<InstancedItem> Roll(List<InstancedItem> existingItems, int rollCount, int shopLevel, ItemRarityTable.LuckChance luckChance, List<InstancedItem> lockedItems = null)
        {
            var result = new List<InstancedItem>();
            var tagsOnHand = ExtractTags(existingItems);
            var tagCount = _catalog.Keys.Count;
            if (tagCount == 0)
            {
                return result;
            }
            // The base chance is even across tags; for example, 4 tags give 0.25 each.
            var chance = 1f / tagCount;
            
            var exclusionItems = new List<InventoryItemData>();
            if (lockedItems != null && lockedItems.Count > 0)
            {
                foreach (var lockedItem in lockedItems)
                {
                    exclusionItems.Add(lockedItem.ItemData);
                }
            }

            foreach (var purchased in _purchaseCounter.Keys)
            {
                if (purchased.isUnique)
                {
                    exclusionItems.Add(purchased);
                }
            }
            
            // safeTagTable gets the same entries except the tag whose id is "Unique". Only the
            // last fallback in RollOne uses it, and that fallback draws from a tag's full prebuilt
            // table.
            var tagTable = new ChancefTable<ItemTag>();
            var safeTagTable = new ChancefTable<ItemTag>();

            if (inspectTagTable)
            {
                inspectedTagTables.Clear();
            }
            foreach (var itemTag in _catalog.Keys)
            {
                // Owned tags get chance × rollAssist_MedianModifier × (1 + the tag's adjustment).
                // With 4 tags, a modifier of 2 and an adjustment of 0.5, this is 0.25 × 2 × 1.5 =
                // 0.75, against 0.25 for tags not on hand.
                var currentChance = tagsOnHand.Contains(itemTag) ? chance * gameConfig.rollAssist_MedianModifier * (1 + itemTag.rollChanceAdjustmentModifier): chance;
                tagTable.AddRange(currentChance, itemTag);
                if (itemTag._id != "Unique")
                {
                    safeTagTable.AddRange(currentChance, itemTag);
                }

                if (inspectTagTable)
                {
                    inspectedTagTables.Add(new InspectTag()
                    {
                        tag = itemTag,
                        chance = currentChance
                    });
                }
            }
            // Number of attempts per item before RollOne switches to its fallbacks.
            var maxTry = 100;
            for (int i = 0; i < rollCount; i++)
            {
                var instancedItem = RollOne(maxTry, shopLevel, luckChance, tagTable, safeTagTable, exclusionItems);

                exclusionItems.Add(instancedItem.ItemData);
                result.Add(instancedItem);
            }
            return result;
        }

        /// <summary>
        /// Up to maxTry attempts each roll a rarity and a tag, and return an item from that tag's
        /// filtered table once it can roll. If all attempts fail, a warning is logged and the tags
        /// are tried once each in shuffled order, with no exclusions and no unique items. As a last
        /// step, an item is drawn from the prebuilt table of a tag taken from safeTagTable, which
        /// ignores rarity and exclusions.
        /// </summary>
        private InstancedItem RollOne(int maxTry, int shopLevel, ItemRarityTable.LuckChance luckChance, ChancefTable<ItemTag> tagTable, ChancefTable<ItemTag> safeTagTable, List<InventoryItemData> exclusionItems)
        {
            for (int arity = 0; arity < maxTry; arity++)
            {
                var rarity = inventoryItemManifest.itemRarityTable.RollTier(shopLevel, luckChance, _random, false);
                var tag = tagTable.RollWithinMaxRange(_random);
                var catalog = _catalog[tag];
                // A new table is built on each attempt because the rolled rarity changes which
                // items qualify. includeUnique is true here, so unique weapons can appear only on
                // rolls of Legendary or higher.
                var chanceTable = catalog.BuildChanceTableWithExclusion(this, exclusionItems, rarity, true, gameConfig.rollAssist_UniqueItemChanceModifier);
                if (chanceTable.CanRoll)
                {
                    var item = chanceTable.RollWithinMaxRange(_random);
                    var instancedRarity = SelectRarity(rarity, item);
                    return new InstancedItem(item, instancedRarity);
                }

            }
            Debug.LogWarning($"Error: Try roll failed times {maxTry}");
            // With an empty exclusion list, this pass may return items that were excluded above,
            // including locked ones or ones rolled earlier in the same Roll call.
            var dummy = new List<InventoryItemData>();
            foreach (var tag in RGUtility.ShuffleList(_random, _catalog.Keys.ToList()))
            {
                var rarity = inventoryItemManifest.itemRarityTable.RollTier(shopLevel, luckChance, _random, false);
                var catalog = _catalog[tag];
                var chanceTable = catalog.BuildChanceTableWithExclusion(this, dummy, rarity, false, gameConfig.rollAssist_UniqueItemChanceModifier);
                if (chanceTable.CanRoll)
                {
                    var item = chanceTable.RollWithinMaxRange(_random);
                    var instancedRarity = SelectRarity(rarity, item);
                    return new InstancedItem(item, instancedRarity);
                }
            }
            //NOTE: Safeguard, not to throw out an item
            var safeTag = safeTagTable.RollWithinMaxRange(_random);
            var safeCatalog = _catalog[safeTag];
            var safeRarity = inventoryItemManifest.itemRarityTable.RollTier(shopLevel, luckChance, _random, false);
            // Uses the table from BuildChanceTable, so the exclusion, rarity and uniqueness
            // filters no longer apply; SelectRarity still replaces the rolled rarity for
            // fixed-tier items.
            var safeItem = safeCatalog.chanceTable.RollWithinMaxRange(_random);
            var safeInstanceRarity = SelectRarity(safeRarity, safeItem);
            return new InstancedItem(safeItem, safeInstanceRarity);
        }

        /// <summary>
        /// Fixed-tier items keep their configured tier whatever was rolled, so a Common roll for an
        /// item fixed at Legendary yields Legendary. Other items take the rolled rarity.
        /// </summary>
        private ItemRarity SelectRarity(ItemRarity rarity, InventoryItemData item)
        {
            if (item.tierSetting.fixedTierItem)
            {
                return item.tierSetting.fixedTier;
            }

            return rarity;
        }


        /// <summary>
        /// Counts instances in the whole inventory whose data is this exact item data;
        /// RollAccessories and InspectItemList use it to check limited-amount settings.
        /// </summary>
        private int GetInventoryItemCount(InventoryItemData itemData)
        {
            return _inventoryManager.AllInstancedItems().Count(x => x.ItemData == itemData);
        }
        
        /// <summary>
        /// existingItems is not read here. The pool holds accessories still under their inventory
        /// limit and not among lockedItems. Each rolled item's data is removed from the pool after
        /// it is drawn, and the loop stops early once the pool is empty, so the result can be
        /// shorter than rollCount.
        /// </summary>
        public List<InstancedItem> RollAccessories(List<InstancedItem> existingItems, int rollCount, int shopLevel, ItemRarityTable.LuckChance luckChance, List<InstancedItem> lockedItems = null)
        {
            var result = new List<InstancedItem>();

            if (_accessoryItems.Count == 0)
            {
                return result;
            }

            var pool = new List<InventoryItemData>();
            foreach (var item in _accessoryItems)
            {
                // An item with hasLimitedAmount is offered only while the inventory holds fewer
                // than maxAmount of it; for example, maxAmount 2 with 2 owned drops it from the
                // pool.
                var isLimitValid = !item.limitedAmountSetting.hasLimitedAmount ||  GetInventoryItemCount(item) < item.limitedAmountSetting.maxAmount;
                var isLocked = false;
                if (lockedItems != null && lockedItems.Count > 0)
                {
                    if (lockedItems.FindIndex(x => x.ItemData == item) != -1)
                    {
                        isLocked = true;
                    }
                }

                if (isLimitValid && !isLocked)
                {
                    pool.Add(item);
                }
            }

            var maxTry = 100;
            for (int i = 0; i < rollCount; i++)
            {
                if (pool.Count == 0)
                {
                    break;
                }
                var instancedItem = RollOneAccessory(maxTry, pool, shopLevel, luckChance);
                pool.Remove(instancedItem.ItemData);
                result.Add(instancedItem);
            }
            return result;
        }
        
        /// <summary>
        /// Weights pool items so that those carrying any preferred tag get at least keepFactor of
        /// the total weight before roll modifiers. It then applies the same static and
        /// purchase-based modifiers as the weapon tables. rollService is only used for purchase
        /// counts.
        /// </summary>
        private ChancefTable<InventoryItemData> BuildAccessoryChanceTable(ItemRollService rollService, List<InventoryItemData> pool, List<ItemTag> preferredTags, float keepFactor)
        {
            var chanceTable = new ChancefTable<InventoryItemData>();
            if (pool.Count == 0)
            {
                return chanceTable;
            }
            
            //group pool items into positive/negative list
            var preferPoolCount = 0;
            var negativePoolCount = 0;
            foreach (var item in pool)
            {
                if (preferredTags.Any(x => item.HasTag(x)))
                {
                    preferPoolCount++;
                }
                else
                {
                    negativePoolCount++;
                }
            }

            // Example: 10 items, 2 of them preferred, keepFactor 0.5. The share 0.2 is below 0.5,
            // so preferred items weigh 10 × 0.5 / 2 = 2.5 each and the rest 10 × 0.5 / 8 = 0.625
            // each; each group then totals 5, half of the weight. With no preferred items, or a
            // share already at keepFactor, both factors stay 1.
            var preferChanceFactor = 1f;
            var negativeChanceFactor = 1f;
            if (preferPoolCount > 0)
            {
                // if the preferred share already reaches keepFactor, leave the factors unchanged
                if ((float) preferPoolCount / pool.Count < keepFactor) {
                    preferChanceFactor = pool.Count * keepFactor / preferPoolCount;
                    if (negativePoolCount > 0)
                    {
                        negativeChanceFactor = pool.Count * (1 - keepFactor) / negativePoolCount;
                    }
                }
            }

            foreach (var item in pool)
            {
                var rollModifier = 1f;
                if (item.rollSetting.hasRollModifier)
                {
                    rollModifier *= item.rollSetting.rollChanceModifier;
                }

                if (item.rollSetting.hasDynamicRollModifier && item.rollSetting.chanceReductionPerPurchase > 0)
                {
                    var optionEffectModifier = Mathf.Max(0, 1f - rollService.GetPurchaseCount(item) * item.rollSetting.chanceReductionPerPurchase);
                    rollModifier *= optionEffectModifier;
                }

                // A modifier of zero or below is raised to 0.01, so a fully reduced accessory
                // stays in the table at a very low chance.
                if (rollModifier <= 0)
                {
                    rollModifier = 0.01f;
                }
                var isPrefer = preferredTags.Any(x => item.HasTag(x));
                chanceTable.AddRange((isPrefer ? preferChanceFactor : negativeChanceFactor) * rollModifier, item);
            }
            return chanceTable;
        }
        
        /// <summary>
        /// keepFactor combines the config value with the character's preferred-item bonus. Each
        /// attempt rolls a rarity, draws among the pool items allowed at it, and returns that
        /// rarity. After maxTry misses, it steps through rarities from Common up to Legendary and
        /// uses the first one any item allows. If none does, it draws from the whole pool with the
        /// item's minimum valid rarity. Unlike weapons, the returned rarity is not passed through
        /// SelectRarity.
        /// </summary>
        private InstancedItem RollOneAccessory(int maxTry, List<InventoryItemData> pool, int shopLevel, ItemRarityTable.LuckChance luckChance)
        {
            //NOTE: Prefer tag factor + prefer item chance modifier
            var preferTags = _gameStateProvider.CurrentCharacterData.preferredTags;
            var keepPreferPoolFactor = gameConfig.rollAssist_PreferredTagChanceFactor + _statProvider.CharacterStat.preferredItemChanceBonus;
            for (int arity = 0; arity < maxTry; arity++)
            {
                var targetRarity = inventoryItemManifest.itemRarityTable.RollTier(shopLevel, luckChance, _random, false);
                var filterList = pool.Where(x => x.tierSetting.IsTierAllowed(targetRarity)).ToList();
                if (filterList.Count > 0)
                {
                    var chanceTable = BuildAccessoryChanceTable(this, filterList, preferTags, keepPreferPoolFactor);
                    var item = chanceTable.RollWithinMaxRange(_random);
                    return new InstancedItem(item, targetRarity);
                }
            }
            Debug.LogWarning($"Error: Try roll failed times {maxTry}");

            //NOTE: Fallback if no item found for corresponding rarity

            var rarity = ItemRarity.Common;
            // Ascending order means the lowest rarity that any pool item allows is the one used.
            while (rarity <= ItemRarity.Legendary)
            {
                var filterList = pool.Where(x => x.tierSetting.IsTierAllowed(rarity)).ToList();
                if (filterList.Count > 0)
                {
                    var chanceTable = BuildAccessoryChanceTable(this, filterList, preferTags, keepPreferPoolFactor);
                    var item = chanceTable.RollWithinMaxRange(_random);
                    return new InstancedItem(item, rarity);
                }
                rarity++;
            }

            var safeChanceTable = BuildAccessoryChanceTable(this, pool, preferTags, keepPreferPoolFactor);
            var safeItem = safeChanceTable.RollWithinMaxRange(_random);
            return new InstancedItem(safeItem, safeItem.tierSetting.MinimumValidRarity());
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so the holder sees later purchases and the
        /// reset at run start.
        /// </summary>
        private Dictionary<InventoryItemData, int> InspectPurchaseCounter()
        {
            return _purchaseCounter;
        }

        /// <summary>
        /// Logs accessories still under their inventory limit, using the same limit test as
        /// RollAccessories but without the locked-item check.
        /// </summary>
        private void InspectItemList(ItemRarity targetRarity)
        {
            var pool = new List<InventoryItemData>();
            foreach (var item in _accessoryItems)
            {
                var isLimitValid = !item.limitedAmountSetting.hasLimitedAmount ||  GetInventoryItemCount(item) < item.limitedAmountSetting.maxAmount;

                if (isLimitValid)
                {
                    pool.Add(item);
                }
            }
            foreach (var poolItem in pool)
            {
                Debug.Log($"Pool item {poolItem}");
            }
        }
        
        /// <summary>
        /// Calls RollAccessories times times with no owned or locked items and logs each result; it
        /// needs a started run for the random source and the accessory list.
        /// </summary>
        private void RollAccessoryTest(int times, int rollCount = 1, int shopLevel = 1, int luck = 1)
        {
            var luckChance = inventoryItemManifest.itemRarityTable.GetLuckChance(luck);
            for (int i = 0; i < times; i++)
            {
                var items = RollAccessories(new List<InstancedItem>(), rollCount, shopLevel, luckChance);
                foreach (var item in items)
                {
                    Debug.Log($"Rolled {item.ItemData}");
                }
            }
        }

        /// <summary>
        /// Builds even tag tables without the on-hand boost and calls RollOne repeat times. Nothing
        /// is added to the exclusion list, so the same item can come up in several repeats.
        /// </summary>
        private void RollWeaponTest(int repeat, int maxTries, int shopLevel, int luck)
        {
            var luckChance = inventoryItemManifest.itemRarityTable.GetLuckChance(luck);
            
            var tagTable = new ChancefTable<ItemTag>();
            var safeTagTable = new ChancefTable<ItemTag>();
            if (inspectTagTable)
            {
                inspectedTagTables.Clear();
            }
            var tagCount = _catalog.Keys.Count;
            var chance = 1f / tagCount;
            foreach (var itemTag in _catalog.Keys)
            {
                var currentChance = chance;
                tagTable.AddRange(currentChance, itemTag);
                if (itemTag._id != "Unique")
                {
                    safeTagTable.AddRange(currentChance, itemTag);
                }

                if (inspectTagTable)
                {
                    inspectedTagTables.Add(new InspectTag()
                    {
                        tag = itemTag,
                        chance = currentChance
                    });
                }
            }

            var exclusionItems = new List<InventoryItemData>();
            for (int i = 0; i < repeat; i++)
            {
                var item = RollOne(maxTries, shopLevel, luckChance, tagTable, safeTagTable, exclusionItems);
                Debug.Log($"Repeat #{i} => {item.ItemData}");
            }
        }

        /// <summary>
        /// Logs the table a catalog tag would use at targetRarity, with nothing excluded and unique
        /// items allowed. The tag must be a catalog key, otherwise the dictionary lookup throws.
        /// </summary>
        private void InspectTagCatalog(ItemTag tag, ItemRarity targetRarity)
        {
            var catalogTag = _catalog[tag];
            var tabby = catalogTag.BuildChanceTableWithExclusion(this, new List<InventoryItemData>(), targetRarity, true, gameConfig.rollAssist_UniqueItemChanceModifier);
            Debug.Log($"Ranges: {tabby.ranges.Count()}");
            foreach (var range in tabby.ranges)
            {
                Debug.Log($"Range {range.range} item {range.value}");
            }
        }
    }
}
