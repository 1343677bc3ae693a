/*
 * Runs a two-step merge of inventory items. BeginCombine stores the source item and pins the grid
 * highlighter on it. Combine then tries a target, and a successful merge or CancelCombine closes
 * the session. Two pairings are accepted: matching weapon data of equal rarity below Epic, or an
 * item whose data is upgradeable InventoryItemData onto a weapon below Epic. A merge tweens the
 * source onto the target while shrinking it, then removes the source, raises the target's tier and
 * refreshes its grid. Initialization must run before an upgrade-item check, because IsCombinable
 * plays sounds through the resolved player.
 */
using System;
using DG.Tweening;
using UnityEngine;
using VContainer;
using NORDEVEX;
namespace NORDEVEX.UI
{
    public class InventoryCombiner : MonoBehaviour
    {
        [Header("TweenConfig")]
        [SerializeField] float tweenDuration = 0.2f;
        [SerializeField] Ease scaleEase = Ease.Linear;
        [SerializeField] Ease translateEase = Ease.Linear;

        [Header("ShakeConfig")]
        [SerializeField] float shakeDuration = 0.1f;
        [SerializeField] Vector3 shakeStrength;
        [SerializeField] int shakeVibrato = 10;

        public event Action OnBeginCombine;
        public event Action OnFinishCombine;

        private ISoundPlayer _soundPlayer;

        /// <summary>
        /// Makes repeated Initialization calls no-ops, so the sound player is resolved once.
        /// </summary>
        private bool _initialized = false;

        /// <summary>
        /// Non-null exactly while a combine session is open; IsCombining and Combine both rely on
        /// it.
        /// </summary>
        GridPlacedItem _combiningItem;

        public void Initialization()
        {
            if (_initialized)
                return;

            _initialized = true;
            
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
        }

        public bool IsCombining()
        {
            return _combiningItem != null;
        }

        public GridPlacedItem CombiningItem
        {
            get
            {
                return _combiningItem;
            }
        }

        public void BeginCombine(GridPlacedItem placedItem)
        {
            _combiningItem = placedItem;
            _combiningItem.InventoryGrid.InventoryHighlighter.Pin(_combiningItem);
            OnBeginCombine?.Invoke();
        }

		public void CancelCombine()
        {
            FinishCombine();
        }

        /// <summary>
        /// UnPin runs only when a session exists, but OnFinishCombine is raised on every call.
        /// </summary>
        void FinishCombine()
        {
            if (_combiningItem != null)
            {
                _combiningItem.InventoryGrid.InventoryHighlighter.UnPin();
            }

            _combiningItem = null;
            OnFinishCombine?.Invoke();
        }

        public bool Combine(GridPlacedItem anotherItem)
        {
            // Combining an item with itself is rejected silently, with no shake.
            if (_combiningItem == anotherItem)
                return false;

            // Requires an open session, because IsCombinable reads the source item's data.
            if (!IsCombinable(_combiningItem, anotherItem))
            {
                Shake(anotherItem);
                return false;
            }

            // Copied to a local so the deferred callback acts on this item even if the session
            // changes before the tween ends.
            GridPlacedItem combiningItem = _combiningItem;
            Transform combiningItemTransform = _combiningItem.OriginTransform;
            Transform anotherItemTransform = anotherItem.OriginTransform;

            // The move and the scale-to-zero run together over tweenDuration, for example 0.2 s,
            // and the callback fires afterwards.
            Sequence seq = DOTween.Sequence();
            seq.Append(
                combiningItemTransform.DOMove(
                    anotherItemTransform.position, tweenDuration)
                .SetEase(translateEase)
            );
            seq.Join(
                combiningItemTransform.DOScale(0.0f, tweenDuration)
                .SetEase(scaleEase)
            );
            seq.AppendCallback(() => {
                combiningItem.InventoryGrid.RemoveItem(combiningItem);
                anotherItem.InstancedItem.UpTier();
                anotherItem.InventoryGrid.RefreshPlacedItem(anotherItem);
                anotherItem.InventoryGrid.InventoryHighlighter.ActiveHideTooltip(anotherItem);
                // The session closes only if it still holds this item; if BeginCombine started a
                // new one during the tween, that one stays open.
                if (_combiningItem == combiningItem)
                    FinishCombine();
            });

            // True means the merge has started; the grid changes only after the tween.
            return true;
        }

        void Shake(GridPlacedItem item)
        {
            item.OriginTransform.DOShakePosition(shakeDuration, shakeStrength, shakeVibrato);
        }

        bool IsCombinable(GridPlacedItem combiningItem, GridPlacedItem anotherItem)
        {
            // For example, two Rare copies of the same weapon data merge, but two Epic copies do
            // not, since Epic is not below Epic.
            if (combiningItem.ItemData is InventoryWeaponData weaponData)
            {
                if (anotherItem.ItemData is InventoryWeaponData anotherWeaponData)
                {
                    return weaponData == anotherWeaponData &&
                        combiningItem.InstancedItem.Rarity == anotherItem.InstancedItem.Rarity &&
                        combiningItem.InstancedItem.Rarity < MaximumCombinableRarity();
                }
            }
            if (combiningItem.ItemData is InventoryItemData inventoryItem)
            {
                if (anotherItem.ItemData is InventoryWeaponData)
                {
                    if (inventoryItem.isUpgradeable)
                    {
                        // Only the target weapon's rarity is capped; the upgrade item's own rarity
                        // is not checked.
                        bool canCombine = anotherItem.InstancedItem.Rarity < MaximumCombinableRarity();
                        if(canCombine)
                        {
                            // If the item has an upgrade sound, it plays and the result is
                            // returned; with None the same result is returned silently. A failed
                            // check plays UIClickNo.
                            if(combiningItem.ItemData.upgradeSFX != GameSoundID.None )
                            {
                                _soundPlayer.PlayUISound(combiningItem.ItemData.upgradeSFX);
                                return canCombine;
                            }
                        }
                        else
                        {
                            _soundPlayer.PlayUISound(GameSoundID.UIClickNo);                            
                        }

                        return canCombine;
                    }
                }
            }

            // Any other pairing, or a weapon pair that fails its checks, ends here as not
            // combinable.
            return false;
        }

        /// <summary>
        /// Exclusive upper bound: only items strictly below this rarity can be raised.
        /// </summary>
        static ItemRarity MaximumCombinableRarity()
        {
            return ItemRarity.Epic;
        }
    }
}
