/*
 * Turns a trigger zone at the armory gate into an enter or exit prompt. Entering shows a prompt
 * and locks hero actions. The exception is when the armory UI is off in the config and the armory
 * is already unlocked; then the enter or exit game event fires at once. While the prompt shows
 * during gameplay, pressing EnterGate tries to unlock the armory, and on success it hides the
 * prompt, unlocks actions and fires the event. Leaving the zone hides the prompt.
 */
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using VContainer;
using NORDEVEX.UI;
using NORDEVEX.FSM;

namespace NORDEVEX
{
    public class ArmoryRoomController : MonoBehaviour, MMEventListener<MMGameEvent>
    {
        [SerializeField] private UITextArmoryRoom entranceArmoryRoom;
        [SerializeField] private MeshFilter meshFilter;
        [SerializeField] private Vector2 offsetCanvasPosition;
        [Tooltip("False Mean Control Exit Room")]
        [SerializeField] private bool controlEnterRoom;
        [SerializeField] private Animator armoryDoorAnimator;

        private Vector3 _centerGate;
        private ISoundPlayer _soundPlayer;
        private IGameStateProvider _gameStateProvider;
        private IHeroMovementProvider _heroMovementProvider;
        private Unity.VisualScripting.Sequence _sequence;

        private void Start()
        {
            // This is the centre of the gate mesh's bounds, in the mesh's local space.
            _centerGate = meshFilter.sharedMesh.bounds.center;
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _heroMovementProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroMovementProvider>();
        }

        private void OnTriggerEnter(Collider other)
        {
            // With useUIArmoryRoom on, the prompt is shown even when the armory is already
            // unlocked. The IsShowing check keeps a repeat entry from replaying the sound and
            // animation.
            if (_gameStateProvider.GameConfig.useUIArmoryRoom)
            {
                if (!entranceArmoryRoom.IsShowing)
                {
                    _soundPlayer.PlayUISound(GameSoundID.applying_upgrades);
                    entranceArmoryRoom.ShowAnimation();
                    _heroMovementProvider.IsActionLocked = true;
                }
            }
            else
            {
                if (DataManager.Instance.IsArmoryUnlocked)
                {
                    // True raises the enter event and false raises the exit event; Update makes
                    // the same choice after a successful unlock.
                    if (controlEnterRoom)
                    {
                        MMGameEvent.Trigger("EnterGateArmoryRoom");
                    }
                    else
                    {
                        MMGameEvent.Trigger("ExitArmoryRoom");
                    }
                }
                else
                {
                    if (!entranceArmoryRoom.IsShowing)
                    {
                        _soundPlayer.PlayUISound(GameSoundID.applying_upgrades);
                        entranceArmoryRoom.ShowAnimation();
                        _heroMovementProvider.IsActionLocked = true;
                    }
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (entranceArmoryRoom.IsShowing)
            {
                // Hero actions are unlocked in the hide callback, so they stay locked until the
                // animation finishes.
                entranceArmoryRoom.HideAnimation(() =>
                {
                    _heroMovementProvider.IsActionLocked = false;
                });
            }
        }

        private void Update()
        {
            if (entranceArmoryRoom.IsShowing && GameStateMachine.Instance.IsState(StateID.Gameplay) && UIGetInputRewired.Instance.GetButtonDown("EnterGate"))
            {
                _soundPlayer.PlayUISound(GameSoundID.ui_yes_01);
                // If unlocking fails, the method returns with the prompt still showing and actions
                // still locked, so the player can press again or leave the zone.
                if (DataManager.Instance.TryUnlockArmory() == false)
                {
                    return;
                }
                entranceArmoryRoom.HideAnimation(() =>
                {
                    _heroMovementProvider.IsActionLocked = false;
                    if (controlEnterRoom)
                    {
                        MMGameEvent.Trigger("EnterGateArmoryRoom");
                    }
                    else
                    {
                        MMGameEvent.Trigger("ExitArmoryRoom");
                    }
                });
            }
        }
        public void OnMMEvent(MMGameEvent gameEvent)
        {
        }
    }
}
