using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Data asset of one item kind: its grid footprint (width x height, optionally shaped by a
    /// mask), art and prefabs, tags, the power-ups and rules it gives, and how the shop rolls and
    /// prices it. The statics read the per-tier values of weapon stats.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/Inventory/Item")]
    public class InventoryItemData : UnlockableScriptableObject
    {
        /// <summary>
        /// Tiers the item may be rolled at: a fixed tier (None as fixed tier means any), or a
        /// minimum tier.
        /// </summary>
        [Serializable]
        public class TierSetting
        {
            public bool fixedTierItem;
            public ItemRarity fixedTier = ItemRarity.None;
            public bool hasMinimumTier;
            public ItemRarity mininumTier = ItemRarity.Common;

            public bool IsTierAllowed(ItemRarity rarity)
            {
                if (fixedTierItem && fixedTier != ItemRarity.None)
                {
                    return rarity == fixedTier;
                }

                return !hasMinimumTier || rarity >= mininumTier;
            }

            /// <summary>
            /// The lowest tier IsTierAllowed accepts.
            /// </summary>
            public ItemRarity MinimumValidRarity()
            {
                if (fixedTierItem && fixedTier != ItemRarity.None)
                {
                    return fixedTier;
                }

                return hasMinimumTier ? mininumTier : ItemRarity.Common;
            }
        }

        /// <summary>
        /// Shop weight of the item: a fixed factor, and a reduction per purchase this run.
        /// </summary>
        [Serializable]
        public class RollSetting
        {
            public bool hasRollModifier;
            public float rollChanceModifier = 1f;
            public bool hasDynamicRollModifier;
            public float chanceReductionPerPurchase;
        }

        /// <summary>
        /// The most copies of the item the inventory may hold for the shop to still offer it.
        /// </summary>
        [Serializable]
        public class LimitedAmountSetting
        {
            public bool hasLimitedAmount;
            public int maxAmount = 1;
        }

        /// <summary>
        /// The combination rules the item brings to the grid.
        /// </summary>
        [Serializable]
        public class CombinationData
        {
            public List<CombinationRule> rules = new List<CombinationRule>();
        }

        /// <summary>
        /// Camera overrides used when the item's grid icon is rendered.
        /// </summary>
        [Serializable]
        public class ItemRenderProfile
        {
            public bool overrideCameraAngle;
            public float cameraAngle;
            public bool enableRotation;
            public Vector3 rotation;
            public bool overrideCamLocalPosition;
            public Vector3 camLocalPosition;
            public bool overrideCameraSize;
            public float cameraSizeScale = 1f;
        }

        [Header("Identity")]
        [SerializeField] private ItemID itemID;
        public string itemName;
        public bool hasDescription;
        public string description;
        public Sprite sprite;

        [Header("Grid")]
        public int width = 1;
        public int height = 1;
        public bool hasMask;
        public ScriptableMask mask;

        [Header("Prefabs")]
        public GameObject gridPrefab;
        public GameObject mountedPrefab;
        public bool useGridPrefab;
        public Vector3 offsetPosition;
        public Vector3 offsetRotation;
        public Vector3 scale;
        public Vector3 lightOffsetPosition;
        public Vector3 lightOffsetRotation;
        public bool useEmission;
        public bool useRenderProfile;
        [SerializeField] private ItemRenderProfile renderProfile = new ItemRenderProfile();
        public StartingSelectionItemConfig startingSelectionItemConfig = new StartingSelectionItemConfig();

        [Header("Tags")]
        public List<ItemTag> tags = new List<ItemTag>();
        public List<ItemTag> metaTags = new List<ItemTag>();

        [Header("Effects")]
        public List<Powerup> powerups = new List<Powerup>();
        public List<DynamicPowerup> dynamicPowerups = new List<DynamicPowerup>();
        public List<DynamicPowerUpResolver> nativeResolvers = new List<DynamicPowerUpResolver>();
        public List<ItemPowerUp> contextItemPowerups = new List<ItemPowerUp>();
        public List<ItemBehaviorRoutine> behaviourRoutines = new List<ItemBehaviorRoutine>();
        public CombinationData combinationData = new CombinationData();

        [Header("Use")]
        public bool isConsumable;
        public List<ParameterizedRoutine> routines = new List<ParameterizedRoutine>();
        public GameSoundID consumableSFX = GameSoundID.Invalid;
        public bool isUpgradeable;
        public GameSoundID upgradeSFX = GameSoundID.None;
        public bool isUnique;

        [Header("Shop")]
        [SerializeField] private int price = 10;
        [Tooltip("Added to the price per tier above the first, as a fraction of the price.")]
        [SerializeField] private float priceIncreasePerTier = 1f;
        public float inflationRate;
        public TierSetting tierSetting = new TierSetting();
        public RollSetting rollSetting = new RollSetting();
        public LimitedAmountSetting limitedAmountSetting = new LimitedAmountSetting();

        public ItemID ItemID => itemID;
        public ItemRenderProfile RenderProfile => renderProfile;
        public bool HasCombinationRules => combinationData != null && combinationData.rules != null && combinationData.rules.Count > 0;

        /// <summary>
        /// Gold price at a tier: the base price plus priceIncreasePerTier of it per tier above the
        /// first. With price 10 and 1, Common costs 10 and Epic 30.
        /// </summary>
        public int Price(ItemRarity rarity)
        {
            var tier = Mathf.Max(0, (int)rarity);
            return Mathf.RoundToInt(price * (1f + priceIncreasePerTier * tier));
        }

        public bool HasTag(ItemTag tag)
        {
            if (tag == null)
            {
                return false;
            }

            return (tags != null && tags.Contains(tag)) || (metaTags != null && metaTags.Contains(tag));
        }

        /// <summary>
        /// Localisation keys of the item's tags (not its meta tags), for the tooltip subtitle.
        /// </summary>
        public List<string> ListKeyTag()
        {
            var keys = new List<string>();
            if (tags == null)
            {
                return keys;
            }

            foreach (var tag in tags)
            {
                if (tag != null)
                {
                    keys.Add(I2TermsUtility.GetItemTag(tag.Id));
                }
            }

            return keys;
        }

        /// <summary>
        /// The item's description with its placeholders filled in for the first tier.
        /// </summary>
        public string GetTermDescription(bool showBonus = false)
        {
            return TranslationUtil.GetTermDescription(this, null, null, null, showBonus);
        }

        #region Grid footprint

        /// <summary>
        /// Next facing in clockwise order: Down, Left, Up, Right, Down.
        /// </summary>
        public static Dir GetNextDir(Dir dir)
        {
            switch (dir)
            {
                default:
                case Dir.Down: return Dir.Left;
                case Dir.Left: return Dir.Up;
                case Dir.Up: return Dir.Right;
                case Dir.Right: return Dir.Down;
            }
        }

        /// <summary>
        /// Rotation in degrees of a facing: Down 0, Left 90, Up 180, Right 270.
        /// </summary>
        public int GetRotationAngle(Dir dir)
        {
            switch (dir)
            {
                default:
                case Dir.Down: return 0;
                case Dir.Left: return 90;
                case Dir.Up: return 180;
                case Dir.Right: return 270;
            }
        }

        /// <summary>
        /// Where the rotated item's pivot sits relative to its grid origin, in cells, so the
        /// rotated footprint still starts at the origin.
        /// </summary>
        public Vector2Int GetRotationOffset(Dir dir)
        {
            switch (dir)
            {
                default:
                case Dir.Down: return new Vector2Int(0, 0);
                case Dir.Left: return new Vector2Int(0, width);
                case Dir.Up: return new Vector2Int(width, height);
                case Dir.Right: return new Vector2Int(height, 0);
            }
        }

        /// <summary>
        /// Footprint size for a facing: width x height, swapped for Left and Right.
        /// </summary>
        public Vector2Int GetGridSize(Dir dir)
        {
            return dir == Dir.Left || dir == Dir.Right
                ? new Vector2Int(height, width)
                : new Vector2Int(width, height);
        }

        /// <summary>
        /// The cells the item covers when placed at origin with a facing. Cells left out by the
        /// mask are skipped; the rest of the footprint is rotated with the item.
        /// </summary>
        public List<Vector2Int> GetGridPositionList(Vector2Int origin, Dir dir)
        {
            var positions = new List<Vector2Int>(width * height);
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (hasMask && mask != null && !mask.ContainsCell(x, y))
                    {
                        continue;
                    }

                    Vector2Int cell;
                    switch (dir)
                    {
                        default:
                        case Dir.Down:
                            cell = new Vector2Int(x, y);
                            break;
                        case Dir.Left:
                            cell = new Vector2Int(y, width - 1 - x);
                            break;
                        case Dir.Up:
                            cell = new Vector2Int(width - 1 - x, height - 1 - y);
                            break;
                        case Dir.Right:
                            cell = new Vector2Int(height - 1 - y, x);
                            break;
                    }

                    positions.Add(origin + cell);
                }
            }

            return positions;
        }

        #endregion

        #region Tiered values

        /// <summary>
        /// The value for a tier. A missing tier takes the nearest lower tier's value, and
        /// defaultValue is used when there is none.
        /// </summary>
        public static float GetTieredValue(List<TieredValue> values, ItemRarity rarity, float defaultValue = 0f)
        {
            var result = FindTier(values, rarity, x => x.tier);
            return result != null ? result.value : defaultValue;
        }

        /// <summary>
        /// The damage entry for a tier, or the nearest lower tier's. With none, a damage of
        /// defaultValue that scales only with strength.
        /// </summary>
        public static TieredDamage GetTieredDamage(List<TieredDamage> values, ItemRarity rarity, float defaultValue = 0f)
        {
            var result = FindTier(values, rarity, x => x.tier);
            if (result != null)
            {
                return result;
            }

            return new TieredDamage
            {
                tier = ItemRarity.Common,
                baseDamage = defaultValue,
                strengthScale = 1f,
                dexterityScale = 0f,
                magicScale = 0f
            };
        }

        /// <summary>
        /// The block entry for a tier, or the nearest lower tier's. With none, a block of
        /// defaultValue with no stat scaling.
        /// </summary>
        public static TieredBlockValue GetTieredBlock(List<TieredBlockValue> values, ItemRarity rarity, float defaultValue = 0f)
        {
            var result = FindTier(values, rarity, x => x.tier);
            if (result != null)
            {
                return result;
            }

            return new TieredBlockValue
            {
                tier = ItemRarity.Common,
                value = defaultValue,
                scaleID = PowerUpStatID.Undefined,
                scale = 0f
            };
        }

        /// <summary>
        /// The value of one stat for a tier, taken from the entries of that stat (the nearest
        /// lower tier when the tier is missing). False, with 0, when the stat has no entry.
        /// </summary>
        public static bool GetKeyedTieredValue(List<KeyedTieredValue> values, ItemRarity rarity, ItemStatID statID, out float value)
        {
            value = 0f;
            if (values == null || values.Count == 0)
            {
                return false;
            }

            var ofStat = values.FindAll(x => x.statID == statID);
            var result = FindTier(ofStat, rarity, x => x.tier);
            if (result == null)
            {
                return false;
            }

            value = result.value;
            return true;
        }

        /// <summary>
        /// The custom description value of one kind (a fraction, e.g. a fire damage of 0.5 times
        /// the base damage), or defaultValue when the weapon has none. duration is set from the
        /// entry only when readDuration is set, else it is 0.
        /// </summary>
        public static float GetCustomDesValue(List<InventoryWeaponData.CustomDesData> datas, float defaultValue, CustomDesType type, out float duration, bool readDuration)
        {
            duration = 0f;
            if (datas == null)
            {
                return defaultValue;
            }

            var index = datas.FindIndex(x => x.type == type);
            if (index == -1)
            {
                return defaultValue;
            }

            if (readDuration)
            {
                duration = datas[index].duration;
            }

            return datas[index].value;
        }

        private static T FindTier<T>(List<T> values, ItemRarity rarity, Func<T, ItemRarity> tierOf) where T : class
        {
            if (values == null || values.Count == 0)
            {
                return null;
            }

            var result = values.Find(x => x != null && tierOf(x) == rarity);
            if (result != null)
            {
                return result;
            }

            for (var tier = (int)rarity - 1; tier >= 0; tier--)
            {
                result = values.Find(x => x != null && (int)tierOf(x) == tier);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        #endregion
    }
}
