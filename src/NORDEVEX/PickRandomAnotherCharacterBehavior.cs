/*
 * A character behavior that, when a run starts, swaps the hero for a clone of the current
 * character data that carries the perks, sounds, prefab, stats and IDs of another randomly chosen
 * unlocked character. OnRunReady builds the clone, rewrites the stored starter selection and fades
 * the hero out, and the fade callback loads the clone. OnCharacterAndWeaponsReady then restores
 * the selected character ID and the previous starter selection. OnRunEnd destroys the clone and
 * reselects the original. The fields carry state between these calls.
 */
using System.Linq;
using UnityEngine;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/Character/" + nameof(PickRandomAnotherCharacterBehavior))]
	public class PickRandomAnotherCharacterBehavior : CharacterBehavior
	{
		[SerializeField] private CharacterDataManifest    characterDataManifest;
		[SerializeField] private InventoryItemManifest    inventoryItemManifest;
		/// <summary>
		/// Runtime-only references to the original character and the donor character, cleared in
		/// OnRunEnd.
		/// </summary>
		[System.NonSerialized]   private CharacterData currentCharacter;
		[System.NonSerialized]   private CharacterData anotherCharacter;
		[SerializeField]         private GameObject    smokeFx;
		private                  StarterSelectionData  previousSelectionData;
		/// <summary>
		/// Set true only after the clone has loaded, so OnCharacterAndWeaponsReady reverts nothing
		/// before the swap.
		/// </summary>
		private                  bool                  shouldRevertStartingOption;
		private                  bool                  clonedCharacterSwitched;

		private void LoadAndShowNewCharacter(IGameStateProvider stateProvider, ICharacterActor characterActor, CharacterData characterData)
		{
			characterActor.IsMovementLocked = false;
			DataManager.Instance.SelectedCharacter = characterData;
			stateProvider.ReloadCharacter(true, true, true);
			// Assigned after ReloadCharacter, so the reload still sees the donor's ID copied onto
			// the clone.
			characterData.characterID       = CharacterID.Yurij;
			shouldRevertStartingOption      = true;
			clonedCharacterSwitched         = true;
			characterActor.ShowCharacter(null);
		}

		private bool IsItemUnlocked(IUnlockStatusProvider unlockStatusProvider, InventoryItemData item)
		{
			// Counts as unlocked when the provider answers and reports it unlocked, or when the
			// provider reports it locked but DataManager has it unlocked; a failed check that
			// still reports unlocked returns false.
			var unlockStatusProviderCheck = unlockStatusProvider.IsItemUnlocked(item, out bool isUnlocked);
			if ((unlockStatusProviderCheck && isUnlocked) ||
			    (!isUnlocked && DataManager.Instance.IsItemUnlocked(item.ItemID)))
				return true;
			else return false;
		}

		public override void OnRunReady(IGameStateProvider stateProvider, IUnlockStatusProvider unlockStatusProvider, ICharacterStatProvider characterStatProvider, ICharacterActor characterActor)
		{
			clonedCharacterSwitched = false;
			currentCharacter        = stateProvider.CurrentCharacterData;
			// Starting equal to currentCharacter makes the loop below pick at least once.
			anotherCharacter        = currentCharacter;
			var allCharacters = characterDataManifest.list.Where(characterData => characterData != currentCharacter && unlockStatusProvider.IsCharacterUnlocked(characterData)).ToArray();
			Debug.Log("Allowed Character Count " + allCharacters.Length + "Current :" + currentCharacter);
			while (anotherCharacter == currentCharacter)
				anotherCharacter = RGUtility.Pick(allCharacters);

			// Finds the archetype that has an aspect for the original character's ID, falling back
			// to NONE.
			var associatedArchetype = characterDataManifest.archetypes.FirstOrDefault(x => x.aspects.Any(c => c.characterID == currentCharacter.characterID));
			var associatedArchetypeID = associatedArchetype == null ? CharacterArchetypeID.NONE : associatedArchetype.archetypeID;
			// The copied lists are new List instances, so later edits to the clone's lists leave
			// the donor's lists untouched.
			var cloned = Object.Instantiate(currentCharacter);
			cloned.perks              = new System.Collections.Generic.List<CharacterPerk>(anotherCharacter.perks);
			cloned.audios             = new System.Collections.Generic.List<CharacterSoundBundle>(anotherCharacter.audios);
			cloned.preferredTags      = new System.Collections.Generic.List<ItemTag>(anotherCharacter.preferredTags);
			cloned.characterPrefab    = anotherCharacter.characterPrefab;
			cloned.useModificationData = anotherCharacter.useModificationData;
			cloned.modificationData    = anotherCharacter.modificationData;
			cloned.stat               = anotherCharacter.stat;
			cloned.overriddenArchetypeID = associatedArchetypeID;
			cloned.overriddenCharacterID = anotherCharacter.characterID;
			cloned.characterID = anotherCharacter.characterID;

			var allUniqueItems = inventoryItemManifest.items.Where(item => item.isUnique && !(item is InventoryWeaponData) && IsItemUnlocked(unlockStatusProvider, item)).ToArray();
			var startWeapon = RGUtility.Pick(anotherCharacter.startingWeaponsSelection.Where(wpId =>
			{
				var wpData = inventoryItemManifest.GetItem(wpId);
				if (wpData == null)
					return false;
				return IsItemUnlocked(unlockStatusProvider, wpData);
			}).ToArray());
			var startItem = RGUtility.Pick(allUniqueItems).ItemID;
			// Runs only when a starter selection is stored for the original character. A stored
			// WarriDumb weapon or UniqueWarriDumb item becomes the random pick; any other stored
			// value becomes default.
			if (DataManager.Instance.TryGetStarterSelectionData(currentCharacter.characterID, out var storedStarterData))
			{
				previousSelectionData = storedStarterData;
				var starterData = new StarterSelectionData
				{
					characterID  = CharacterID.Yurij,
					weaponID     = storedStarterData.weaponID == ItemID.WarriDumb ? startWeapon : default,
					itemID       = storedStarterData.itemID   == ItemID.UniqueWarriDumb ? startItem   : default,
					difficultyID = storedStarterData.difficultyID
				};
				DataManager.Instance.SaveStarterSelectionData(starterData);
			}

			Object.Instantiate(smokeFx, characterStatProvider.HeroPosition, Quaternion.identity);
			shouldRevertStartingOption = false;
			// Movement stays locked until LoadAndShowNewCharacter runs from the fade callback.
			characterActor.IsMovementLocked = true;
			characterActor.FadeCharacter(() => LoadAndShowNewCharacter(stateProvider, characterActor, cloned));
		}

		public override void OnCharacterAndWeaponsReady(ICharacterActor characterActor)
		{
			if (currentCharacter == null || anotherCharacter == null || !shouldRevertStartingOption)
				return;
			// SelectedCharacter is the clone here, so only its ID goes back to the original's.
			DataManager.Instance.SelectedCharacter.characterID = currentCharacter.characterID;
			DataManager.Instance.SaveStarterSelectionData(previousSelectionData);
			shouldRevertStartingOption = false;
		}

		public override void OnRunEnd(IGameStateProvider stateProvider)
		{
			if (currentCharacter == null) return;
			if (clonedCharacterSwitched)
			{
				// The clone was made with Instantiate, so it is destroyed before the original is
				// reselected.
				Object.Destroy(stateProvider.CurrentCharacterData);
				DataManager.Instance.SelectedCharacter = currentCharacter;
				clonedCharacterSwitched = false;
			}
			// Clearing these turns later calls of both hooks into no-ops until the next
			// OnRunReady.
			currentCharacter = null;
			anotherCharacter = null;
		}
	}
}
