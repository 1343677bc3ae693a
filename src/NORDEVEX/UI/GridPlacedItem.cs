/*
 * Represents one item placed on an inventory grid, with its on-screen object and its tooltip.
 * Setup stores the item, instance, grid, origin and direction through SetData, then lays the
 * object out in one of two ways: as a UI RectTransform sized from the grid's cell size, or as a 3D
 * object that spawns the item's grid prefab and connects its GridItemController to the tooltip
 * events. The occupied cells come from ItemData.GetGridPositionList(origin, direction), and the
 * cell lists, adjacency and hit tests are all built on them. BuildTooltip fills a TooltipBuilder
 * with stat, power-up, description and routine lines, then adds context-menu buttons whose
 * callbacks sell, use, combine or move the item. Services are resolved lazily from
 * CoreLifetimeScope.SharedContainer, and SetData or Setup must run before anything reads the item,
 * instance or grid fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX.Collector;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
    // This script goes on the prefab to be instantiated when placing InventoryItemData onto a grid
    // Displays the item sprite, and sets the size according to inventory and parameters set in InventoryItemData
    public class GridPlacedItem : MonoBehaviour
    {
        /// <summary>
        /// Selects which layout branch Setup runs. For a mode other than TwoD or ThreeD, only the
        /// data is stored and the transform is left as it is.
        /// </summary>
        [SerializeField] protected GridPlacedItemMode mode = default;
        /// <summary>
        /// Receives the item sprite, but only in the TwoD branch of Setup.
        /// </summary>
        [SerializeField] protected Image imageItem = default;
        [SerializeField] private Transform contentTransform = default;

        private InventoryGrid inventoryGrid;
        /// <summary>
        /// Static definition of the item: size, sprite, prefab, stats, routines and descriptions.
        /// It is read by the layout, the cell calculations and the tooltip.
        /// </summary>
        protected InventoryItemData itemData;
        /// <summary>
        /// Runtime instance carrying rarity, kill count, tags and power-ups. BuildTooltip also
        /// writes power-up lists back onto it.
        /// </summary>
        protected InstancedItem _instancedItem;
        /// <summary>
        /// Together with _gridOrigin, decides which cells the item covers. Any change is picked up
        /// lazily by GetGridPositionListFast on its next call.
        /// </summary>
        private Dir _direction;
        private Vector2Int _gridOrigin;
        /// <summary>
        /// Resolved on the first BuildTooltip call and reused after that.
        /// </summary>
        private IGameStateProvider _gameStateProvider;
        /// <summary>
        /// Resolved only when a weapon tooltip is built, then cached.
        /// </summary>
        private ICharacterStatProvider _characterStatProvider;

        /// <summary>
        /// Falls back to -1 while no instance is bound, for example before SetData has run.
        /// </summary>
        public int ItemInstanceID => _instancedItem?.InstanceID ?? -1;
        /// <summary>
        /// Also -1 without an instance. BuildTooltip casts this value to float for the kill-count
        /// line.
        /// </summary>
        public int ItemKillCount => _instancedItem?.KillCount ?? -1;

        public Dir Direction => _direction;
        public InventoryGrid InventoryGrid => inventoryGrid;
        public InventoryItemData ItemData => itemData;
        public InstancedItem InstancedItem => _instancedItem;

        /// <summary>
        /// Position in the parent's space. In 3D mode, Setup and UpdateTransform write the anchored
        /// x,y into x and z of this value.
        /// </summary>
        public Vector3 LocalPosition => transform.localPosition;
        public GridPlacedItemMode ItemMode => mode;

        /// <summary>
        /// Assigned only by the ThreeD branch of Setup. While it is null, OriginTransform falls
        /// back to this transform, and the interactability and collider calls do nothing. The
        /// checks use Unity's object truthiness, so a destroyed controller also counts as absent.
        /// </summary>
        protected GridItemController _controller;

        /// <summary>
        /// Cleared by SetData on every rebind. Otherwise it is only changed through IsDrag.
        /// </summary>
        private bool isDrag;

        /// <summary>
        /// Highlight frames added through AddGridList. GetHighlightList hands out this same list,
        /// so callers share and can change it.
        /// </summary>
        private List<InventoryHighlight> highlightList = new();
        /// <summary>
        /// Captures item ID, instance rarity as tier, origin and direction. Both itemData and
        /// _instancedItem must already be set, or the member access throws.
        /// </summary>
        public SerializableGridPlacedItem Serialize()
        {
            return new SerializableGridPlacedItem()
            {
                itemID = this.itemData.ItemID,
                tier = this._instancedItem.Rarity,
                origin = this.GridOrigin,
                direction = this.Direction
            };
        }

        /// <summary>
        /// In 3D mode, Setup subscribes the controller's handlers to these events, so
        /// EmitOnHideTooltip and EmitOnShowTooltip reach the spawned prefab.
        /// </summary>
        public event Action onHideTooltip;
        public event Action onShowTooltip;

        /// <summary>
        /// The setter writes the origin directly and does not touch the cell cache.
        /// GetGridPositionListFast notices the change by comparing values.
        /// </summary>
        public Vector2Int GridOrigin
        {
            get => _gridOrigin;
            set => _gridOrigin = value;
        }

        public bool IsDrag
        {
            get => isDrag;
            set => isDrag = value;
        }

        // for 2D tooltips
        public Transform OriginTransform
        {
            // Gives the controller's transform when a 3D prefab was spawned, otherwise this
            // object's own transform.
            get
            {
                if (_controller != null)
                {
                    return _controller.OriginTransform;
                }

                return transform;
            }
        }

        /// <summary>
        /// Holds the origin and direction for which positionList was computed, so a later call can
        /// tell whether the list is stale.
        /// </summary>
        class PositionCache
        {
            public Dir direction;
            public Vector2Int gridOrigin;
            public List<Vector2Int> positionList;
        }

        /// <summary>
        /// Stays null until the first GetGridPositionListFast call creates it.
        /// </summary>
        private PositionCache _positionCache;
        /// <summary>
        /// Set once Setup has subscribed the controller handlers. OnDestroy checks it so the
        /// handlers are only removed when they were added, and only once.
        /// </summary>
        protected bool _addEvent;
        private IInventoryTooltipManager _inventoryTooltipManager;
        /// <summary>
        /// The first access resolves the manager from the shared container and stores it. Later
        /// accesses reuse the stored instance.
        /// </summary>
        private IInventoryTooltipManager InventoryTooltipManager
            => _inventoryTooltipManager ??= CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>();

        /// <summary>
        /// Filled in Start, so AddCConsumeCount depends on Start having run before a consumable is
        /// used.
        /// </summary>
        private IUnlockStatusProvider _collectorManager;
        private IInventoryActionManager _inventoryActionManager;
        /// <summary>
        /// Lazily resolved and cached in the same way as InventoryTooltipManager, and exposed
        /// publicly.
        /// </summary>
        public IInventoryActionManager InventoryActionManager
            => _inventoryActionManager ??= CoreLifetimeScope.SharedContainer.Resolve<IInventoryActionManager>();

        /// <summary>
        /// Only stores state and clears the drag flag; it changes no transform or visual. Setup
        /// calls this and then does the layout. The cell cache is not reset here, because it
        /// revalidates against origin and direction.
        /// </summary>
        public void SetData(
            InventoryItemData data,
            InstancedItem instancedItem,
            InventoryGrid anInventoryGrid,
            Vector2Int gridOrigin,
            Vector3 anchoredPosition,
            Dir direction)
        {
            itemData = data;
            inventoryGrid = anInventoryGrid;
            _instancedItem = instancedItem;
            _gridOrigin = gridOrigin;

            isDrag = false;
            var cellSize = anInventoryGrid.CellSize;
            _direction = direction;
        }

        /// <summary>
        /// Unity calls Start once, before the object's first frame update. This is where the
        /// unlock-status provider used for consumable events gets resolved.
        /// </summary>
        private void Start()
        {
            _collectorManager = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
        }

        /// <summary>
        /// Reads the cell size from the grid, stores all data through SetData, then lays the object
        /// out according to mode.
        /// </summary>
        public void Setup(
            InventoryItemData data,
            InstancedItem instancedItem,
            InventoryGrid anInventoryGrid,
            Vector2Int gridOrigin,
            Vector3 anchoredPosition,
            Dir direction)
        {
            var cellSize = anInventoryGrid.CellSize;
            SetData(data, instancedItem, anInventoryGrid, gridOrigin, anchoredPosition, direction);

            if (this.mode == GridPlacedItemMode.TwoD)
            {
                RectTransform rectTransform = GetComponent<RectTransform>();

                // Footprint in UI units is cell size times item width and height. For example, a
                // cell size of 64 with a 2×3 item gives 128×192.
                rectTransform.sizeDelta = new Vector2(cellSize * itemData.width, cellSize * itemData.height);
                // The UI branch rotates about Z by the negated angle, while the 3D branch rotates
                // about Y by the positive angle, for the same direction.
                transform.localRotation = Quaternion.Euler(0, 0, -itemData.GetRotationAngle(direction));
                rectTransform.anchoredPosition = anchoredPosition;

                imageItem.sprite = data.sprite;
            }
            else if (this.mode == GridPlacedItemMode.ThreeD)
            {
                // Maps the anchored 2D coordinates onto the ground plane as (x, 0, y), and ignores
                // the z component of anchoredPosition.
                transform.localPosition = new Vector3(anchoredPosition.x, 0, anchoredPosition.y);
                transform.localRotation = Quaternion.Euler(0, itemData.GetRotationAngle(direction), 0);

                // The item's grid prefab is created as a child and centred on this object. Its
                // root is expected to carry the GridItemController read on the next lines.
                var gridSprite = Instantiate(data.gridPrefab, transform);
                gridSprite.transform.localPosition = Vector3.zero;
                _controller = gridSprite.GetComponent<GridItemController>();
                // Gives the controller a back-reference to this placed item.
                _controller.PlacedItem = this;
                _controller.TooltipDelay = 0.2f;

                // Routes the public tooltip events into the controller's handlers, and records the
                // subscription so OnDestroy can undo it.
                onHideTooltip += _controller.EventInternalHideTooltip;
                onShowTooltip += _controller.EventInternalShowTooltip;
                _addEvent = true;
            }
        }

        /// <summary>
        /// Runs when Unity destroys the object, for example after DestroySelf. It detaches the
        /// controller handlers only if 3D Setup attached them.
        /// </summary>
        private void OnDestroy()
        {
            // Protected declaration in child controller need internal event as intermediate
            if (_addEvent)
            {
                onHideTooltip -= _controller.EventInternalHideTooltip;
                onShowTooltip -= _controller.EventInternalShowTooltip;
                _addEvent = false;
            }
        }

        /// <summary>
        /// Uses the same (x, 0, y) mapping as the 3D branch of Setup, but leaves rotation alone. It
        /// logs every move.
        /// </summary>
        public void UpdateTransform(Vector3 anchoredPosition)
        {
            var position = new Vector3(anchoredPosition.x, 0, anchoredPosition.y);
            transform.localPosition = position;
            Debug.Log("Move item " + itemData + " => " + position);
        }

        /// <summary>
        /// Forwarded to the 3D controller only. In 2D mode this does nothing.
        /// </summary>
        public void SetInteractability(bool enable)
        {
            if (_controller)
            {
                _controller.SetInteractability(enable);
            }
        }

        /// <summary>
        /// UI-only repositioning. The object must have a RectTransform.
        /// </summary>
        public void SetAnchoredPosition(Vector2 anchoredPosition)
        {
            var rectTransform = GetComponent<RectTransform>();
            rectTransform.anchoredPosition = anchoredPosition;
        }

        /// <summary>
        /// Builds a new list on every call from the current origin and direction. Callers can keep
        /// or change it freely.
        /// </summary>
        public List<Vector2Int> GetGridPositionList()
        {
            return ItemData.GetGridPositionList(_gridOrigin, _direction);
        }

        /// <summary>
        /// Returns the same list instance on every call, and refills it in place when the origin or
        /// direction changes. Callers must not change it or rely on it after a move.
        /// </summary>
        public List<Vector2Int> GetGridPositionListFast()
        {
            if (_positionCache == null)
            {
                _positionCache = new PositionCache
                {
                    direction = _direction,
                    gridOrigin = _gridOrigin,
                    positionList = ItemData.GetGridPositionList(_gridOrigin, _direction)
                };
            }

            // Recomputes only when the origin or direction differs from the cached values, so
            // repeated calls at a fixed placement cost nothing.
            if (_positionCache.direction != _direction || _positionCache.gridOrigin != _gridOrigin)
            {
                // Clearing and refilling keeps the list instance, so references handed out earlier
                // now see the new cells.
                _positionCache.positionList.Clear();
                _positionCache.direction = _direction;
                _positionCache.gridOrigin = _gridOrigin;
                _positionCache.positionList.AddRange(ItemData.GetGridPositionList(_gridOrigin, _direction));
            }

            return _positionCache.positionList;
        }

        /// <summary>
        /// Collects the cells next to the item's footprint, one step away along each offset in
        /// RGUtility.Directions4. It skips cells outside the grid, cells already collected and
        /// cells the item itself covers. The result is empty when no such neighbour exists.
        /// </summary>
        public List<Vector2Int> GetGridAdjacentPositionList()
        {
            var itemPositions = GetGridPositionList();

            var adjacentPositions = new List<Vector2Int>();
            foreach (var itemPosition in itemPositions)
            {
                foreach (var adjacentDirection in RGUtility.Directions4)
                {
                    var adjacentPosition = itemPosition + adjacentDirection;
                    if (!inventoryGrid.Grid.Contains(adjacentPosition)) continue;
                    // Two cells of the same item can share a neighbour; this check keeps that
                    // neighbour in the list once.
                    if (adjacentPositions.Contains(adjacentPosition)) continue;
                    // Inside a multi-cell item, neighbouring cells belong to the item itself, so
                    // they are not counted as adjacent.
                    if (itemPositions.Contains(adjacentPosition)) continue;

                    adjacentPositions.Add(adjacentPosition);
                }
            }

            return adjacentPositions;
        }

        /// <summary>
        /// Adds a highlight frame to the list that GetHighlightList returns.
        /// </summary>
        public void AddGridList(InventoryHighlight highlightFrame)
        {
            highlightList.Add(highlightFrame);
        }

        public List<InventoryHighlight> GetHighlightList()
        {
            return highlightList;
        }

        /// <summary>
        /// Unity's Destroy takes effect at the end of the frame, and then OnDestroy unsubscribes
        /// the tooltip handlers.
        /// </summary>
        public void DestroySelf()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// True only when the screen point maps to a grid cell and that cell is one this item
        /// covers. A point outside the grid gives false.
        /// </summary>
        public bool HitTestScreenPoint(Vector2 screenPoint)
        {
            if (InventoryGrid.ConvertScreenPointToGridPosition(screenPoint, out var gridPosition))
            {
                if (GetGridPositionList().Contains(gridPosition))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same footprint test as above, for a position that is already a grid cell.
        /// </summary>
        public bool HitTestGridPosition(Vector2Int gridPosition)
        {
            if (GetGridPositionList().Contains(gridPosition))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The tooltip is chosen by the item definition. If none is found, nothing happens. Showing
        /// passes BuildTooltip as the content callback, with this item as its context.
        /// </summary>
        public virtual void ShowTooltip(bool isShow)
        {
            ITooltip tooltip = InventoryTooltipManager.ResolveTooltip(itemData);
            if (tooltip == null)
            {
                return;
            }

            if (isShow)
            {
                tooltip.ShowTooltip<GridPlacedItem>(BuildTooltip, this);
            }
            else
            {
                tooltip.Hide();
            }
        }

        /// <summary>
        /// Raises the hide event, which reaches the 3D controller when Setup subscribed it.
        /// </summary>
        public virtual void EmitOnHideTooltip()
        {
            onHideTooltip?.Invoke();
        }

        /// <summary>
        /// Raises the show event, which reaches the 3D controller when Setup subscribed it.
        /// </summary>
        public virtual void EmitOnShowTooltip()
        {
            onShowTooltip?.Invoke();
        }

        /// <summary>
        /// Lays out the tooltip in a fixed order: item header and title, tags, then either weapon
        /// or shield stats plus power-ups and kill count, or power-ups alone for other items. After
        /// that come descriptions, consumable routine lines and the context-menu buttons.
        /// </summary>
        protected virtual void BuildTooltip(TooltipBuilder builder)
        {
            // The item's own itemName serves as fallback text when no translation exists for its
            // term.
            string itemName = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetTermItemName(itemData), itemData.itemName);
            string damage = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.Damage));
            string atkSpeed = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.AttackSpeed));
            string critChance = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.CritChance));
            string critModifier = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.CritModifier));
            string range = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.Range));
            string lifeSteal = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.LifeSteal));
            string dps = TranslationUtil.GetTermTranslationSafe("Item_Stat_DPS");
            string dmgFormula = TranslationUtil.GetTermTranslationSafe("Item_Stat_Scaling");
            string blockDamage = TranslationUtil.GetTermTranslationSafe("Item_Stat_Block_Damage");
            string cooldownBlock = TranslationUtil.GetTermTranslationSafe("Item_Stat_Cooldown_Block");
            string killCounts = TranslationUtil.GetTermTranslationSafe("Weapon_KillCount");
            string secondaryStatString = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.SecondaryDamage));

            // Adds the item entry to the builder before any text lines.
            builder.AddItem(_instancedItem, true);
            builder.AddLine(itemName, UILineStyle.Title);

            var itemTags = _instancedItem.ListKeyTag();
            // Fills three power-up lists for this instance from the grid. dataPowerUps feeds the
            // stat lines, and powerUps is extended later by AppendPowerUpLines.
            inventoryGrid.GetItemPowerUps(_instancedItem, out var dataPowerUps, out var dynamicPowerUps, out var powerUps);
            var instancedItemPowerups = dataPowerUps;

            builder.AddLine(Utilities.TagString(itemTags), UILineStyle.Subtitle);

            if (itemData is InventoryWeaponData weaponData)
            {
                var weaponStatProvider = CoreLifetimeScope.SharedContainer.Resolve<IWeaponStatProvider>();
                // This write to the instance happens before the weaponStatProvider calls below,
                // each of which is given _instancedItem.
                _instancedItem.PowerUps = instancedItemPowerups;
                _instancedItem.DynamicPowerUps = dynamicPowerUps;

                builder.AddSpacer(16);
                // The dynamic scale additions below are applied to the object returned by Clone(),
                // not to the one GetTieredDamage returned.
                var tieredWeaponDamage = InventoryItemData.GetTieredDamage(weaponData.damage, _instancedItem.Rarity).Clone();
                // support 2h shotgun gun wd73 or 2h poison cane wlm2, this dynamic stat multiple 1 or 2
                if (_instancedItem.DynamicTieredDamage.Count > 0)
                {
                    // Adds every dynamic contribution on top of the tiered scales. For example, a
                    // dexterity scale of 0.5 plus a dynamic 0.5 gives 1.0.
                    foreach (var dynamicDamage in _instancedItem.DynamicTieredDamage)
                    {
                        tieredWeaponDamage.dexterityScale += dynamicDamage.dexterityScale;
                        tieredWeaponDamage.strengthScale += dynamicDamage.strengthScale;
                        tieredWeaponDamage.magicScale += dynamicDamage.magicScale;
                    }
                }

                var tieredAttackSpeed = InventoryItemData.GetTieredValue(weaponData.attackSpeed, _instancedItem.Rarity);
                var tieredCritChance = InventoryItemData.GetTieredValue(weaponData.critChance, _instancedItem.Rarity);
                var tieredCritModifier = InventoryItemData.GetTieredValue(weaponData.critModifier, _instancedItem.Rarity);
                var tieredBlockValue = InventoryItemData.GetTieredBlock(weaponData.blockValues, _instancedItem.Rarity);

                // This out value is passed as intrinsicValue into the damage and DPS lines.
                _instancedItem.GetIntrinsicStat(ItemStatID.IncreaseGolemHP, out var intrinsicValue);
                var weaponDamage = weaponStatProvider.GetWeaponDamage(weaponData, _instancedItem.Rarity, _instancedItem);
                var weaponAttackSpeed =
                    weaponStatProvider.GetWeaponAttackSpeed(weaponData, _instancedItem.Rarity, _instancedItem);
                var weaponCritChance =
                    weaponStatProvider.GetWeaponCritChance(weaponData, _instancedItem.Rarity, _instancedItem);
                var weaponCritModifier =
                    weaponStatProvider.GetWeaponCritModifier(weaponData, _instancedItem.Rarity, _instancedItem);
                var shieldBlockValue =
                    weaponStatProvider.GetShieldBlockValue(weaponData, _instancedItem.Rarity, _instancedItem);
                var weaponProjectiles =
                    weaponStatProvider.GetWeaponProjectiles(weaponData, _instancedItem.Rarity, _instancedItem);


                // Non-shield weapons show damage, DPS, crit, range and the extra stat lines.
                // Shields show block damage instead.
                if (!weaponData.isShieldItem)
                {
                    // The addition is the final damage minus the tiered base. For example, a final
                    // 30 over a base of 20 shows +10.
                    builder.AddStatLine(itemName: damage,
                        value: weaponDamage,
                        addition: weaponDamage - tieredWeaponDamage.baseDamage,
                        suffix: string.Empty,
                        baseValue: tieredWeaponDamage.baseDamage,
                        isBaseDamage: true,
                        weaponStatType: WeaponStatType.Damage,
                        projectile: weaponProjectiles,
                        intrinsicValue: intrinsicValue);
                    builder.AddScalingDescriptionLine(dmgFormula, tieredWeaponDamage);
                    // Skips the DPS line when attack speed is zero, which avoids dividing by zero.
                    if (weaponAttackSpeed != 0)
                    {
                        // DPS is damage divided by attack speed in seconds. For example, 30 damage
                        // at 1.5 s gives 20.
                        builder.AddStatLine(itemName: dps,
                            value: weaponDamage / weaponAttackSpeed,
                            addition: (weaponDamage - tieredWeaponDamage.baseDamage) / weaponAttackSpeed,
                            suffix: string.Empty,
                            baseValue: tieredWeaponDamage.baseDamage / tieredAttackSpeed,
                            isBaseDamage: true,
                            weaponStatType: WeaponStatType.DPS,
                            projectile: weaponProjectiles,
                            intrinsicValue: intrinsicValue);
                    }

                    // Only the first CritChance entry among the data power-ups is added to the
                    // provider's crit chance. For example, 0.05 plus 0.10 gives 0.15.
                    var index = instancedItemPowerups.FindIndex(x => x.itemStatID == ItemStatID.CritChance);
                    if (index != -1)
                    {
                        weaponCritChance += instancedItemPowerups[index].value;
                    }

                    // Crit values are fractions turned into percentages. For example, a chance of
                    // 0.15 over a base of 0.05 shows 15% with a +10% addition.
                    var addCrit = weaponCritChance - tieredCritChance;
                    builder.AddStatLine(itemName: critChance,
                                        value: weaponCritChance * 100,
                                        addition: addCrit * 100,
                                        suffix: "%",
                                        baseValue: tieredCritChance * 100,
                                        isBaseDamage: true,
                                        weaponStatType: WeaponStatType.CritChance);

                    // The crit modifier follows the same pattern. For example, 1.5 is shown as
                    // 150%.
                    var addCritModifier = weaponCritModifier - tieredCritModifier;
                    builder.AddStatLine(itemName: critModifier,
                                        value: weaponCritModifier * 100,
                                        addition: addCritModifier * 100,
                                        suffix: "%",
                                        baseValue: tieredCritModifier * 100,
                                        isBaseDamage: true,
                                        weaponStatType: WeaponStatType.CritModifier);

                    TooltipBuilder.AppendDetailedStatLine(range, StatDisplayMode.Distance, builder, weaponData.range, _instancedItem, instancedItemPowerups, ItemStatID.Range, true, weaponStatProvider, WeaponStatType.Range);
                    // Life steal is given a null power-up list, unlike range and secondary damage.
                    TooltipBuilder.AppendDetailedStatLine(lifeSteal, StatDisplayMode.Percent, builder, weaponData.lifeSteal, _instancedItem, null, ItemStatID.LifeSteal, true, weaponStatProvider, WeaponStatType.LifeSteal);
                    TooltipBuilder.AppendDetailedStatLine(secondaryStatString, StatDisplayMode.Percent, builder, weaponData.secondaryStats, _instancedItem, instancedItemPowerups, ItemStatID.SecondaryDamage, true, weaponStatProvider, WeaponStatType.CritChance);
                    TooltipBuilder.AppendStatLine(builder, _instancedItem, instancedItemPowerups, ItemStatID.IncreasedGold, true, WeaponStatType.Gold);
                    TooltipBuilder.AppendStatLine(builder, _instancedItem, instancedItemPowerups, ItemStatID.IncreaseGolemHP, true, WeaponStatType.GolemHP);
                    TooltipBuilder.AppendStatLine(builder, _instancedItem, instancedItemPowerups, ItemStatID.SpecialDamage1, true, WeaponStatType.SpecialDamage);
                }
                else
                {
                    // The shown value and base are truncated to int, while the addition keeps the
                    // float difference.
                    var addBlock = shieldBlockValue - tieredBlockValue.value;
                    builder.AddStatLine(itemName: blockDamage,
                        value: (int)shieldBlockValue,
                        addition: addBlock,
                        suffix: " " + damage,
                        baseValue: (int)tieredBlockValue.value,
                        isBaseDamage: true,
                        weaponStatType: WeaponStatType.ShieldBonus);
                    builder.AddScalingDescriptionLine(dmgFormula, tieredBlockValue);
                }

                // Shields label this line as block cooldown, and weapons as attack speed. The
                // addition is an absolute difference, so a tiered 1.2 against a final 1.0 shows
                // 0.2.
                builder.AddStatLine(itemName: weaponData.isShieldItem ? cooldownBlock : atkSpeed,
                    value: weaponAttackSpeed,
                    addition: Math.Abs(weaponAttackSpeed - tieredAttackSpeed),
                    suffix: "s",
                    baseValue: tieredAttackSpeed,
                    isBaseDamage: true,
                    weaponStatType: WeaponStatType.AttackSpeed);


                // Weapons get their power-up lines after the stat lines.
                AppendPowerUpLines();

                _characterStatProvider ??= CoreLifetimeScope.SharedContainer
                    .Resolve<ICharacterStatProvider>();
                // True when any perk of kind CatagorizeWeaponKillCount lists a category that this
                // instance has as a tag. This lets the kill-count line appear for weapons not
                // flagged for it on their own.
                bool isHaveCatagory =
                    _characterStatProvider.CharacterData.perks.Any(p =>
                        p.perkType == CharacterPerk.PerkType.CatagorizeWeaponKillCount && p.categories.Any(category =>
                            _instancedItem.HasTag(category))); // handle customized tag

                //Check weapon kill count
                if (weaponData.IsKillCount() || isHaveCatagory)
                {
                    builder.AddSpacer(0);
                    // Use float to avoid parse conversion
                    builder.AddLine(killCounts, (float)ItemKillCount, UILineStyle.Custom);
                }
            }
            else
            {
                // Non-weapon items skip the stat block and get only the power-up lines.
                AppendPowerUpLines();
            }

            // Item Description
            if (itemData.hasDescription)
            {
                // If the description is in use, show that instead of the behaviour description, otherwise show both
                bool useDefaultDescription = false;
                // Despite its name, useDefaultDescription marks that something was already shown.
                // For example, with no description key and two routines, two routine lines appear
                // and no default line does.
                if (TranslationUtil.HasI2Key(I2TermsUtility.GetItemDescription(itemData.ItemID)))
                {
                    var description = TranslationUtil.GetTermDescription(itemData, _instancedItem);
                    builder.AddLine(description, UILineStyle.Description);
                    useDefaultDescription = true;
                }

                // Behaviour Routine Description
                if (itemData.behaviourRoutines != null && itemData.behaviourRoutines.Count > 0)
                {
                    foreach (var behaviourRoutine in itemData.behaviourRoutines)
                    {
                        var description = TranslationUtil.GetTermDescription(behaviourRoutine);
                        builder.AddLine(description, UILineStyle.Description);
                        useDefaultDescription = true;
                    }
                }

                // The fallback only runs when neither a description key nor any behaviour routine
                // added a line.
                if (!useDefaultDescription) // use default description
                {
                    var description = TranslationUtil.GetTermDescription(itemData, _instancedItem);
                    builder.AddLine(description, UILineStyle.Description);
                }
            }

            // Consumable Actions
            // Note: Parameterized Value not support Plural Form through I2Language for now, so need to handle same Plural in two place
            //       1. Table -> RoutinePluralResolver(Owner Data Script)
            //       2. Localize File
            if (itemData.isConsumable)
            {
                // Routines with a null routine are skipped here, as they are in UseConsumable.
                foreach (var kv in itemData.routines)
                {
                    // Each routine is looked up as "ROUTINE_" + i2Key. The plural form is its
                    // "_PLURAL" key, and when that key is missing, null is passed as the plural.
                    if (kv.routine != null)
                    {
                        var translationKey = "ROUTINE_" + kv.routine.i2Key;
                        var translationKeyPlural = translationKey + "_PLURAL";
                        // Before translating get the default description of the routine
                        string defaultText = kv.routine.Description(kv);
                        // Get the translations
                        string singularRoutine = TranslationUtil.GetTermTranslationSafe(translationKey, defaultText);
                        string pluralRoutine = TranslationUtil.HasI2Key(translationKeyPlural)
                            ? TranslationUtil.GetTermTranslationSafe(translationKeyPlural, defaultText)
                            : null;
                        // Create the description from the translations
                        var description = kv.routine.Description(kv, singularRoutine, pluralRoutine);
                        builder.AddLine(description, UILineStyle.Default);
                    }
                }
            }
            
            // CONTEXT MENU OPTIONS
            // add the dynamic context menu. This might be the wrong place to handle this.
            if (itemData.isConsumable)
            {
                // Buttons are added in the order Use, Upgrade, Sell, an optional MoveToTemporary,
                // then Cancel. Each label is the enum name.
                builder.AddButton(UIButtonStyle.Use.ToString(), UIButtonStyle.Use, UseConsumable);
            }
            if (itemData.isUpgradeable)
            {
                builder.AddButton(UIButtonStyle.Upgrade.ToString(), UIButtonStyle.Upgrade, CombineMenuAction);
            }

            builder.AddButton(UIButtonStyle.Sell.ToString(), UIButtonStyle.Sell, SellWP);

            _gameStateProvider ??= CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            
            var config = _gameStateProvider.GameConfig;
            // The move-to-temporary button depends on the game config flag read at build time.
            if (config.useInventoryTemporaryPosition)
            {
                builder.AddButton(UIButtonStyle.MoveToTemporary.ToString(), UIButtonStyle.MoveToTemporary, MoveToTemporaryPosition);
            }
            builder.AddButton(UIButtonStyle.Cancel.ToString(), UIButtonStyle.Cancel, CallbackGeneric);

            // This local function captures powerUps and appends the item's own power-ups into that
            // list before merging. Each BuildTooltip call runs it once, on a fresh list from
            // GetItemPowerUps.
            void AppendPowerUpLines()
            {
                builder.AddSpacer(16);
                powerUps.AddRange(itemData.powerups);
                // Entries are merged by RGUtility.MergePowerUps first, and each merged entry then
                // gets one formatted line.
                foreach (var powerup in RGUtility.MergePowerUps(powerUps))
                {
                    string powerupName = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(powerup.powerupStatID.ToString()), powerup.powerupStatID.ToString());
                    var displayMode = Powerup.GetDisplayMode(powerup.powerupStatID);
                    builder.AddFormattedStatLine(powerupName, powerup, displayMode, UILineStyle.Default);
                }

                if (itemData.dynamicPowerups != null && itemData.dynamicPowerups.Count > 0)
                {
                    foreach (var dynamicPowerup in itemData.dynamicPowerups)
                    {
                        string dynamicText = TranslationUtil.GetTermTranslationItemDynamicPowerUp(dynamicPowerup, builder.StyleManifest);
                        builder.AddLine(dynamicText, UILineStyle.Default);
                    }
                }

                if (itemData.nativeResolvers != null && itemData.nativeResolvers.Count > 0)
                {
                    foreach (var resolver in itemData.nativeResolvers)
                    {
                        // Every native resolver is asked for its description with the default
                        // PowerUpStatID value.
                        string resolverText = resolver.GetDescription(default(PowerUpStatID));
                        builder.AddLine(resolverText, UILineStyle.Default);
                    }
                }

                if (_instancedItem.DynamicPowerUps != null && _instancedItem.DynamicPowerUps.Count > 0)
                {
                    foreach (var dynamicPowerUp in _instancedItem.DynamicPowerUps)
                    {
                        // Only DynamicValue resolvers are resolved into a number here; other
                        // dynamic power-ups add no line in this loop.
                        if (dynamicPowerUp.dynamicPowerUpResolver.powerupStatID == PowerUpStatID.DynamicValue)
                        {
                            var resolvedPowerup = new Powerup
                            {
                                powerupStatID = PowerUpStatID.DynamicValue,
                                value = dynamicPowerUp.dynamicPowerUpResolver.Resolve(dynamicPowerUp.affectedInstancedItem, dynamicPowerUp.sourceInstancedItem)
                            };
                            string resolvedName = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(resolvedPowerup.powerupStatID.ToString()), resolvedPowerup.powerupStatID.ToString());
                            var resolvedDisplayMode = Powerup.GetDisplayMode(resolvedPowerup.powerupStatID);
                            builder.AddFormattedStatLine(resolvedName, resolvedPowerup, resolvedDisplayMode, UILineStyle.Default);
                        }
                    }
                }

                if (itemData.isUpgradeable)
                {
                    // The fallback is a single space, so an untranslated upgrade key yields a
                    // blank line rather than the key itself.
                    string upgradeText = TranslationUtil.GetTermTranslationSafe("Item_Upgrade_" + itemData.ItemID, " ");
                    builder.AddLine(upgradeText, UILineStyle.Default);
                }
            }
        }

        #region CONTEXT MENU ACTIONS

        /// <summary>
        /// Hands this item to the action manager to start a combine, then unlocks and hides the
        /// tooltip.
        /// </summary>
        void CombineMenuAction()
        {
            Debug.Log("Will combine " + _instancedItem.ItemData);
            InventoryActionManager.BeginCombineAction(this);
            CloseToolTip();
        }

        /// <summary>
        /// The sell price is taken while the item is still on the grid. Then the gold is added, the
        /// item is removed, the sell sound plays and the tooltip closes.
        /// </summary>
        void SellWP()
        {
            var characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            int price = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>().GetSellPrice(this.InstancedItem);
            characterActor.AddGold(price, true);

            // Remove the item
            inventoryGrid.RemoveItem(this);
            // play sound
            CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>().PlayUISound(GameSoundID.C_UI_WeaponSold);

            CloseToolTip();
        }

        /// <summary>
        /// Every assigned routine runs before the item is removed from the grid, and the consume count is
        /// always incremented by exactly one.
        /// </summary>
        void UseConsumable()
        {
            // execute consume commands
            foreach (var kv in itemData.routines)
            {
                if (kv.routine != null)
                {
                    kv.routine.Do(kv.value);
                }
            }

            // Remove the item
            inventoryGrid.RemoveItem(this);
            // play sound
            if (itemData.consumableSFX != GameSoundID.Invalid)
            {
                CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>().PlayUISound(itemData.consumableSFX);
            }

            // Reports the use to the collector through _collectorManager, which Start resolved.
            AddCConsumeCount(1);
            CloseToolTip();
        }

        /// <summary>
        /// Sends a ConsumablesConsumed event carrying the given count to the unlock-status
        /// provider.
        /// </summary>
        void AddCConsumeCount(int count)
        {
            _collectorManager.ProcessEvent(new CollectorEvent()
            {
                eventType = CollectorEventType.ConsumablesConsumed,
                value = count
            });
        }

        /// <summary>
        /// When the temporary area has room, a cell and the item are created there, the item is
        /// removed from this grid and the tooltip closes. Otherwise error feedback plays and the
        /// tooltip stays open. In both cases the highlight flickers for 0.75 unless the cursor is
        /// hidden.
        /// </summary>
        void MoveToTemporaryPosition()
        {
            var temporaryService = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporary>();
            var cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();

            if (temporaryService.HaveEmptyPosition)
            {
                // get Scale for rotate item 
                Vector3 parentScale = transform.GetChild(0).GetChild(0).GetChild(0)
                    .transform.lossyScale;

                // Creates the temporary cell first, then places the item in it, and only then
                // removes the item from this grid.
                temporaryService.CreateGridCell(InstancedItem);
                temporaryService.CreateItemAtTemporaryPosition(InstancedItem, -1, parentScale);
                inventoryGrid.RemoveItem(this);
                if (cursorManager.GameControlState != ControlState.Hidden)
                {
                    StartCoroutine(temporaryService.FlickerHighlight(0.75f));
                }

                CloseToolTip();
            }
            else
            {
                temporaryService.PlayItemErrorFeedback();
                if (cursorManager.GameControlState != ControlState.Hidden)
                {
                    StartCoroutine(temporaryService.FlickerHighlight(0.75f));
                }
            }
        }

        /// <summary>
        /// Cancel button: it unlocks the tooltip and turns off its context menu, but leaves the
        /// tooltip visible.
        /// </summary>
        private void CallbackGeneric()
        {
            var cm = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            var inventoryTooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>();
            // Lock this tooltip
            inventoryTooltipManager.LockTooltip(this, false);
            // resolve tooltip
            ITooltip tooltip = inventoryTooltipManager.ResolveTooltip(itemData);
            if (tooltip == null)
            {
                return;
            }

            tooltip.DisableContextMenu();
        }

        /// <summary>
        /// Unlocks first and then hides. ShowTooltip(false) resolves the tooltip again by itemData.
        /// </summary>
        private void CloseToolTip()
        {
            // Lock this tooltip
            LockToolTtip(false);
            ShowTooltip(false);
        }

        /// <summary>
        /// Sets the tooltip lock for this item to isLock. When a tooltip exists for the item, its
        /// context menu is turned off in both cases.
        /// </summary>
        private void LockToolTtip(bool isLock)
        {
            // Lock this tooltip
            var inventoryTooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>();
            inventoryTooltipManager.LockTooltip(this, isLock);
            // resolve tooltip
            ITooltip tooltip = inventoryTooltipManager.ResolveTooltip(itemData);
            if (tooltip == null)
            {
                return;
            }

            tooltip.DisableContextMenu();
        }

        #endregion

        /// <summary>
        /// Turns off the 3D controller's collider while the highlight is off. Without a controller
        /// it does nothing.
        /// </summary>
        public void OnHighlightDisabled()
        {
            if (_controller)
            {
                _controller.UpdateCollider(false);
            }
        }

        /// <summary>
        /// Turns the 3D controller's collider back on when the highlight activates.
        /// </summary>
        public void OnHightlightActivated()
        {
            if (_controller)
            {
                _controller.UpdateCollider(true);
            }
        }

        /// <summary>
        /// Reads straight from the instance, so _instancedItem must be bound.
        /// </summary>
        public DynamicSecondaryDamageData dynamicSecondaryDamage => _instancedItem.DynamicSecondaryDamageData;


        /// <summary>
        /// Paints every covered cell whose view is a GridSlotView3D and marks it Used. Cells with
        /// other view types are left alone.
        /// </summary>
        void SetBackground(Color color, Color innerColor)
        {
            var cellList = GetGridPositionList();
            foreach (var gridPosition in cellList)
            {
                if (inventoryGrid.Grid[gridPosition].View is GridSlotView3D view)
                {
                    view.SetUsedColors(color, innerColor);
                    view.SetState(SlotState.Used);
                }

            }
        }

        /// <summary>
        /// Logs the power-ups the grid gives this item. Each data power-up is printed as intrinsic
        /// plus bonus, for example 5 + 3 = 8.
        /// </summary>
        void ListAdjacentPowerups()
        {
            inventoryGrid.GetItemPowerUps(InstancedItem, out var dataPowerUps, out var dynamicPowerUps, out var powerUps);

            Debug.Log("Powerups for "+this.name +" => "+powerUps.Count);
            foreach (var item in powerUps)
            {
                Debug.Log("Powerup = "+item);
            }
            foreach (var item in dynamicPowerUps)
            {
                Debug.Log("Dynamic Power"+item.ToString());
            }
            foreach (var item in dataPowerUps)
            {
                float final = 0; 
                InstancedItem.GetIntrinsicStat(item.itemStatID, out var intrinsicValue);
                final += intrinsicValue;
                final += item.value;
                Debug.LogError(string.Format("{0} {1}", item.itemStatID, final));
            }
        }

        /// <summary>
        /// Adds to the instance's kill count, 100 when no count is given.
        /// </summary>
        void IncreaseKillCount(int count = 100)
        {
            _instancedItem.KillCount += count;
        }

        /// <summary>
        /// Adds a dynamic tag straight to the instance.
        /// </summary>
        void TestAddTag(ItemTag tag)
        {
            _instancedItem.AddDynamicTag(tag);
        }

        /// <summary>
        /// Logs the definition's tags, then its meta tags, then the instance's dynamic tags.
        /// </summary>
        void DebugTag()
        {
            foreach (var tag in _instancedItem.ItemData.tags)
            {
                Debug.LogError(tag.Id);
            }
            foreach (var tag in _instancedItem.ItemData.metaTags)
            {
                Debug.LogError(tag.Id);
            }
            foreach (var tag in _instancedItem.DynamicTags)
            {
                Debug.LogError(tag.Id);
            }
        }

        /// <summary>
        /// A null power-up list counts as 0 in the summary and is skipped in the listing.
        /// </summary>
        void DebugDynamicPowerUp()
        {
            int dynamicCount = _instancedItem.DynamicPowerUps != null ? _instancedItem.DynamicPowerUps.Count : 0;
            int instancedCount = _instancedItem.PowerUps != null ? _instancedItem.PowerUps.Count : 0;
            Debug.LogError(string.Format("_instancedItem.DynamicPowerUps.Count: {0} - _instancedItem.PowerUps.Count: {1}", dynamicCount, instancedCount));
            if (_instancedItem.DynamicPowerUps != null)
            {
                foreach (var dynamic in _instancedItem.DynamicPowerUps)
                {
                    Debug.LogError(string.Format("{0} {1}", dynamic.dynamicPowerUpResolver.name, dynamic.dynamicPowerUpResolver.GetInstanceID()));
                }
            }
            if (_instancedItem.PowerUps != null)
            {
                foreach (var instancedPowerUp in _instancedItem.PowerUps)
                {
                    var powerup = instancedPowerUp;
                    Debug.LogError(powerup.itemStatID.ToString());
                }
            }

        }

        /// <summary>
        /// Logs the bonus count and effectiveness held in the instance's IncreaseSetBonusData.
        /// </summary>
        void DebugDynamicAddSetBonus()
        {
            Debug.LogError(string.Format("IncreaseSetBonusData : {0} {1}", _instancedItem.IncreaseSetBonusData.numberIncreaseBonus, _instancedItem.IncreaseSetBonusData.bonusEffectiveness));
        }

        /// <summary>
        /// Logs how many dynamic tiered damage entries the instance holds, the entries that
        /// BuildTooltip adds onto the weapon's scales.
        /// </summary>
        void DebugDynamicTieredDamage()
        {
            Debug.LogError(string.Format("{0}", _instancedItem.DynamicTieredDamage.Count));
        }
    }
}
