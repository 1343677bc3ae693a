/*
 * Runs the character selection hub with two state machines. The States machine decides which input
 * and UI events are accepted at any moment. The HeroActions machine records which interactive
 * object the hero is standing at. Start resolves services from the shared container, hides locked
 * single-aspect slots, re-links their navigation neighbours and focuses the first remaining slot.
 * Picking a slot opens the class menu (skipped for one aspect), then the optional starting option
 * menu, and HandleConfirmedAll places the chosen character at that slot. In ConfirmedAll, trigger
 * events and EnterGate start a character swap or open the quest or upgrade tables. Most
 * transitions park in Animation while a panel hides, and the hide callback sets the next state.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX.Collector;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using DG.Tweening;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Serialization;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Passes itself as the lock-status provider to the class menu in ShowClassMenu, so the menu's
    /// lock checks go through the same unlock service as this controller.
    /// </summary>
    public class CharacterSelectController : MonoBehaviour, ICharacterLockStatusProvider
    {
        /// <summary>
        /// Animation is a holding state with no branch in Update, used while panels animate out.
        /// The Swap variants repeat the class and starting option steps when reached from the hub
        /// after a character was already confirmed, and their Back input returns to ConfirmedAll
        /// instead of SelectArchetype.
        /// </summary>
        public enum States
        {
            SelectArchetype,
            SelectClass,
            ConfirmedAll,
            Animation,
            SelectSwapCharacterClass,
            QuestTable,
            UpgradeTable,
            SelectStartingOption,
            SelectSwapStartingOption,
        }

        /// <summary>
        /// Camera follow target at start and whenever Back returns to the archetype list.
        /// </summary>
        [SerializeField]
        Transform cameraLookatTransform;

        /// <summary>
        /// Used only by OnDrawGizmos to preview where each slot's character stands.
        /// </summary>
        [SerializeField]
        Mesh characterPreviewMesh;

        /// <summary>
        /// Damping passed to SetCameraFollow when moving between the overview and a slot preview;
        /// Start uses 0 so the first follow snaps.
        /// </summary>
        [SerializeField]
        float cameraDamping = 1;

        /// <summary>
        /// Seconds between navigation steps while a direction stays held; with 0.15 a held stick
        /// moves roughly six to seven slots per second.
        /// </summary>
        [SerializeField]
        float inputDelay = 0.15f;

        /// <summary>
        /// Every slot with its left, right, up and down links, including those Initialize hides;
        /// Initialize rewrites these links in place.
        /// </summary>
        [SerializeField]
        List<CharacterSelectSlotNavigation> characterSlotDatas;

        /// <summary>
        /// The monolith, statue seal and statue controllers all raise eventOnTrigger into
        /// HandleSlotOnTrigger with no slot.
        /// </summary>
        [SerializeField]
        MonolithController monolithController;

        [SerializeField]
        StatueSealManager statueSealManager;

        [SerializeField]
        StatueSealController statueSealController;

        [SerializeField]
        StatueController statueController;

        /// <summary>
        /// Optional; when null the armory cutscene branch in HandleConfirmedAll is skipped.
        /// </summary>
        [SerializeField]
        private ArmoryDoorManager armoryDoorManager;

        [SerializeField]
        UICharacterClassMenu characterClassMenu;

        [SerializeField]
        UICharacterInfoPanel characterInfoPanel;
        
        [SerializeField] UICharacterInfo characterInfoPrefab;

        [SerializeField]
        private UIKeyGuideController keyGuidePrefab;

        [SerializeField]
        private UIQuest uiQuest;
        
        [SerializeField] UIUpgradeCharacter uiUpgradeCharacter;
        
        [SerializeField] UIHeroAction heroAction;
        
        /// <summary>
        /// Parent for the instantiated character info and key guide.
        /// </summary>
        [FormerlySerializedAs("rectTransform")] [SerializeField] RectTransform _rectTransform;
        [SerializeField] private UIStartingSelection startingSelection;

        /// <summary>
        /// Both feedback players are optional and null-checked before playing.
        /// </summary>
        [SerializeField] MMF_Player feedbackFocus;
        [SerializeField] MMF_Player feedbackConfirm;

        /// <summary>
        /// Only the first level's difficulty list is read, in ShowStartingOptionMenu.
        /// </summary>
        [Header("Data")]
        [SerializeField]
        DifficultyManifest difficultyManifest;

        /// <summary>
        /// Speed at which the replaced hero runs back to its old slot during a swap.
        /// </summary>
        [SerializeField]
        private float speedReturnBackToSlot = 1.1f;

        /// <summary>
        /// Together with timeline, forwarded to HideAnimated when moving from the class menu to the
        /// starting option menu and back.
        /// </summary>
        [Header("Timeline shown before completion")]
        [SerializeField]
        bool isShowBeforeCompletion;

        [SerializeField]
        [Range(0.0f, 0.2f)]
        private float timeline = 0.1f;

        /// <summary>
        /// Loaded from Resources in Start; read for the statue unlock condition.
        /// </summary>
        ConditionManifest _conditionManifest;

        /// <summary>
        /// Slot that last received focus; HandleSlotGotFocus ignores a repeat focus on it.
        /// </summary>
        CharacterSelectSlot _activeSlot;
        /// <summary>
        /// Slots kept by Initialize, in characterSlotDatas order; SelectedIndex and keyboard
        /// navigation index into this list.
        /// </summary>
        List<CharacterSelectSlotNavigation> _currentAvailableSlots = new List<CharacterSelectSlotNavigation>();

        UICharacterInfo _characterInfo;

        IGameStateProvider _gameStateProvider;
        IHeroPositionProvider _heroPositionProvider;
        IPauseGame _pauseGame;
        ICharacterActor _characterActor;
        ICharacterStatProvider _characterStatProvider;
        ISoundPlayer _soundPlayer;
        IHeroMovementProvider _heroMovementProvider;
        IUnlockStatusProvider _unlockStatusProvider;
        UIHUD _hud;
        /// <summary>
        /// Return-to-slot tweens of replaced heroes, completed and dropped in OnDisable.
        /// </summary>
        List<Sequence> _activeTweenSequences = new List<Sequence>();
        ICursorManager _cursorManager;
        /// <summary>
        /// Counts down on every frame without a navigation step; a step is only taken once it is at
        /// or below zero.
        /// </summary>
        float _inputTimer;
        /// <summary>
        /// Limits the key guide to one showing per controller lifetime.
        /// </summary>
        bool _keyGuideShown;
        /// <summary>
        /// Blocks repeated confirmation. It is set when a slot or hero action is confirmed and
        /// cleared when Back returns to the archetype list or before a hero action runs.
        /// </summary>
        bool _confirmed;
        /// <summary>
        /// Archetype and slot being chosen or already confirmed, set by ShowClassMenu;
        /// HandleConfirmedAll reads _confirmedSlot and needs it non-null.
        /// </summary>
        CharacterArchetypeData _confirmedArchetypeData;
        CharacterSelectSlot _confirmedSlot;
        /// <summary>
        /// Slot the hero is standing at, set by HandleSlotOnTrigger and cleared one frame after a
        /// swap confirms.
        /// </summary>
        CharacterSelectSlot _changeableSlot;
        /// <summary>
        /// Slot of the character confirmed before a swap. Back restores it, and the replaced hero
        /// runs back to it.
        /// </summary>
        CharacterSelectSlot _oldSlot;
        Plane _raycastPlane = new Plane(Vector3.up, Vector3.zero);

        MMStateMachine<States> _stateMachine;
        MMStateMachine<HeroActions> _heroActionsMachine;
        Camera _camera;
        /// <summary>
        /// Order matters: Initialize hides slots before the available list is built, and the first
        /// slot in that list is then focused. At least one slot must survive the filter, because
        /// index 0 is read.
        /// </summary>
        void Start()
        {
            _stateMachine = new MMStateMachine<States>(gameObject, false);
            _heroActionsMachine = new MMStateMachine<HeroActions>(gameObject, false);
            // Entered before the OnStateChange handler below is subscribed, so this first change
            // does not touch the HUD.
            _stateMachine.ChangeState(States.SelectArchetype);
            _heroActionsMachine.ChangeState(HeroActions.None);

            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _heroPositionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _heroMovementProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroMovementProvider>();
            _pauseGame = CoreLifetimeScope.SharedContainer.Resolve<IPauseGame>();
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            // Damping 0 places the camera on the overview target at once.
            _gameStateProvider.SetCameraFollow(cameraLookatTransform, 0);
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _unlockStatusProvider = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
            _hud = FindObjectOfType<UIHUD>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _conditionManifest = Resources.Load<ConditionManifest>("Manifests/ConditionManifest_MAIN");
            // The list is filled after Initialize and holds only the slots that Initialize keeps.
            _currentAvailableSlots.Clear();
            Initialize();
            // Same keep rule as Initialize: a slot stays if any aspect is unlocked or it has more
            // than one aspect. An archetype with one locked aspect is dropped; one with two locked
            // aspects stays, but is shown locked.
            _currentAvailableSlots.AddRange(characterSlotDatas.Where(x =>
                IsArchetypeUnlocked(x.slotData.ArchetypeData) || x.slotData.ArchetypeData.aspects.Count > 1));

            _characterInfo = Instantiate(characterInfoPrefab, _rectTransform);
            
            characterClassMenu.Hide();
            startingSelection.Hide();
            
            characterClassMenu.OnCharacterSelected += HandleCharacterDataSelected;
            startingSelection.OnConfirmed += HandleStartingOptionConfirmed;
            characterClassMenu.OnCharacterHighlighted += HandleCharacterHighlighted;

            // Runs on every state change. The difficulty HUD is shown only in ConfirmedAll, and
            // meta currency only in the two starting option states. Both calls are skipped when no
            // UIHUD was found.
            _stateMachine.OnStateChange += () =>
            {
                var showDifficulty = _stateMachine.CurrentState == States.ConfirmedAll; 
                if (_hud)
                    _hud.ShowUIHUDDifficulty(showDifficulty);
                
                var isShowMetaCurrency = _stateMachine.CurrentState == States.SelectStartingOption || _stateMachine.CurrentState == States.SelectSwapStartingOption;
                if (_hud)
                    _hud.ShowMetaCurrency(isShowMetaCurrency);
            };
            characterInfoPanel.Hide(false);
            
            // Passes the focus guards because the state is SelectArchetype and nothing is
            // confirmed yet, unless the game state is LEVEL_COMPLETE.
            HandleSlotGotFocus(_currentAvailableSlots[0].slotData);
            _camera = Camera.main;
        }

        public bool IsSlotUnlocked(CharacterData characterData)
        {
            return _unlockStatusProvider.IsCharacterUnlocked(characterData);
        }

        /// <summary>
        /// True when at least one aspect is unlocked; an archetype with no aspects counts as
        /// locked.
        /// </summary>
        public bool IsArchetypeUnlocked(CharacterArchetypeData slotArchetypeData)
        {
            return slotArchetypeData.aspects.Any((x) => IsSlotUnlocked(x));
        }

        /// <summary>
        /// Returns null when no navigation entry holds the slot.
        /// </summary>
        CharacterSelectSlotNavigation FindSlotNavigation(CharacterSelectSlot selectSlot)
        {
            return characterSlotDatas.Find(x => x.slotData == selectSlot);
        }

        /// <summary>
        /// Each direction on the target that points at the removed slot is redirected to the
        /// removed slot's neighbour in that direction. Down has a fallback: if the removed slot has
        /// no down link, it takes its left, then its right, skipping the target itself, else null.
        /// Example: A.down is B, B is removed, B.down is null and B.left is C, so A.down becomes C.
        /// </summary>
        void RemapNavigation(CharacterSelectSlotNavigation targetNavigation, CharacterSelectSlotNavigation removedNavigation)
        {
            if (targetNavigation.left == removedNavigation.slotData)
            {
                targetNavigation.left = removedNavigation.left;
            }

            if (targetNavigation.right == removedNavigation.slotData)
            {
                targetNavigation.right = removedNavigation.right;
            }

            if (targetNavigation.up == removedNavigation.slotData)
            {
                targetNavigation.up = removedNavigation.up;
            }

            if (targetNavigation.down == removedNavigation.slotData)
            {
                if (removedNavigation.down == null)
                {
                    if (removedNavigation.left != null && removedNavigation.left != targetNavigation.slotData)
                    {
                        targetNavigation.down = removedNavigation.left;
                    }
                    else if (removedNavigation.right != null && removedNavigation.right != targetNavigation.slotData)
                    {
                        targetNavigation.down = removedNavigation.right;
                    }
                    else
                    {
                        targetNavigation.down = null;
                    }
                }
                else
                {
                    targetNavigation.down = removedNavigation.down;
                }
            }
        }

        /// <summary>
        /// Visits every neighbour linked from the removed slot and rewires any link of theirs that
        /// points back at it.
        /// </summary>
        void RemapNavigation(CharacterSelectSlotNavigation removedNavigation)
        {
            if (removedNavigation.right != null)
            {
                var targetNavigation = FindSlotNavigation(removedNavigation.right);
                RemapNavigation(targetNavigation, removedNavigation);
            }

            if (removedNavigation.left != null)
            {
                var targetNavigation = FindSlotNavigation(removedNavigation.left);
                RemapNavigation(targetNavigation, removedNavigation);
            }

            if (removedNavigation.down != null)
            {
                var targetNavigation = FindSlotNavigation(removedNavigation.down);
                RemapNavigation(targetNavigation, removedNavigation);
            }

            if (removedNavigation.up != null)
            {
                var targetNavigation = FindSlotNavigation(removedNavigation.up);
                RemapNavigation(targetNavigation, removedNavigation);
            }
        }

        /// <summary>
        /// The Where predicate has side effects: it hides and unlinks each dropped slot while
        /// filtering. ToList runs it over all slots before any events are subscribed. Its keep rule
        /// must stay in step with the one in Start.
        /// </summary>
        void Initialize()
        {
            foreach (var slot in characterSlotDatas
                         .Where(
                             (slot) =>
                             {
                                 if (!IsArchetypeUnlocked(slot.slotData.ArchetypeData)
                                     && slot.slotData.ArchetypeData.aspects.Count <= 1)
                                 {
                                     slot.slotData.gameObject.SetActive(false);
                                     RemapNavigation(slot);
                                     return false;
                                 }

                                 return true;
                             })
                         .ToList())
            {
                // Mouse enter, mouse down and hero triggers are subscribed only on kept slots.
                slot.slotData.eventOnMouseEnter += HandleSlotGotFocus;
                slot.slotData.eventOnMouseDown += HandleSlotConfirmed;
                slot.slotData.eventOnTrigger += HandleSlotOnTriggerWithHero;

                // Kept multi-aspect archetypes with every aspect locked stay visible but locked.
                if (!IsArchetypeUnlocked(slot.slotData.ArchetypeData))
                {
                    slot.slotData.Lock();
                }
            }

            // The three non-slot triggers share the handler and pass no slot, which clears
            // _changeableSlot.
            monolithController.eventOnTrigger += HandleSlotOnTrigger;
            statueSealController.eventOnTrigger += HandleSlotOnTrigger;
            statueController.eventOnTrigger += HandleSlotOnTrigger;
            // The quest and upgrade panels can close themselves; these events return the state to
            // ConfirmedAll.
            uiQuest.OnHideUIQuest += HandleHideUIQuest;
            uiUpgradeCharacter.OnHideUIUpgradeCharacter += HandleHideUIUpgradeCharacter;
        }

        void OnDisable()
        {
            // Forces every outstanding return-to-slot tween to its end state before the list is
            // cleared.
            _activeTweenSequences.ForEach(t => t.Complete());
            _activeTweenSequences.Clear();
        }

        /// <summary>
        /// Called as the class menu cursor moves. The info panel always updates, but the confirmed
        /// slot's model only previews unlocked aspects.
        /// </summary>
        void HandleCharacterHighlighted(CharacterData charData)
        {
            var isUnlocked = IsSlotUnlocked(charData);
            characterInfoPanel.UpdateData(charData, isUnlocked);

            if (_confirmedSlot)
            {
                if (isUnlocked)
                {
                    _confirmedSlot.UpdateCharacterModifications(charData);
                }
            }
        }

        /// <summary>
        /// Accepted only in the two class states and only for unlocked characters. With starting
        /// options enabled, the state goes to Animation, then to the matching starting option state
        /// (SelectClass leads to SelectStartingOption, the swap state to SelectSwapStartingOption).
        /// Otherwise the character is confirmed at once.
        /// </summary>
        void HandleCharacterDataSelected(CharacterData obj)
        {
            if (_stateMachine.CurrentState != States.SelectClass
                && _stateMachine.CurrentState != States.SelectSwapCharacterClass)
            {
                return;
            }

            if (!IsSlotUnlocked(obj))
            {
                return;
            }

            characterInfoPanel.Hide(true);
            
            if (_gameStateProvider.GameConfig.useStartingSelectOption)
            {
                startingSelection.CharacterData = obj;
                // Captured before entering Animation, since the callback would otherwise only see
                // Animation.
                var oldState = _stateMachine.CurrentState; 
                _stateMachine.ChangeState(States.Animation);
                characterClassMenu.HideAnimated((() =>
                {
                    if (oldState == States.SelectClass)
                    {
                        _stateMachine.ChangeState(States.SelectStartingOption);
                    }
                    else
                    {                        
                        _stateMachine.ChangeState(States.SelectSwapStartingOption);
                    }
                    ShowStartingOptionMenu(obj);
                }), isShowBeforeCompletion, timeline);
            }
            else
            {
                // Confirms before the state changes, so ConfirmedAll is entered only after the
                // menu finishes hiding.
                HandleConfirmedAll(obj);
                
                startingSelection.CharacterData = null;
                _stateMachine.ChangeState(States.Animation);

                DataManager.Instance.UpdateDifficultyModifier();

                characterClassMenu.HideAnimated((() => { _stateMachine.ChangeState(States.ConfirmedAll); }));
            }
        }

        /// <summary>
        /// Accepted only in the two starting option states; a null character is ignored.
        /// </summary>
        void HandleStartingOptionConfirmed(CharacterData obj)
        {
            if (_stateMachine.CurrentState != States.SelectStartingOption
                && _stateMachine.CurrentState != States.SelectSwapStartingOption)
            {
                return;
            }

            if (obj == null)
            {
                return;
            }
            HandleConfirmedAll(obj);
            _stateMachine.ChangeState(States.Animation);
            
            startingSelection.HideAnimated(() =>
            {
                startingSelection.CharacterData = null;
                _stateMachine.ChangeState(States.ConfirmedAll);
            });
        }

        /// <summary>
        /// Hides the confirmed slot's model, stores the chosen character and reloads the hero at
        /// that slot. When a swap is running, the old hero first runs back to _oldSlot, is
        /// destroyed on arrival and that slot's model reappears. Afterwards at most one follow-up
        /// plays, checked in order: statue unlock, armory cutscene, then the key guide.
        /// </summary>
        void HandleConfirmedAll(CharacterData obj)
        {
            HideActiveIndicator();
            var slot = _confirmedSlot;
            slot.gameObject.SetActive(false);

            DataManager.Instance.SelectedCharacter = obj;
            var heroTransform = TAGameManager.Instance.HeroTransform;
            var oldHeroMovement = heroTransform?.GetComponent<HeroMovement>();
            var hero = TAGameManager.Instance.Hero;
            // Non-null only when HandleSlotOnTrigger recorded a slot the hero is standing at,
            // which is the swap path.
            if (_changeableSlot)
            {
                var previousAspectSlot = _oldSlot;
                hero.FadeLight();
                _activeTweenSequences.Add(oldHeroMovement.RunToLocation(previousAspectSlot.transform.position,
                    previousAspectSlot.transform.rotation, speedReturnBackToSlot, () =>
                    {
                        Destroy(oldHeroMovement.gameObject);
                        previousAspectSlot.gameObject.SetActive(true);
                    }, true));
                // Clears the swap slot and unlocks movement one frame later, so code running later
                // in this frame still sees the slot.
                this.StartCoroutine((SetNullChangedSlot()));
            }

            TAGameManager.Instance.ReloadCharacter(true);
            // Leaves the UI cursor mode that ShowClassMenu entered.
            _cursorManager.UseUIGame = false;
            _heroPositionProvider.SetTargetPosition(slot.transform.position.ToPinnedY());
            _heroPositionProvider.SetTargetRotation(slot.transform.rotation);
            if (feedbackConfirm)
                feedbackConfirm.PlayFeedbacks();

            // A null unlock condition skips the statue sequence without querying the collector.
            var conditionStatue = _conditionManifest.conditionUnlockStatue != null 
                                  && CollectorManager.Instance.IsConditionAcquired(_conditionManifest.conditionUnlockStatue)
                                  && DataManager.Instance.CanPlayUnlockStatue();

            var conditionArmory = DataManager.Instance.CanPlayArmoryCutScene();
            
            if (conditionStatue && statueSealManager != null)
            {
                statueSealManager.UnlockStatueSequence();
            }
            else if (conditionArmory && armoryDoorManager != null)
            {
                armoryDoorManager.PlayArmoryCutSceneSequence();
            }
            else if (!_keyGuideShown && DataManager.Instance.KeyGuideCount < 5)
            {
                _keyGuideShown = true;
                DataManager.Instance.KeyGuideCount += 1;
                ShowKeyGuide();
            }
        }

        void ShowKeyGuide()
        {
            // The instance is parented under _rectTransform and not kept here.
            var keyGuide = Instantiate(keyGuidePrefab, _rectTransform);
            
        }

        IEnumerator SetNullChangedSlot()
        {
            yield return null;
            
            _changeableSlot = null;
            _characterActor.IsMovementLocked = false;

        }

        /// <summary>
        /// Reached from mouse down and the Select button. Accepted in SelectArchetype or
        /// SelectStartingOption, and only once until Back clears _confirmed. The state is set to
        /// SelectClass before the skip check so that HandleCharacterDataSelected accepts the single
        /// aspect.
        /// </summary>
        void HandleSlotConfirmed(CharacterSelectSlot slot)
        {
            if (GameStateMachine.Instance.IsState((StateID)GameStateID.LEVEL_COMPLETE)) return;
            if (_stateMachine.CurrentState != States.SelectArchetype
                && _stateMachine.CurrentState != States.SelectStartingOption)
                return;
            if (_confirmed) return;

            _confirmed = true;

            var isArchetypeUnlocked = IsArchetypeUnlocked(slot.ArchetypeData);
            _gameStateProvider.SetCameraFollow(slot.PreviewTransform, cameraDamping);
            ShowClassMenu(slot.ArchetypeData, slot, isArchetypeUnlocked);
            _stateMachine.ChangeState(States.SelectClass);
            SkipClassMenuIfPossible();
        }

        /// <summary>
        /// Branches on the recorded hero action. A swap reuses the class menu flow in the swap
        /// states and needs a non-null slot. Monolith and Statue open their tables. Any other
        /// action only leaves _confirmed set.
        /// </summary>
        void HandleSlotConfirmedHeroActions(CharacterSelectSlot slot = null)
        {
            if (GameStateMachine.Instance.IsState((StateID)GameStateID.LEVEL_COMPLETE)) return;
            if (_confirmed) return;

            _confirmed = true;

            if (_heroActionsMachine.CurrentState == HeroActions.SwapCharacter)
            {
                var isArchetypeUnlocked = IsArchetypeUnlocked(slot.ArchetypeData);
                _gameStateProvider.SetCameraFollow(slot.PreviewTransform, cameraDamping);
                ShowClassMenu(slot.ArchetypeData, slot, isArchetypeUnlocked);
                _stateMachine.ChangeState(States.SelectSwapCharacterClass);
                SkipClassMenuIfPossible();
                return;
            }

            if (_heroActionsMachine.CurrentState == HeroActions.Monolith)
            {
                uiQuest.ShowAnimated(true);
                _stateMachine.ChangeState(States.QuestTable);
                return;
            }

            if (_heroActionsMachine.CurrentState == HeroActions.Statue)
            {
                uiUpgradeCharacter.ShowAnimated(true);
                _stateMachine.ChangeState(States.UpgradeTable);
                return;
            }
        }

        /// <summary>
        /// Slots with one aspect are kept by Initialize only when unlocked, so the direct selection
        /// here passes the unlock check.
        /// </summary>
        void SkipClassMenuIfPossible()
        {
            if (_confirmedArchetypeData.aspects.Count == 1)
            {
                HandleCharacterDataSelected(_confirmedArchetypeData.aspects[0]);
            }
        }

        /// <summary>
        /// Records the archetype and slot for later steps. The menu is activated only for more than
        /// one aspect, but the cursor switches to UI mode either way.
        /// </summary>
        void ShowClassMenu(CharacterArchetypeData slotArchetypeData, CharacterSelectSlot slot, bool isArchetypeUnlocked)
        {
            _confirmedArchetypeData = slotArchetypeData;
            _confirmedSlot = slot;
            if (slotArchetypeData.aspects.Count > 1)
            {
                characterClassMenu.UpdateData(_confirmedArchetypeData, this, isArchetypeUnlocked);
                characterClassMenu.gameObject.SetActive(true);
            }

            _cursorManager.UseUIGame = true;
        }

        void ShowStartingOptionMenu(CharacterData characterData)
        {
            // Difficulties always come from the first level entry.
            var difficultyModifierDatas = difficultyManifest.levels[0].difficulties;

            startingSelection.UpdateData(difficultyModifierDatas, _confirmedArchetypeData, characterData);
            startingSelection.Show();
        }

        /// <summary>
        /// Ignored while the level is complete, outside SelectArchetype, after confirmation, or
        /// when the slot already has focus.
        /// </summary>
        void HandleSlotGotFocus(CharacterSelectSlot slot)
        {
            if (GameStateMachine.Instance.IsState((StateID)GameStateID.LEVEL_COMPLETE)) return;
            if (_stateMachine.CurrentState != States.SelectArchetype)
                return;
            if (_confirmed) return;
            if (slot != _activeSlot)
            {
                _activeSlot = slot;
                ActivateSlot(slot);
            }
        }

        /// <summary>
        /// Marks exactly one available slot selected. SelectedIndex relies on this to find the
        /// focused slot.
        /// </summary>
        void ActivateSlot(CharacterSelectSlot slot)
        {
            slot.IsSelected = true;

            var otherSlots = _currentAvailableSlots.FindAll((x) => x.slotData != slot);
            foreach (var s in otherSlots)
            {
                s.slotData.IsSelected = false;
            }

            var slotArchetypeData = slot.ArchetypeData;
            _characterInfo.UpdateData(slotArchetypeData, IsArchetypeUnlocked(slotArchetypeData));
            _characterInfo.Show(slot.transform);

            if (feedbackFocus)
                feedbackFocus.PlayFeedbacks();
        }

        /// <summary>
        /// Clears every selection mark, so SelectedIndex falls back to the last slot until focus is
        /// set again.
        /// </summary>
        void HideActiveIndicator()
        {
            foreach (var s in _currentAvailableSlots)
            {
                s.slotData.IsSelected = false;
            }

            _characterInfo.Hide();
            characterInfoPanel.Hide(true);
        }

        /// <summary>
        /// Handles Back, Pause and EnterGate for the current state first. In SelectArchetype it
        /// then handles Select and directional navigation.
        /// </summary>
        void Update()
        {
            if (_stateMachine.CurrentState == States.SelectClass)
            {
                // Back from the class menu waits for the hide animation, then drops the
                // confirmation and returns to the archetype list.
                if (UIGetInputRewired.Instance.GetButtonDown("Back"))
                {
                    _stateMachine.ChangeState(States.Animation);
                    characterInfoPanel.Hide(true);
                    _gameStateProvider.SetCameraFollow(cameraLookatTransform, cameraDamping);
                    characterClassMenu.HideAnimated((() =>
                    {
                        _confirmed = false;
                        _confirmedSlot = null;
                        _confirmedArchetypeData = null;
                        _stateMachine.ChangeState(States.SelectArchetype);
                    }));
                }
            }
            else if (_stateMachine.CurrentState == States.ConfirmedAll)
            {
                // While the info panel is open, pause and EnterGate are ignored.
                if (characterInfoPanel.gameObject.activeSelf)
                {
                    return;
                }

                // Pause is ignored when the pause system is using the Back key, and it pauses only
                // from the RUNNING game state.
                if (UIGetInputRewired.Instance.GetButtonDown("Pause Game")
                    && !_pauseGame.UsingKeyBack)
                {
                    if (
                        GameStateMachine.Instance.IsState((StateID)GameStateID.RUNNING))
                    {
                        GameStateMachine.Instance.ChangeState
                        (
                            GameStateMachine.Instance.statePause,
                            () => { _pauseGame.PauseGame(); }
                        );
                    }
                }
                else if (UIGetInputRewired.Instance.GetButtonDown("EnterGate"))
                {
                    // EnterGate goes ahead when the game is RUNNING or the hero action prompt is
                    // showing.
                    if (!GameStateMachine.Instance.IsState((StateID)GameStateID.RUNNING)
                        && !heroAction.IsShowing)
                    {
                        return;
                    }

                    if (_heroActionsMachine.CurrentState == HeroActions.SwapCharacter)
                    {
                        if (_changeableSlot == null)
                        {
                            return;
                        }

                        // Remembers the current slot before the swap, so Back can restore it and
                        // the replaced hero can run back to it.
                        _oldSlot = _confirmedSlot;

                        HandleHeroActions(_changeableSlot);
                    }
                    else if (_heroActionsMachine.CurrentState == HeroActions.Monolith)
                    {
                        HandleHeroActions();
                    }
                    else if (_heroActionsMachine.CurrentState == HeroActions.StatueSeal)
                    {
                        // The seal cannot be used here; the prompt shakes and a not-available
                        // sound plays, with no state change.
                        var sequence = DOTween.Sequence();
                        sequence.Append(heroAction.Shake());
                        sequence.Play();
                        _soundPlayer.PlayUISound(GameSoundID.UI_BUTTON_NOT_AVAILABLE);
                    }
                    else if (_heroActionsMachine.CurrentState == HeroActions.Statue)
                    {
                        HandleHeroActions();
                    }
                }
            }
            else if (_stateMachine.CurrentState == States.SelectArchetype)
            {
                // Back on the archetype list goes to the main menu only while RUNNING. The return
                // also skips navigation for this frame.
                if (UIGetInputRewired.Instance.GetButtonDown("Back")
                    && !_pauseGame.UsingKeyBack)
                {
                    if (GameStateMachine.Instance.IsState((StateID)GameStateID.RUNNING))
                    {
                        TAGameManager.Instance.GoToMainMenu();
                    }
                    return;
                }
            }
            else if (_stateMachine.CurrentState == States.SelectSwapCharacterClass)
            {
                // Cancels a swap: re-shows the prompt, returns the camera to the hero, and after
                // the menu hides restores the old slot as confirmed in ConfirmedAll.
                if (UIGetInputRewired.Instance.GetButtonDown("Back"))
                {
                    _stateMachine.ChangeState(States.Animation);

                    characterInfoPanel.Hide(true);
                    heroAction.Show(true, _heroActionsMachine.CurrentState);
                    _heroMovementProvider.IsActionLocked = true;
                    _gameStateProvider.SetCameraFollow(_characterStatProvider.HeroTransform, 1f);
                    characterClassMenu.HideAnimated((() =>
                    {
                        _confirmed = true;
                        _confirmedSlot = _oldSlot;
                        _confirmedArchetypeData = _oldSlot.ArchetypeData;
                        _characterActor.IsMovementLocked = false;
                        _stateMachine.ChangeState(States.ConfirmedAll);
                    }));
                }
            }
            else if (_stateMachine.CurrentState == States.QuestTable)
            {
                if (UIGetInputRewired.Instance.GetButtonDown("Back"))
                {
                    HandleHideUIQuest();
                }
            }
            else if (_stateMachine.CurrentState == States.UpgradeTable)
            {
                if (UIGetInputRewired.Instance.GetButtonDown("Back"))
                {
                    HandleHideUIUpgradeCharacter();
                }
            }
            else if (_stateMachine.CurrentState == States.SelectStartingOption)
            {
                if (UIGetInputRewired.Instance.GetButtonDown("Back"))
                {

                    // For a single-aspect archetype the class menu was skipped, so Back returns
                    // straight to the archetype list. Otherwise the class menu reopens and is
                    // treated as unlocked, since a character was already accepted.
                    if(_confirmedArchetypeData.aspects.Count <= 1)
                    {
                        _stateMachine.ChangeState(States.Animation);

                        _gameStateProvider.SetCameraFollow(cameraLookatTransform, cameraDamping);
                        startingSelection.HideAnimated((() =>
                        {
                            _confirmed = false;
                            _confirmedSlot = null;
                            _confirmedArchetypeData = null;
                            _stateMachine.ChangeState(States.SelectArchetype);
                        }));
                    }
                    else
                    {
                        _stateMachine.ChangeState(States.Animation);

                        startingSelection.HideAnimated((() =>
                        {
                          ShowClassMenu(_confirmedArchetypeData, _confirmedSlot, true);
                          _stateMachine.ChangeState(States.SelectClass);
                        }), isShowBeforeCompletion, timeline);
                    }
                }
            }
            else if (_stateMachine.CurrentState == States.SelectSwapStartingOption)
            {
                if (UIGetInputRewired.Instance.GetButtonDown("Back"))
                {
                    // Same split on the swap path, except the single-aspect case returns to the
                    // hub with the old slot restored.
                    if(_confirmedArchetypeData.aspects.Count <= 1)
                    {
                        _stateMachine.ChangeState(States.Animation);

                        heroAction.Show(true, _heroActionsMachine.CurrentState);
                        _heroMovementProvider.IsActionLocked = true;
                        _gameStateProvider.SetCameraFollow(_characterStatProvider.HeroTransform, 1f);
                        startingSelection.HideAnimated((() =>
                        {
                        _confirmed = true;
                        _confirmedSlot = _oldSlot;
                        _confirmedArchetypeData = _oldSlot.ArchetypeData;
                        _characterActor.IsMovementLocked = false;
                        _stateMachine.ChangeState(States.ConfirmedAll);
                        }));
                    }
                    else
                    {
                        _stateMachine.ChangeState(States.Animation);
                        startingSelection.HideAnimated((() =>
                        {
                            ShowClassMenu(_confirmedArchetypeData, _confirmedSlot, true);
                            _stateMachine.ChangeState(States.SelectSwapCharacterClass);
                        }), isShowBeforeCompletion, timeline);
                    }
                }
            }

            // Locks hero movement and clears _confirmed so that HandleSlotConfirmedHeroActions
            // passes its guard. Movement is unlocked later by the table hide callbacks, by
            // SetNullChangedSlot, or by Back from a swap.
            void HandleHeroActions(CharacterSelectSlot slot = null)
            {
                _soundPlayer.PlayUISound(GameSoundID.UI_BUTTON_LEVEL_SWAP);
                _characterActor.IsMovementLocked = true;
                _confirmed = false;
                HandleSlotConfirmedHeroActions(slot);
                heroAction.HideAnimation(null);
            }


            // Keyboard or gamepad navigation of archetypes. Navigation is skipped when there is
            // only one slot.
            if (GameStateMachine.Instance.IsState((StateID)GameStateID.LEVEL_COMPLETE)) return;
            if (_stateMachine.CurrentState != States.SelectArchetype) return;
            // Select confirms whichever slot SelectedIndex reports as focused.
            if (UIGetInputRewired.Instance.GetButtonDown("Select"))
            {
                Debug.Log("Select confirm! " + SelectedIndex);
                HandleSlotConfirmed(_currentAvailableSlots[SelectedIndex].slotData);
            }
            else
            {
                if (_currentAvailableSlots.Count <= 1) return;
                var navigationVector = Utilities.GetNavigationVector();
                // A step is taken only when a direction is pressed and the delay has run out;
                // every other frame counts the timer down.
                if (navigationVector != Vector2Int.zero
                    && _inputTimer <= 0
                   )
                {
                    var selectedSlot = _currentAvailableSlots[SelectedIndex];
                    var bestSlot = _currentAvailableSlots[SelectedIndex].slotData;

                    // Follows the focused slot's link in the pressed direction. Without a link,
                    // focus stays on the same slot, and HandleSlotGotFocus ignores that.
                    if (selectedSlot.TryGetSlotNavigation(navigationVector, out var slot))
                    {
                        bestSlot = slot;
                    }

                    HandleSlotGotFocus(bestSlot);
                    // Restarts the delay, so a held direction repeats one step per inputDelay.
                    _inputTimer = inputDelay;
                }
                else
                {
                    _inputTimer -= Time.deltaTime;
                }
            }
        }

        /// <summary>
        /// Index of the first selected slot, or the last index if none is selected. Example: three
        /// slots with none selected gives 2. An empty list gives -1.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                for (var i = 0; i < _currentAvailableSlots.Count; i++)
                {
                    if (_currentAvailableSlots[i].slotData.IsSelected)
                    {
                        return i;
                    }
                }

                return _currentAvailableSlots.Count - 1;
            }
        }

        /// <summary>
        /// Draws the preview mesh in the editor at every slot, including those hidden at runtime.
        /// </summary>
        void OnDrawGizmos()
        {
            if (characterPreviewMesh == null)
            {
                return;
            }

            foreach (var slot in characterSlotDatas)
            {
                Gizmos.color = Color.blue;
                Gizmos.DrawMesh(characterPreviewMesh, slot.slotData.transform.position, slot.slotData.transform.rotation);
            }
        }

        /// <summary>
        /// Ignores triggers from any hero except the current one.
        /// </summary>
        void HandleSlotOnTriggerWithHero(Hero hero, bool isShowUI, HeroActions heroActions, CharacterSelectSlot slot = null)
        {
            if (hero == TAGameManager.Instance.Hero)
            {
                HandleSlotOnTrigger(isShowUI, heroActions, slot);
            }
        }
        
        /// <summary>
        /// Entering shows the action prompt and locks actions. Leaving hides the prompt and unlocks
        /// actions once it has hidden. The action and slot are recorded either way, and the info
        /// card follows the slot or hides when there is none.
        /// </summary>
        void HandleSlotOnTrigger(bool isShowUI, HeroActions heroActions, CharacterSelectSlot slot = null)
        {
            if (isShowUI)
            {
                heroAction.Show(true, heroActions);
                _heroMovementProvider.IsActionLocked = true;
            }
            else
            {
                heroAction.HideAnimation((() =>
                {
                    _heroMovementProvider.IsActionLocked = false;
                }));
            }

            _heroActionsMachine.ChangeState(heroActions);
            _changeableSlot = slot;

            if (slot != null)
            {
                _characterInfo.UpdateData(slot.ArchetypeData, IsArchetypeUnlocked(slot.ArchetypeData));
                _characterInfo.Show(slot.transform);
            }
            else
            {
                _characterInfo.Hide();
            }
        }

        /// <summary>
        /// Called by Back in QuestTable and by the quest panel's own hide event. The prompt is
        /// re-shown, and once the panel has hidden, movement is unlocked and the state returns to
        /// ConfirmedAll.
        /// </summary>
        void HandleHideUIQuest()
        {
            _stateMachine.ChangeState(States.Animation);
            heroAction.Show(true, _heroActionsMachine.CurrentState);
            _heroMovementProvider.IsActionLocked = true;
            uiQuest.HideAnimated((() =>
            {
                _characterActor.IsMovementLocked = false;
                _stateMachine.ChangeState(States.ConfirmedAll);
            }));
        }
        
        /// <summary>
        /// Same flow as HandleHideUIQuest, for the upgrade panel.
        /// </summary>
        void HandleHideUIUpgradeCharacter()
        {
            _stateMachine.ChangeState(States.Animation);
            heroAction.Show(true, _heroActionsMachine.CurrentState);
            _heroMovementProvider.IsActionLocked = true;
            uiUpgradeCharacter.HideAnimated((() =>
            {
                _characterActor.IsMovementLocked = false;
                _stateMachine.ChangeState(States.ConfirmedAll);
            }));
        }
    }
}
