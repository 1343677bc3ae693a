/*
 * Runs the pre-run starting selection screen. It is a list of buttons showing the character's
 * class line, the chosen difficulty, the starting weapon and the starting item, plus a confirm
 * button. UpdateData fills the buttons from the starter selection saved in DataManager, or from
 * defaults. Hovering a non-class button opens the difficulty panel or the item panel, and those
 * panels report choices back through events that set weaponID, itemID and _currentDiff and trigger
 * a redraw. Confirming saves the selection and raises OnConfirmed. canMove tells the companion
 * controller when keyboard and gamepad navigation is allowed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NORDEVEX.Collector;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
	public class UIStartingSelection : MonoBehaviour
	{
		[SerializeField] private CanvasGroup      canvasGroup;
		[SerializeField] private List<StartingButton>         listButton;               
		[SerializeField] private Button           buttonConfirmed;
		[SerializeField] private UIDifficultyPanel _difficultyPanel;
		[SerializeField] private UIStartingItemPanel _uiStartingItemPanel;
		[SerializeField] private UIHandlePointer       buttonConfirmedHandlePointer;
		[SerializeField] private UIStartingSelectionController _controller;

		[SerializeField] private Color colorDefaultClass     = Color.white;
		/// <summary>
		/// The class button is set to maxWidth, then widened to offsetWidth plus its title's
		/// preferred width once the text comes within 10 units of maxWidth (see UpdateSizeButton).
		/// </summary>
		[SerializeField] private float offsetWidth;
		[SerializeField] private float maxWidth;
		[SerializeField] private Color colorArchetype;
		[Header("Data")]
		[SerializeField] private InventoryItemManifest _itemManifest;
		
		[Header("Tween")]
		[SerializeField] private float    tweenDuration = 0.2f;
		[SerializeField] private Ease     tweenEase     = Ease.OutQuad;

		private ICursorManager _cursorManager;
		private ISoundPlayer   _soundPlayer;
		private IGameStateProvider _gameStateProvider;
		
		private CharacterData           _characterData;
		private CharacterArchetypeData _archetype;
		private List<DifficultyModifierData> _difficulties;
		private DifficultyModifierData _currentDiff;
		/// <summary>
		/// Navigation list: ListButton without the CharacterClass button, in the same order; the
		/// controller moves through it by index.
		/// </summary>
		private List<StartingButton> listButtonController;
		private StartingButton       currentButton;
		private Color colorCharacterClass;
		
		/// <summary>
		/// weaponID and itemID hold the current picks. They are written by UpdateItemStarting and
		/// the item panel's events, read when isSetup is false, and saved on confirm.
		/// </summary>
		private ItemID weaponID;
		private ItemID itemID;
		private bool canMove;
		/// <summary>
		/// Which side panel is open; None means none. The Show*Panel methods do nothing if their
		/// panel is already the current type.
		/// </summary>
		private StartingButtonType currentType;
		public  bool               CanMove             => canMove;
		public  UnityEngine.UI.Button     ButtonConfirmed     => buttonConfirmed;
		public  UIHandlePointer    ButtonConfirmedHandlePointer => buttonConfirmedHandlePointer;
		
		public StartingButton CurrentButton => currentButton;
		
		public List<StartingButton> ListButton
		{
			get
			{
				if (listButton == null)
				{
					listButton = new List<StartingButton>();
				}

				return listButton;
			}
		}

		/// <summary>
		/// Built once on first access and then cached, so later changes to listButton are not
		/// reflected here.
		/// </summary>
		public List<StartingButton> ListButtonController
		{
			get
			{
				if (listButtonController == null)
				{
					listButtonController = new List<StartingButton>();
					foreach (StartingButton button in ListButton)
					{
						if (button.ButtonType == StartingButtonType.CharacterClass)
                        {
                            continue;
                        }
						listButtonController.Add(button);
					}
				}

				return listButtonController;
			}
		}

		/// <summary>
		/// Confirmed button is handle by script on component invoked
		/// </summary>
		public event Action<CharacterData> OnConfirmed;

		public CharacterData CharacterData
		{
			get => _characterData;
			set => _characterData = value;
		}

		private void Awake()
		{
			// Awake runs before the first OnEnable, which reads _cursorManager, so the services
			// are resolved in time.
			var container = CoreLifetimeScope.SharedContainer;
			_cursorManager = container.Resolve<ICursorManager>();
			_soundPlayer = container.Resolve<ISoundPlayer>();
			_gameStateProvider = container.Resolve<IGameStateProvider>();
		}

		private void Start()
		{
			_difficultyPanel.Hide();
			_uiStartingItemPanel.Hide();

			buttonConfirmed.onClick.RemoveAllListeners();
			buttonConfirmed.onClick.AddListener(HandleConfirmed);
			// Hovering confirm moves controller focus to confirm and closes any open panel, so at
			// most one of a list button and confirm is active.
			buttonConfirmedHandlePointer.OnEnter += delegate
			{
				_controller.OnEnterButtonConfirmed(true);
				_soundPlayer.PlayUISound(GameSoundID.ENT_UI_MISC_CLICK2);
				HideAllPanel();
			};
			buttonConfirmedHandlePointer.OnExit  += delegate { _controller.OnEnterButtonConfirmed(false); };
            
			// The CharacterClass button gets no hover handlers, so it never opens a panel.
			foreach (var button in ListButtonController)
			{
				button.OnEnter += delegate
				{
					OnHighlight(button);
				};
				
				button.OnExit += delegate
				{
					button.IsHoverIconObject = false;
				};
			}

			// The panels report back through these events. Item and weapon choices go to the ID
			// fields, difficulty goes to _currentDiff, and a selection triggers OnUpdateData to
			// redraw the buttons.
			_difficultyPanel.OnStartingSelectionController += OnStartingSelectionController;
			_difficultyPanel.OnCharacterDifficultySelected += OnUpdateData;
			_difficultyPanel.OnUpdateDiff += OnUpdateDiff;
			_uiStartingItemPanel.OnStartingSelectionController += OnStartingSelectionController;
			_uiStartingItemPanel.OnItemSelectSelected += OnUpdateData;
			_uiStartingItemPanel.OnUpdateItemID += OnUpdateItemID;
			_uiStartingItemPanel.OnUpdateWeaponID += OnUpdateWeaponID;
			colorCharacterClass = colorDefaultClass;
		}

		public void Hide()
		{
			canMove = false;
			gameObject.SetActive(false);
			DisableAllHighlight();
			ResetValue();
			HideAllPanel();
		}
		
		public void Show()
		{
			// Alpha stays 0 until UpdateSizeButton has resized the class button at end of frame
			// and set it back to 1.
			canvasGroup.alpha = 0;
			gameObject.SetActive(true);
			StartCoroutine(UpdateSizeButton());
		}

		/// <summary>
		/// Fades out over tweenDuration. With isCallbackCallBefore, the callback runs once, during
		/// the fade, when elapsed time reaches timeLine: with tweenDuration 0.2 and timeLine 0.1 it
		/// fires halfway. If timeLine is above tweenDuration it is never reached. Otherwise the
		/// callback runs after the object is deactivated. Alpha is put back to 1 after hiding.
		/// </summary>
		public void HideAnimated(Action callback, bool isCallbackCallBefore = false, float timeLine = 0)
		{
			canMove = false;
			DisableAllHighlight();
			ResetValue();
			var isCall = false;
			var teewn = canvasGroup.DOFade(0.0f, tweenDuration).SetEase(tweenEase);
			if (isCallbackCallBefore)
			{
				teewn.OnUpdate(() =>
				{
					var position = teewn.position;
					if (position >= timeLine && !isCall)
					{
						callback?.Invoke();
						isCall = true;
					}
				}).OnComplete(() =>
				{
					gameObject.SetActive(false);
					HideAllPanel();
					canvasGroup.alpha = 1;
					gameObject.SetActive(false);
				});
				return;
			}
			
			teewn.OnComplete(() =>
			{
				gameObject.SetActive(false);
				HideAllPanel();
				canvasGroup.alpha = 1;
				callback?.Invoke();
			});
		}
		
		/// <summary>
		/// isSetup true reloads choices from saved starter data or defaults. false redraws from the
		/// current weaponID, itemID and _currentDiff. Difficulties and archetype are stored even
		/// when there are no buttons.
		/// </summary>
		public void UpdateData(List<DifficultyModifierData> difficulties, CharacterArchetypeData archetype, CharacterData characterData, bool isSetup = true)
		{
			_difficulties = difficulties;
			_archetype    = archetype;

			if (ListButton.Count <= 0)
			{
				return;
			}

			UpdateSizeButton();
			
			foreach (var button in ListButton)
			{
				button.OnEnableCustom();
				if (button.ButtonType == StartingButtonType.CharacterClass)
				{
					UpdateCharacterClass(archetype, characterData, button);
				}
				else if (button.ButtonType == StartingButtonType.Difficulty)
				{
					UpdateDifficulty(button, difficulties, isSetup, characterData);

					// The difficulty button's effect shows only while the PlayerPrefs key
					// UnlockDiff is 1; ShowPanel clears that key the first time the difficulty
					// button is hovered.
					if (isSetup)
					{
						var isUnlockDiff = IsUnlockDiff();
						button.OnEffect(isUnlockDiff);
					}
				}
				else
				{
					UpdateItemStarting(characterData, button, isSetup);
				}
			}
		}

		private bool IsUnlockDiff()
		{
			return PlayerPrefs.HasKey("UnlockDiff") && PlayerPrefs.GetInt("UnlockDiff") == 1;
		}
		
		/// <summary>
		/// Colours the class title with the highest difficulty passed. That is one step below the
		/// character's stored maxDifficulty, capped at GameConfig.maxDifficulty. With underlying
		/// values stored 3 and config 5, difficulty 2 is used; with stored 7 and config 5, 6 &gt; 5
		/// so 5 is used. With no record, no difficulties or no match, colorDefaultClass is kept.
		/// _difficulties must be non-null here.
		/// </summary>
		public void UpdateCharacterClass(CharacterArchetypeData archetype, CharacterData characterData, StartingButton button)
		{
			Color  originalColor = colorDefaultClass;
			var difficultyMaxCompleted = _gameStateProvider.GameConfig.maxDifficulty;
			
			if (DataManager.Instance.TryGetDifficultyCharacterData(characterData.characterID, out var characterDiff) &&
			    _difficulties.Count > 0)
			{
				var diffPassed = characterDiff.maxDifficulty == DifficultyID.None
					? DifficultyID.None
					: characterDiff.maxDifficulty - 1;
				
				DifficultyModifierData diffModifiedData = null;
				
				if (characterDiff.maxDifficulty - 1 > difficultyMaxCompleted)
				{
					diffModifiedData = _difficulties.Find(x => x.difficultyID == difficultyMaxCompleted);
				}
				else
				{
					diffModifiedData = _difficulties.Find(x => x.difficultyID== diffPassed);
				}
				
				if (diffModifiedData)
				{
					originalColor = diffModifiedData.color;
				}
			}
			
			// Stored so ShowDiffPanel passes the same colour to the difficulty panel.
			colorCharacterClass = originalColor;

			var title = I2TermsUtility.GetCharacterClass(characterData.characterID.ToString());
			// Text is the archetype name in colorArchetype, a dash, then the translated class
			// title in the difficulty colour.
			button.SetTitleCharacterClass(
				$"<color=#{RGUtility.ColorToHex(colorArchetype)}>{GetArchetypeName(archetype.archetypeID)}</color> - <color=#{RGUtility.ColorToHex(originalColor)}>{NORDEVEX.TranslationUtil.GetTermTranslationSafe(title)}");

			string GetArchetypeName(CharacterArchetypeID archetypeID)
			{
				return NORDEVEX.TranslationUtil.GetTermTranslationSafe($"Character_{archetypeID}_Name");
			}
		}

		/// <summary>
		/// GetWeaponAndItem always runs. When isSetup is false its result is replaced by a manifest
		/// lookup of the current IDs. Each field is then written back from what is shown, so a
		/// missing item becomes ItemID.None.
		/// </summary>
		public void UpdateItemStarting(CharacterData characterData, StartingButton button, bool isSetup)
		{
			InventoryItemData weapon = null;
			InventoryItemData item = null;
			DataManager.Instance.TryGetStarterSelectionData(characterData.characterID, out var starterSelectionData);
	        
			GetWeaponAndItem(ref weapon, ref item, starterSelectionData, characterData.startingWeaponsSelection, characterData.startingItemsSelection);
			if (!isSetup)
			{
				weapon = _itemManifest.GetItem(weaponID);
				item = _itemManifest.GetItem(itemID);
			}
			
			if (button.ButtonType == StartingButtonType.Weapon)
			{
				button.UpdateIconItem(weapon);
				weaponID = weapon == null ? ItemID.None : weapon.ItemID;
			}

			if (button.ButtonType == StartingButtonType.Item)
			{
				button.UpdateIconItem(item, item == null);
				itemID = item == null ? ItemID.None : item.ItemID;
			}
		}
		
		/// <summary>
		/// Saved data wins. The weapon comes from its saved ID, falling back to the first allowed
		/// weapon. The item comes from its saved ID but becomes null if CollectorManager reports it
		/// locked, with no fallback. Without saved data the first entry of each list is used. Empty
		/// lists leave the value null.
		/// </summary>
		private void GetWeaponAndItem(ref InventoryItemData weapon, ref InventoryItemData item,  StarterSelectionData data, List<ItemID> weaponIds, List<ItemID> itemIds)
		{
			if (!data.IsNull())
			{	
				weapon = _itemManifest.GetItem(data.weaponID);
				if (weapon == null && weaponIds.Count > 0)
				{
					weapon = _itemManifest.GetItem(weaponIds[0]);
				}
				
				item = _itemManifest.GetItem(data.itemID);
				if (!CollectorManager.Instance.IsItemUnlocked(item, out _))
				{
					item = null;
				}
				return;
			}
			
			if (weaponIds.Count > 0)
			{
				weapon = _itemManifest.GetItem(weaponIds[0]);
			}

			if (itemIds.Count > 0)
			{
				item = _itemManifest.GetItem(itemIds[0]);
			}
		}

		/// <summary>
		/// Once _currentDiff is set and the panel's max archetype difficulty is nonzero, the
		/// current choice is kept. Otherwise the saved difficulty's index is used, clamped to the
		/// panel's last button: saved index 4 with 3 panel buttons gives 2. An unknown saved ID or
		/// no saved data gives the first difficulty. An empty list changes nothing.
		/// </summary>
		public void UpdateDifficulty(StartingButton button, List<DifficultyModifierData> difficulties, bool isSetup, CharacterData characterData)
		{
			if (difficulties.Count <= 0)
			{
				return;
			}

			var maxDiffArchetype = _difficultyPanel.GetMaxDiffArchetype(DataManager.Instance.DifficultyCharacterDatas);

			if (_currentDiff && maxDiffArchetype != 0)
			{
				button.UpdateIconDifficulty(_currentDiff.icon, _currentDiff.NameUI);
				return;
			}
			
			if (DataManager.Instance.TryGetStarterSelectionData(characterData.characterID, out var starterSelectionData))
			{
				var btnPosition = difficulties.FindIndex(btn => btn.difficultyID == starterSelectionData.difficultyID);
				if (btnPosition != -1)
				{
					if (_difficultyPanel.ListButtons.Count > 0)
					{
						if (btnPosition > _difficultyPanel.ListButtons.Count - 1)
						{
							btnPosition = _difficultyPanel.ListButtons.Count - 1;
						}					
					}
					button.UpdateIconDifficulty(difficulties[btnPosition].icon, difficulties[btnPosition].NameUI);
					_currentDiff = difficulties[btnPosition];
				}
				else
				{
					button.UpdateIconDifficulty(difficulties[0].icon, difficulties[0].NameUI);
					_currentDiff = difficulties[0];
				}
			}
			else
			{
				button.UpdateIconDifficulty(difficulties[0].icon, difficulties[0].NameUI);
				_currentDiff = difficulties[0];
			}
		}

		/// <summary>
		/// Clicks count only while the confirm pointer is hovered; the controller sets IsHover
		/// before it invokes onClick. Saving happens before OnConfirmed is raised, and needs
		/// _currentDiff set because its difficultyID is read. With no CharacterData nothing is
		/// saved but the event still fires, with null.
		/// </summary>
		private void HandleConfirmed()
		{
			if (!buttonConfirmedHandlePointer.IsHover)
			{
				return;
			}
			
			DisableAllHighlight();
            
			if (_characterData)
			{
				DataManager.Instance.UpdateDifficultyModifier(_currentDiff, true);

				var characterData   = _characterData;

				DataManager.Instance.SaveStarterSelectionData(new StarterSelectionData
				{
					characterID = characterData.characterID,
					itemID = itemID,
					weaponID = weaponID,
					difficultyID = _currentDiff.difficultyID
				});
			}

			OnConfirmed?.Invoke(CharacterData);
			canMove = false;
			_cursorManager.IsCharacterInitialized = true;
		}

		private void DisableAllHighlight()
		{
			foreach (var button in ListButton)
			{
				button.IsHover = false;
				button.IsHoverIconObject = false;
			}
			
			if (buttonConfirmedHandlePointer)
			{
				buttonConfirmedHandlePointer.IsHover = false;				
			}
		}

		/// <summary>
		/// Passing null matches no button. That clears every highlight and sets currentButton to
		/// null, which the controller treats as focus being away from the list. Only the matched
		/// button opens its panel and plays the move sound.
		/// </summary>
		public void OnHighlight(StartingButton buttonHighlight)
		{
			foreach (var button in ListButton)
			{
				if (buttonHighlight == button)
				{
					button.IsHover = true;
					button.IsHoverIconObject = true;
					buttonConfirmedHandlePointer.IsHover = false;
					ShowPanel(button.ButtonType, button);
					_soundPlayer.PlayUISound(GameSoundID.ENT_SFX_UI_CLOSEDMENU_MOVING);
				}
				else
				{
					button.IsHover = false;
					button.IsHoverIconObject = false;
				}
			}

			currentButton = buttonHighlight;
		}
		
		/// <summary>
		/// weaponID, itemID and _characterData are left as they are.
		/// </summary>
		public void ResetValue()
		{
			_difficulties = null;
			_archetype = null;
			currentButton = null;
			_currentDiff = null;
		}

		/// <summary>
		/// Panels open only after UpdateData has stored archetype and difficulties and
		/// CharacterData has been set.
		/// </summary>
		private bool HaveData()
		{
			return _archetype != null && _difficulties != null && _characterData != null;
		}
		
		/// <summary>
		/// Hover passes isPress false, so no click sound plays. Hovering difficulty also removes
		/// its effect and saves UnlockDiff as 0.
		/// </summary>
		public void ShowPanel(StartingButtonType buttonType, StartingButton button)
		{
			if (buttonType == StartingButtonType.Weapon)
			{
				ShowWeaponPanel(false);
			}
			
			if (buttonType == StartingButtonType.Item)
			{
				ShowItemPanel(false);
			}
			
			if (buttonType == StartingButtonType.Difficulty)
			{
				ShowDiffPanel(false);
				button.OnEffect(false);
				PlayerPrefs.SetInt("UnlockDiff", 0);
				PlayerPrefs.Save();
			}
		}

		public void ShowWeaponPanel(bool isPress = true)
		{
			if (HaveData())
			{
				if (currentType != StartingButtonType.Weapon)
				{
					// HideAllPanel resets currentType to None, so it must run before currentType
					// is assigned below.
					HideAllPanel();
					if (isPress)
					{
						_soundPlayer.PlayUISound(GameSoundID.ENT_UI_MISC_CLICK1);
					}
					var title = TranslationUtil.GetTermTranslationSafe("UI_Starting_Selection_Weapons");
					_uiStartingItemPanel.UpdateData(title, _characterData.startingWeaponsSelection, _itemManifest, weaponID, false);
					_uiStartingItemPanel.Show();
					currentType = StartingButtonType.Weapon;
				}
			}
		}

		public void ShowItemPanel(bool isPress = true)
		{
			if (HaveData())
			{
				if (currentType != StartingButtonType.Item)
				{
					HideAllPanel();
					if (isPress)
					{
						_soundPlayer.PlayUISound(GameSoundID.ENT_UI_MISC_CLICK1);
					}
					var title = TranslationUtil.GetTermTranslationSafe("UI_Starting_Selection_Items");
					_uiStartingItemPanel.UpdateData(title, _characterData.startingItemsSelection, _itemManifest, itemID, true);
					_uiStartingItemPanel.Show();
					currentType = StartingButtonType.Item;
				}
			}
		}

		public void ShowDiffPanel(bool isPress = true)
		{
			if (HaveData())
			{
				if (currentType != StartingButtonType.Difficulty)
				{
					// The item panel's tooltip is closed first because that panel is being hidden
					// and the difficulty panel takes its place.
					_uiStartingItemPanel.ShowTooltip(false, false);
					HideAllPanel();
					if (isPress)
					{
						_soundPlayer.PlayUISound(GameSoundID.ENT_UI_MISC_CLICK1);
					}
					_difficultyPanel.gameObject.SetActive(true);
					_difficultyPanel.UpdateData(_archetype, _difficulties, _characterData, _currentDiff, colorCharacterClass);
					currentType = StartingButtonType.Difficulty;
				}
			}
		}

		public void OnUpdateData()
		{
			if (HaveData())
			{
				// isSetup false keeps the current picks instead of reloading saved data.
				UpdateData(_difficulties, _archetype, _characterData, false);
			}
		}

		private void OnEnable()
		{
			// Set before the pointer check, so navigation is enabled even without a confirm
			// pointer. With non-keyboard control, focus starts on confirm.
			canMove = true;
			if (!buttonConfirmedHandlePointer)
			{
				return;
			}

			if (_cursorManager.GameControlState != ControlState.Keyboard)
			{
				buttonConfirmedHandlePointer.IsHover = true;
				_controller.IsButtonConfirmed = true;
			}
			else
			{
				buttonConfirmedHandlePointer.IsHover = false;
			}
		}

		private void OnStartingSelectionController()
		{
			// Resetting to None lets the same panel reopen on the next hover.
			currentType = StartingButtonType.None;
			if (currentButton)
			{
				currentButton.PlayFeedback();
			}
		}

		private void OnDestroy()
		{
			_difficultyPanel.OnStartingSelectionController -= OnStartingSelectionController;
			_difficultyPanel.OnCharacterDifficultySelected -= OnUpdateData;
			_difficultyPanel.OnUpdateDiff -= OnUpdateDiff;
			_uiStartingItemPanel.OnStartingSelectionController -= OnStartingSelectionController;
			_uiStartingItemPanel.OnItemSelectSelected -= OnUpdateData;
			_uiStartingItemPanel.OnUpdateItemID -= OnUpdateItemID;
		}

		public void HideAllPanel()
		{
			_difficultyPanel.Hide();
			_uiStartingItemPanel.Hide();
			currentType = StartingButtonType.None;
		}

		private void OnUpdateItemID(ItemID _itemID)
		{
			itemID = _itemID;
		}

		private void OnUpdateWeaponID(ItemID _weaponID)
		{
			// A None weapon is ignored, unlike OnUpdateItemID, where None clears the item.
			if (_weaponID != ItemID.None)
			{
				weaponID = _weaponID;
			}
		}

		private void OnUpdateDiff(DifficultyModifierData modifierData)
		{
			_currentDiff = modifierData;
		}
		
		/// <summary>
		/// Waits for end of frame so preferredWidth reflects the title set this frame. With
		/// maxWidth 300: preferred 295 gives -5 &gt; -10, so width becomes offsetWidth + 295;
		/// preferred 280 gives -20, so it stays 300.
		/// </summary>
		private IEnumerator UpdateSizeButton()
		{
			yield return new WaitForEndOfFrame();
			if (ListButton.Count > 0)
			{
				var character = ListButton.Find(x => x.ButtonType == StartingButtonType.CharacterClass);
				if (character != null)
				{
					var preWidth = character.Title.preferredWidth;
					var rectTran = character.GetComponent<RectTransform>();
					if (rectTran)
					{
						rectTran.sizeDelta = new Vector2(maxWidth, rectTran.sizeDelta.y);
						if (preWidth - maxWidth > -10 && rectTran)
						{
							rectTran.sizeDelta = new Vector2(offsetWidth + preWidth, rectTran.sizeDelta.y);	
						}
					}
				}
			}
			canvasGroup.alpha = 1;
		}
	}
}
