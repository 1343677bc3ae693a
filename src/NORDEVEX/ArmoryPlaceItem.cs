/*
 * Places an armory shop item on an inventory grid, either as a sized UI image or as an
 * instantiated 3D prefab. In 3D it shows each mesh with its original materials or with a single
 * lock material, depending on unlock state. Setup must run first, because it assigns the shop data
 * and the controller that the material and tooltip code read. OnUnlockItem repeats the material
 * check and then raises OnUnlock. Hovering builds a localized stat tooltip and spawns a bobbing,
 * rescaled preview copy of the item at the management screen's shop position, replacing any
 * earlier preview, while a tooltip lock on the tooltip manager suppresses show and hide events.
 */
using NORDEVEX.UI;

using System;
using System.Collections.Generic;

using TMPro;

using UnityEngine;
using VContainer;
using UnityEngine.Rendering;

namespace NORDEVEX
{
	public class ArmoryPlaceItem : GridPlacedItem
	{
		/// <summary>
		/// Records one renderer's materials as first seen, so they can be restored after the lock
		/// material has replaced them.
		/// </summary>
		[Serializable]
		public struct MaterialDefaultData
		{
			public MeshRenderer meshRenderer;
			public Material[] materials;
		}

		public event Action OnUnlock;

		/// <summary>
		/// Holds one entry per renderer, added only the first time that renderer is seen, so later
		/// scans cannot replace the recorded originals with lock materials.
		/// </summary>
		private List<MaterialDefaultData> _materialDefaultData = new List<MaterialDefaultData>();
		private ArmoryShopItemData _armoryShopItem = null;
		private IArmoryRoomManagementScreen _armoryRoomManagementScreen;
		private IArmoryRoomTooltipManager _armoryRoomTooltipManager;
		private IUnlockStatusProvider _collectorManager;

		public ArmoryShopItemData ArmoryShopItemData => _armoryShopItem;

		/// <summary>
		/// Resolves the three services from the shared container; every material check and tooltip
		/// call depends on them, so they must be registered before this component wakes.
		/// </summary>
		void Awake()
		{
			_armoryRoomManagementScreen = CoreLifetimeScope.SharedContainer.Resolve<IArmoryRoomManagementScreen>();
			_armoryRoomTooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IArmoryRoomTooltipManager>();
			_collectorManager = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
		}

		/// <summary>
		/// Reapplies the material rule with the current unlock state before notifying listeners, so
		/// subscribers see the updated look.
		/// </summary>
		public void OnUnlockItem()
		{
			CheckConditionChangeLockMaterial(true);
			OnUnlock?.Invoke();
		}

		public void Setup(ArmoryShopItemData armoryShopItemData, InventoryItemData data, InstancedItem instancedItem, InventoryGrid anInventoryGrid, Vector2Int gridOrigin, Vector3 anchoredPosition, Dir direction)
		{
			_armoryShopItem = armoryShopItemData;
			float cellSize = anInventoryGrid.CellSize;

			// Base setup runs before the branch below, which reads the inherited mode and
			// itemData.
			SetData(data, instancedItem, anInventoryGrid, gridOrigin, anchoredPosition, direction);

			if (mode == GridPlacedItemMode.TwoD)
			{
				// Set rect position
				var rt = GetComponent<RectTransform>();
				// The size spans the item's footprint in cells: a 2 by 3 item on 64-unit cells
				// becomes 128 by 192.
				rt.sizeDelta = new Vector2(cellSize * itemData.width, cellSize * itemData.height);
				// Rect in UI has invert rotation of scene go because of camera rotate.
				transform.localRotation = Quaternion.Euler(0, 0, -1*(itemData.GetRotationAngle(direction)));

				rt.anchoredPosition = anchoredPosition;

				// sets the sprite
				imageItem.sprite = data.sprite;
			}
			else if (mode == GridPlacedItemMode.ThreeD)
			{
				// Grid coordinates map onto the XZ plane in 3D, so an anchored (3, 5) becomes
				// local (3, 0, 5), and the rotation turns about Y with the sign kept positive
				// instead of about Z.
				transform.localPosition = new Vector3(anchoredPosition.x, 0f, anchoredPosition.y);
				transform.localRotation = Quaternion.Euler(0, itemData.GetRotationAngle(direction), 0);
				
				// Instantiate before add Component
				var go = GameObject.Instantiate(data.gridPrefab, transform);
				// Disable box collider in pedestal item
				go.transform.localPosition = Vector3.zero;
				if (go.GetComponent<BoxCollider>() != null)
				{
					GameObject.Destroy(go.GetComponent<BoxCollider>());
				}

				// The prefab's own controller is fetched before the armory controller is added, so
				// its OriginTransform can be copied across before it is destroyed.
				GridItemController itemController = go.GetComponent<GridItemController>();
				_controller = go.AddComponent<ArmoryGridItemController>();
				
				go.GetComponent<ArmoryGridItemController>().EnableTooltips = true;
				_controller.PlacedItem = this;
				_controller.TooltipDelay = 0.2f;

				// Order matters here: the original materials are recorded before the lock check
				// may overwrite them, and both need _controller assigned above.
				GetMaterialDefaultData();
				CheckConditionChangeLockMaterial();

				if (itemController)
				{
					go.GetComponent<ArmoryGridItemController>().SetOriginTransform = itemController.OriginTransform;
					GameObject.Destroy(go.GetComponent<GridItemController>());
				}

				// Routes the inherited show and hide tooltip events to the new controller;
				// _addEvent flags that this subscription was made.
				onHideTooltip += _controller.EventInternalHideTooltip;
				onShowTooltip += _controller.EventInternalShowTooltip;
				_addEvent = true;
			}
		}

		/// <summary>
		/// Scans every renderer under the controller's object and stores its sharedMaterials array
		/// the first time that renderer appears; renderers already recorded are skipped by
		/// reference comparison.
		/// </summary>
		private void GetMaterialDefaultData()
		{
			var meshRenderers = _controller.GetComponentsInChildren<MeshRenderer>();
			for (var i = 0; i < meshRenderers.Length; i++)
			{
				var mesh = meshRenderers[i];
				var materials = mesh.sharedMaterials;

				if (_materialDefaultData.FindIndex(data => data.meshRenderer == mesh) == -1)
				{
					var materialData = new MaterialDefaultData()
					{
						meshRenderer = mesh,
						materials = materials
					};
					_materialDefaultData.Add(materialData);
				}
			}
		}

		/// <summary>
		/// Chooses, per renderer, between the recorded originals and the lock material. The item
		/// counts as unlocked when the collector reports it unlocked and new, or when the save data
		/// reports it unlocked and the collector's isNew flag is false; &amp;&amp; binds tighter
		/// than ||, so these are the two cases. Unlocking or a met screen condition restores the
		/// originals, and only when both fail does every slot get lockMaterial.
		/// </summary>
		public void CheckConditionChangeLockMaterial(bool unlockItem = false)
		{
			var hasCondition = _armoryRoomManagementScreen.CheckConditionUnlockItem(this);
			var unlockBaseItem = _collectorManager.IsItemUnlocked(_armoryShopItem.inventoryItemData, out var isNew) && isNew || (DataManager.Instance.IsItemUnlocked(_armoryShopItem.itemID) && !isNew);

			var meshRenderers = _controller.GetComponentsInChildren<MeshRenderer>();
			for (var i = 0; i < meshRenderers.Length; i++)
			{
				var mesh = meshRenderers[i];
				// Shadows are switched off on every renderer, whichever branch follows.
				if (mesh.shadowCastingMode != ShadowCastingMode.Off)
				{
					mesh.shadowCastingMode = ShadowCastingMode.Off;
				}
				var materials = mesh.sharedMaterials;
				if (unlockBaseItem)
				{
					// Renderers with no recorded entry keep their current materials.
					int index = _materialDefaultData.FindIndex(data => data.meshRenderer == mesh);
					if (index != -1)
					{
						for (var x = 0; x < materials.Length; x++)
						{
							materials[x] = _materialDefaultData[index].materials[x];
						}
						mesh.materials = materials;
					}
				}
				else if (!hasCondition)
				{
					// Every slot of the renderer gets the same lock material; the edited array is
					// assigned back because the array returned by sharedMaterials is a copy.
					for (var x = 0; x < materials.Length; x++)
					{
						materials[x] = _armoryShopItem.lockMaterial;
					}
					mesh.materials = materials;
				}
				else if (hasCondition)
				{
					int index = _materialDefaultData.FindIndex(data => data.meshRenderer == mesh);
					if (index != -1)
					{
						for (var x = 0; x < materials.Length; x++)
						{
							materials[x] = _materialDefaultData[index].materials[x];
						}
						mesh.materials = materials;
					}
				}
			}		
		}

		/// <summary>
		/// Build tooltips
		/// </summary>
		protected override void BuildTooltip(TooltipBuilder builder)
		{
			// Assembles the tooltip from top to bottom: item icon, name, tag subtitle, then weapon
			// stats or powerup lines, description, consumable routines and finally the unlock
			// requirement. Where a default is passed, as with the raw item name here, translation
			// falls back to it.
			string nameTerm = TranslationUtil.GetTermTranslationSafe(_instancedItem.ItemData.GetTermItemName(), _instancedItem.ItemData.itemName);

			string baseDamageTerm = TranslationUtil.GetTermTranslationSafe(ItemStatID.Damage.GetItemStat());
			string fireRateTerm = TranslationUtil.GetTermTranslationSafe(ItemStatID.AttackSpeed.GetItemStat());
			string critChanceTerm = TranslationUtil.GetTermTranslationSafe(ItemStatID.CritProbability.GetItemStat());
			string critDamageTerm = TranslationUtil.GetTermTranslationSafe(ItemStatID.CritModifier.GetItemStat());
			string rangeTerm = TranslationUtil.GetTermTranslationSafe(ItemStatID.Range.GetItemStat());
			string lifeStealTerm = TranslationUtil.GetTermTranslationSafe(ItemStatID.LifeSteal.GetItemStat());
			string statDpsTerm = TranslationUtil.GetTermTranslationSafe("Item_Stat_DPS");
			string blockTerm = TranslationUtil.GetTermTranslationSafe("Item_Stat_Block_Damage");
			string blockCooldownTerm = TranslationUtil.GetTermTranslationSafe("Item_Stat_Cooldown_Block");
			string scalingTerm = TranslationUtil.GetTermTranslationSafe("Item_Stat_Scaling");

			builder.AddItem(_instancedItem, true);
			builder.AddLine(nameTerm, UILineStyle.Title);
			builder.AddLine(global::Utilities.TagString(_instancedItem.ItemData.ListKeyTag()), UILineStyle.Subtitle);

			// The cast yields null for non-weapon data, which sends it to the powerup branch.
			InventoryWeaponData weaponData = _instancedItem.ItemData as InventoryWeaponData;
			if(weaponData != null)
			{
				builder.AddSpacer();
				// Attack speed is tiered by rarity and also serves as the shield cooldown shown at
				// the end of this branch.
				float attackSpeed = InventoryItemData.GetTieredValue(weaponData.attackSpeed, _instancedItem.Rarity, 0.0f);
				float lifestealBonus;
				_instancedItem.GetIntrinsicStat(ItemStatID.ReloadTime, out lifestealBonus);
				if (!weaponData.isShieldItem)
				{
					TieredDamage damage = InventoryItemData.GetTieredDamage(weaponData.damage, _instancedItem.Rarity, 0.0f);
					builder.AddStatLine(baseDamageTerm, damage.baseDamage, 0.0f, "", 0.0f, false, WeaponStatType.Damage, 0.0f, lifestealBonus);
					builder.AddScalingDescriptionLine(scalingTerm, damage);

					float damageBonus = 0.0f;
					// Guarded so a zero attack speed never divides; DPS is damage over attack
					// speed, so 10 damage at 0.5 gives 20.
					if(attackSpeed != 0.0f)
						builder.AddStatLine(statDpsTerm, (damage.baseDamage + damageBonus) / attackSpeed, damageBonus / attackSpeed, "", 0.0f, false, WeaponStatType.DPS, 0.0f, lifestealBonus);
					float critChance = InventoryItemData.GetTieredValue(weaponData.critChance, _instancedItem.Rarity, 0.0f), critChanceBonus =0.0f;
					// The chance is shown as a truncated whole percent, so 0.157 becomes 15.
					builder.AddStatLine(critChanceTerm, (int)((critChance + critChanceBonus) * 100.0f), critChanceBonus * 100.0f, "%", 0.0f, false, WeaponStatType.None, 0.0f, 0.0f);
					float critModifier = InventoryItemData.GetTieredValue(weaponData.critModifier, _instancedItem.Rarity, 0.0f), critModifierBonus =0.0f;
					builder.AddStatLine(critDamageTerm, (int)((critModifier + critModifierBonus) * 100.0f), critModifierBonus * 100.0f, "%", 0.0f, false, WeaponStatType.None, 0.0f, 0.0f);
					TooltipBuilder.AppendDetailedStatLine(rangeTerm, StatDisplayMode.Base, builder, weaponData.range, _instancedItem, null, ItemStatID.Range, false, null, WeaponStatType.Scale);
					TooltipBuilder.AppendDetailedStatLine(lifeStealTerm, StatDisplayMode.PercentAdditive, builder, weaponData.lifeSteal, _instancedItem, null, ItemStatID.LifeSteal, false, null, WeaponStatType.Life);
					List<ItemPowerUp> powerups = new List<ItemPowerUp>();
					TooltipBuilder.AppendStatLine(builder, _instancedItem, powerups, ItemStatID.AmmoCapacity, false, WeaponStatType.None);
					TooltipBuilder.AppendStatLine(builder, _instancedItem, powerups, ItemStatID.ReloadTime, false, WeaponStatType.None);
					TooltipBuilder.AppendStatLine(builder, _instancedItem, powerups, ItemStatID.CooldownSpeed, false, WeaponStatType.None);
				}
				else
				{
					float blockBonus = 0.0f;
					TieredBlockValue blockDamage = InventoryItemData.GetTieredBlock(weaponData.blockValues, _instancedItem.Rarity, 0.0f);
					// The block value is truncated to an int and suffixed with the translated
					// damage term.
					builder.AddStatLine(blockTerm, (int)(blockDamage.value + blockBonus), blockBonus, " " + baseDamageTerm, 0.0f, false, WeaponStatType.None);
					builder.AddScalingDescriptionLine(scalingTerm, blockDamage);
				}
				// Shields label this value as block cooldown and other weapons as fire rate, both
				// in seconds.
				builder.AddStatLine((weaponData.isShieldItem ? blockCooldownTerm : fireRateTerm), attackSpeed, 0.0f, "s", 0.0f, false, WeaponStatType.None);
			}
			else 
			{
				builder.AddSpacer();
				// Each static powerup line uses its translated stat name, falling back to the stat
				// ID text, and the display mode tied to that stat.
				foreach (Powerup powerup in _instancedItem.ItemData.powerups)
				{
					string powerupTerm = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(powerup.powerupStatID.ToString()), powerup.powerupStatID.ToString());
					StatDisplayMode displayValue = Powerup.GetDisplayMode(powerup.powerupStatID);
					builder.AddFormattedStatLine(powerupTerm, powerup, displayValue);
					
				}
				// Null or empty lists are skipped.
				if (_instancedItem.ItemData.dynamicPowerups != null && _instancedItem.ItemData.dynamicPowerups.Count > 0)
				{
					foreach (DynamicPowerup dynamicPowerup in _instancedItem.ItemData.dynamicPowerups)
					{
						String dynamicPowerupTerm = TranslationUtil.GetTermTranslationItemDynamicPowerUp(dynamicPowerup, builder.StyleManifest);
						builder.AddLine(dynamicPowerupTerm);
					}
				}
				if (_instancedItem.ItemData.nativeResolvers != null && _instancedItem.ItemData.nativeResolvers.Count > 0)
				{
					foreach (var nativeResolver in _instancedItem.ItemData.nativeResolvers)
					{
						var nativeResolverTerm = nativeResolver.GetDescription(global::PowerUpStatID.None);
						builder.AddLine(nativeResolverTerm);
					}
                }

				// Display Upgradeable information
				if (_instancedItem.ItemData.isUpgradeable)
				{
                    // An upgradeable item with no translation for its upgrade key gets a
                    // single-space line.
                    string upgradeTerm = TranslationUtil.GetTermTranslationSafe("Item_Upgrade_" + _instancedItem.ItemData.ItemID.ToString(), " ");
                    builder.AddLine(upgradeTerm);
                }
			}

			// Adds the item's own translated description when its key exists and then each
			// behaviour routine's description; if neither produced a line, GetTermDescription is
			// still called as a fallback.
			if (_instancedItem.ItemData.hasDescription)
			{
				bool hasDescription = false;
				if (TranslationUtil.HasI2Key(_instancedItem.ItemData.ItemID.GetItemDescription()))
				{
					var descriptionTerm = TranslationUtil.GetTermDescription(_instancedItem.ItemData);
					builder.AddLine(descriptionTerm, UILineStyle.Description);
					hasDescription = true;
				}

				if (_instancedItem.ItemData.behaviourRoutines != null && _instancedItem.ItemData.behaviourRoutines.Count > 0)
				{
					foreach (var routine in _instancedItem.ItemData.behaviourRoutines)
					{
						var routineDescriptionTerm = TranslationUtil.GetTermDescription(routine);
						builder.AddLine(routineDescriptionTerm, UILineStyle.Description);
						hasDescription = true;
					}
				}

				if (!hasDescription)
				{
					var fallbackDescTerm = TranslationUtil.GetTermDescription(_instancedItem.ItemData);
					builder.AddLine(fallbackDescTerm, UILineStyle.Description);
				}
			}
			if (_instancedItem.ItemData.isConsumable)
			{
				// Routines come from the inherited itemData, not _instancedItem.ItemData as
				// elsewhere in this method. Each text is built from ROUTINE_ plus the routine's
				// key, falling back to its own Description, and the plural form is passed only
				// when its key exists, otherwise null.
				foreach (ParameterizedRoutine routine in itemData.routines)
				{
					if (routine.routine != null)
					{
						string term = "ROUTINE_" + routine.routine.i2Key;
						string termPlural = term + "_PLURAL";

						string defaultV = routine.routine.Description(routine);
						string s = TranslationUtil.GetTermTranslationSafe(term, defaultV);
						string localizedString1 = TranslationUtil.HasI2Key(termPlural) ? TranslationUtil.GetTermTranslationSafe(termPlural, defaultV) : null;
						builder.AddLine(routine.routine.Description(routine, s, localizedString1));
					}
				}
			}

			// A custom message is shown verbatim. Other conditions translate a template and fill
			// {0} with the required number and, for tag conditions, {1} with the translated tag,
			// so number 3 puts "3" where {0} stood.
			if (_armoryShopItem.haveCondition)
			{
				var requirement = _armoryShopItem.requirement;
				if (requirement.conditionUnlockItem.conditionUnlock != ConditionUnlock.None)
				{
					string conditionText;
					if (requirement.conditionUnlockItem.conditionUnlock == ConditionUnlock.CustomMessage)
					{
						conditionText = requirement.conditionUnlockItem.description;
					}
					else
					{
						conditionText = TranslationUtil.GetTermTranslationSafe(requirement.conditionUnlockItem.conditionUnlock.GetRequirementDes());
						if (requirement.conditionUnlockItem.conditionUnlock == ConditionUnlock.NumberItemRarity)
						{
							conditionText = conditionText.Replace("{0}", $"{requirement.conditionUnlockItem.number}");
						}
						else if (requirement.conditionUnlockItem.conditionUnlock == ConditionUnlock.NumberItemTag)
						{
							conditionText = conditionText.Replace("{0}", $"{requirement.conditionUnlockItem.number}");

							var itemTagTerm = TranslationUtil.GetTermTranslationSafe(requirement.conditionUnlockItem.itemTag.Id.GetItemTag());
							conditionText = conditionText.Replace("{1}", itemTagTerm);
						}
					}
					builder.AddRequirementUnlockLine(conditionText);
				}
			}
		}

		/// <summary>
		/// Showing opens the tooltip and rebuilds the 3D preview, while hiding only hides the
		/// tooltip and leaves the preview in place; nothing happens when the manager returns no
		/// tooltip.
		/// </summary>
		public override void ShowTooltip(bool isShow)
		{
			var tooltip = _armoryRoomTooltipManager.GetTooltip();
			if (tooltip is null)
			{
				return;
			}

			if (isShow)
			{
				tooltip.ShowTooltip(BuildTooltip, this);

				// Only one preview exists at a time: the previous one, including any centering
				// wrapper and its children, is destroyed first.
				if (_armoryRoomManagementScreen.PreviewItem != null)
				{
					Destroy(_armoryRoomManagementScreen.PreviewItem);
				}

				GameObject itemGameObject = null;
				var ratioScale = 1f;
				// Weapons preview their mounted prefab and other items their grid prefab, each
				// with its own scale ratio; with no prefab there is no preview.
				if (_armoryShopItem.inventoryItemData is InventoryWeaponData)
				{
					itemGameObject = _armoryShopItem.inventoryItemData.mountedPrefab;
					ratioScale = _armoryRoomManagementScreen.RatioScalePreviewWeaponItem;
				}
				else if (_armoryShopItem.inventoryItemData is not null)
				{
					itemGameObject = _armoryShopItem.inventoryItemData.gridPrefab;
					ratioScale = _armoryRoomManagementScreen.RatioScalePreviewItem;
				}

				if (itemGameObject == null)
				{
					return;
				}
				
				// The prefab's world scale is captured before instantiation for the size match at
				// the end.
				var localScalePreviewItemGameObject = itemGameObject.transform.lossyScale;

				// Instance preview item
				_armoryRoomManagementScreen.PreviewItem = Instantiate(itemGameObject, _armoryRoomManagementScreen.ItemShopPosition);

				// Uses the same unlock rule as CheckConditionChangeLockMaterial. A locked preview
				// gets the lock material on every slot, and a locked weapon also hides its first
				// grandchild when one exists.
				var hasCondition = _armoryRoomManagementScreen.CheckConditionUnlockItem(this);
				var unlockBaseItem = _collectorManager.IsItemUnlocked(_armoryShopItem.inventoryItemData, out var isNew) && isNew || (DataManager.Instance.IsItemUnlocked(_armoryShopItem.itemID) && !isNew);
				if (!unlockBaseItem && !hasCondition)
				{
					foreach (var mesh in _armoryRoomManagementScreen.PreviewItem.GetComponentsInChildren<MeshRenderer>())
					{
						var materials = mesh.sharedMaterials;
						for (var x = 0; x < materials.Length; x++)
						{
							materials[x] = _armoryShopItem.lockMaterial;
						}
						mesh.materials = materials;
					}
					
					if (_armoryShopItem.inventoryItemData is InventoryWeaponData && _armoryRoomManagementScreen.PreviewItem.transform.childCount > 0 && _armoryRoomManagementScreen.PreviewItem.transform.GetChild(0).childCount > 0)
					{
						_armoryRoomManagementScreen.PreviewItem.transform.GetChild(0).GetChild(0).gameObject.SetActive(false);
					}
				}

				// With a box collider, the preview is shifted by the negated collider center on X
				// and Z only and wrapped in a new "Center" object at the shop position's origin,
				// so it turns about its footprint's middle. Otherwise a MountedItem supplies the
				// wrapper. Either way, PreviewItem then refers to the wrapper.
				var boxCollider = _armoryRoomManagementScreen.PreviewItem.GetComponent<BoxCollider>();
				if (boxCollider)
				{
					Vector3 vector = -boxCollider.center;
					vector.y = 0;
					_armoryRoomManagementScreen.PreviewItem.transform.localPosition = vector;

					var go = new GameObject("Center " + _armoryRoomManagementScreen.PreviewItem.name);
					go.transform.SetParent(_armoryRoomManagementScreen.PreviewItem.transform.parent);
					go.transform.localScale = Vector3.one;
					go.transform.localPosition = Vector3.zero;

					_armoryRoomManagementScreen.PreviewItem.transform.SetParent(go.transform);

					_armoryRoomManagementScreen.PreviewItem = go;
				}
				else
				{
					var mountedItem = _armoryRoomManagementScreen.PreviewItem.GetComponent<MountedItem>();
					if (mountedItem)
					{
						var go = mountedItem.CreateCenterObject();
						go.transform.SetParent(_armoryRoomManagementScreen.PreviewItem.transform.parent);
						_armoryRoomManagementScreen.PreviewItem.transform.SetParent(go.transform);

						_armoryRoomManagementScreen.PreviewItem = go;

						// This zero scale is temporary; the final scaling step replaces it.
						_armoryRoomManagementScreen.PreviewItem.transform.localScale = Vector3.zero;
					}
				}

				// The animation component goes on whatever PreviewItem now is, which is the
				// wrapper when one was made, so bobbing and rotation move the item with its
				// centering offset intact.
				var armoryPreviewItem = _armoryRoomManagementScreen.PreviewItem.AddComponent<ArmoryPreviewItem>();
				armoryPreviewItem.InstancedItem = _armoryShopItem.instancedItem;
				armoryPreviewItem.ArmoryPreviewItemData = _armoryRoomManagementScreen.ArmoryPreviewItemData;
				if (_armoryShopItem.inventoryItemData is InventoryWeaponData)
				{
					armoryPreviewItem.IsWeaponItem = true;
				}
				else
				{
					armoryPreviewItem.IsWeaponItem = false;
				}

				// Add VFXTrail item
				var meshRenderers = _armoryRoomManagementScreen.PreviewItem.GetComponentsInChildren<MeshRenderer>();
				// The trail is spawned only when there is a renderer to target, and it follows the
				// first one found.
				if (meshRenderers.Length > 0)
				{
					var vfxTrail = Instantiate(_armoryRoomManagementScreen.VFXTrailItemMoveToChest, _armoryRoomManagementScreen.PreviewItem.transform);
					vfxTrail.active = true;
					vfxTrail.target = meshRenderers[0].transform;
				}

				// Called once now so the preview is placed and turned before its first Update.
				armoryPreviewItem.SetItemDynamic();
				armoryPreviewItem.SetRotation();
				var localScaleItemShopPosition = _armoryRoomManagementScreen.ItemShopPosition.lossyScale;
				// The local scale is the prefab's world scale divided per axis by the shop
				// position's world scale, times the ratio: a prefab scale of 1, a shop position
				// scale of 0.5 and a ratio of 2 give 4.
				var scaleLocalScale = new Vector3(localScalePreviewItemGameObject.x / localScaleItemShopPosition.x, localScalePreviewItemGameObject.y / localScaleItemShopPosition.y, localScalePreviewItemGameObject.z / localScaleItemShopPosition.z);
				_armoryRoomManagementScreen.PreviewItem.transform.localScale = scaleLocalScale * ratioScale;
			}
			else
			{
				tooltip.Hide();
			}
		}

		/// <summary>
		/// While the manager locks tooltips, both show and hide events are swallowed, which keeps
		/// the current tooltip state.
		/// </summary>
		public override void EmitOnShowTooltip()
		{
			if (_armoryRoomTooltipManager.LockTooltip)
			{
				return;
			}
			base.EmitOnShowTooltip();
		}

		public override void EmitOnHideTooltip()
		{
			if (_armoryRoomTooltipManager.LockTooltip)
			{
				return;
			}
			base.EmitOnHideTooltip();
		}
	}
}
