/*
 * Picks background music in response to game events and stops all music when the game state
 * machine enters the main menu state. It listens for MMGameEvent and for GameStateMachine state
 * entries only while enabled. A run start draws one gameplay clip with a seeded random generator
 * and keeps it, so that later floors replay the same clip. Start-zone and main-menu events pick
 * from their own bundles. Every track is played at gameplayBGM's volume.
 */
using UnityEngine;
using MoreMountains.Tools;
using NORDEVEX.FSM;

namespace NORDEVEX
{
    /// <summary>
    /// Responsible for music manager appropriately
    /// </summary>
    [RequireComponent(typeof(MusicManager))]
    public class BackgroundMusicMaster : MonoBehaviour, MMEventListener<MMGameEvent>
    {
        [Header("Playlist")]
        [SerializeField] private AudioBundle startAreaBGM;
        [SerializeField] private MusicClipBundle gameplayBGM;
        [SerializeField] private AudioBundle mainMenuBGM;
        [SerializeField] protected float defaultFadeDuration = 2f;


        private MusicManager _musicManager;
        /// <summary>
        /// Set by StartRun and read back by NextFloor, so every floor of a run keeps the clip drawn
        /// at the start.
        /// </summary>
        private MusicClip _currentRunBattleClip;
        private URandom rand;

        private void Awake()
        {
            _musicManager = GetComponent<MusicManager>();
            rand = URandom.CreateSeeded();
        }
        private void OnEnable()
        {
            this.MMEventStartListening<MMGameEvent>();
            GameStateMachine.Instance.onStateEnter += HandleStateEnter;
        }
        private void OnDisable()
        {
            this.MMEventStopListening<MMGameEvent>();
            // The state machine singleton can already be gone when this component is disabled
            // during teardown, so the unsubscribe is guarded.
            if (GameStateMachine.Instance != null)
            {
                GameStateMachine.Instance.onStateEnter -= HandleStateEnter;
            }
        }

        private void HandleStateEnter(FSM.StateID stateID)
        {
            // The state machine reports a generic FSM StateID, which is cast to the game's own
            // enum so it can be compared with MainMenu.
            GameStateID gameStateID = (GameStateID)stateID;
            if(gameStateID == GameStateID.MainMenu)
            {
                _musicManager.StopMusics();
            }
        }

        public void OnMMEvent(MMGameEvent gameEvent)
        {
            Debug.Log("BackgroundmusicMaster event " + gameEvent.EventName);
            if (gameEvent.EventName == "StartRun")
            {
                _currentRunBattleClip = gameplayBGM.Pick(rand);
                // StartRun is the only event that passes 2f as the third timing argument; the
                // other events pass 0f.
                _musicManager.UpdateMusics(_currentRunBattleClip.clip, gameplayBGM.volume , 2f, _currentRunBattleClip.fadeIn, _currentRunBattleClip.fadeOut);
            }
            if (gameEvent.EventName == "NextFloor")
            {
                _musicManager.UpdateMusics(_currentRunBattleClip.clip, gameplayBGM.volume, 0f, _currentRunBattleClip.fadeIn, _currentRunBattleClip.fadeOut);
            }
            if(gameEvent.EventName == "EnterStartZone")
            {
                // The start-area and main-menu tracks also use gameplayBGM.volume rather than a
                // volume from their own bundles.
                _musicManager.UpdateMusics(startAreaBGM.audioClips.Pick(), gameplayBGM.volume, 0f, defaultFadeDuration, defaultFadeDuration);
            }
            if (gameEvent.EventName == "MainMenu")
            {
                _musicManager.UpdateMusics(mainMenuBGM.audioClips.Pick(), gameplayBGM.volume, 0f, defaultFadeDuration, defaultFadeDuration);

            }
        }

    }

}
