/*
 * Shows the current level's elapsed time, or the time left on time-limited levels, as m:ss every
 * LateUpdate; it is blank while no level is loaded. On time-limited levels it also plays a warning
 * sound once the time left drops below playAudioAtSeconds. A three-state machine tracks that
 * sound: it is paused and resumed as combat is paused and re-entered, and stopped on any other
 * game state, when the master state leaves Combat, or when a new level loads. _isAudioStartable is
 * set on level load and cleared when the sound starts, so the warning plays at most once per
 * loaded level.
 */
using System;
using MoreMountains.Tools;
using TMPro;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIElapsedTime : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI text;
        [Header("Audio Config")]
        [SerializeField] private float playAudioAtSeconds = 5f;

        private ILevelSpawner _levelSpawner;
        private ISoundPlayer _soundPlayer;
        /// <summary>
        /// -1 means no sound is held; StopSFX resets it to -1.
        /// </summary>
        private int _audioID = -1;
        private bool _isAudioStartable = false;

        public enum AudioState
        {
            NotPlay,
            Play,
            Pausing
        }
        
        private MMStateMachine<AudioState> _stateMachine;
        
        private void Awake()
        {
            _stateMachine = new MMStateMachine<AudioState>(gameObject, false);
            _stateMachine.ChangeState(AudioState.NotPlay);
            _levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            FSM.GameStateMachine.Instance.onStateEnter += HandleStateEnter;
            _levelSpawner.eventLoadLevel += HandleLoadLevel;
            CoreLifetimeScope.SharedContainer.Resolve<FSM.MasterGameStateMachine>().OnStateChange += HandleMasterGameStateDidChange;
        }
        
        private void HandleLoadLevel()
        {
            // A level load re-arms the warning and stops any sound left from the previous level.
            _isAudioStartable = true;
            StopSFX();
            _stateMachine.ChangeState(AudioState.NotPlay);
        }
        
        private void HandleMasterGameStateDidChange(FSM.MasterGameState masterGameState)
        {
            // Leaving Combat stops the sound unless the machine is already in NotPlay.
            if (masterGameState != FSM.MasterGameState.Combat && _stateMachine.CurrentState != AudioState.NotPlay)
            {
                StopSFX();
                _stateMachine.ChangeState(AudioState.NotPlay);
            }
        }
        
        /// <summary>
        /// Resume happens only from Pausing and pause only from Play; entering any other state
        /// stops the sound.
        /// </summary>
        private void HandleStateEnter(FSM.StateID stateID)
        {
            if (stateID == FSM.StateID.STATE_ID_COMBAT)
            {
                if (_stateMachine.CurrentState == AudioState.Pausing)
                {
                    ResumeSFX();
                    _stateMachine.ChangeState(AudioState.Play);
                }
            }
            else if(stateID == FSM.StateID.STATE_ID_COMBAT_PAUSED)
            {
                if (_stateMachine.CurrentState == AudioState.Play)
                {
                    PauseSFX();
                    _stateMachine.ChangeState(AudioState.Pausing);
                }
            }
            else
            {
                StopSFX();
                _stateMachine.ChangeState(AudioState.NotPlay);
            }
        }

        private void Start()
        {
            UpdateTime();
        }
        
        private void LateUpdate()
        {
            UpdateTime();
        }

        private void UpdateTime()
        {
            if (_levelSpawner.CurrentLevel == -1)
            {
                text.text = "";
                return;
            }

            var totalSeconds = _levelSpawner.ElapsedTime;
            
            // TimeSpan.TicksPerSecond is 10,000,000, so 2.5 seconds becomes 25,000,000 ticks.
            var ticks = TimeSpan.TicksPerSecond * totalSeconds;

            if (_levelSpawner.IsTimeLimitLevel)
            {
                // Clamped at zero so an overrun never shows a negative time.
                float secondsRemaining = Mathf.Max((float) (_levelSpawner.GetTimeLimit - totalSeconds), 0.0F);
                ticks = TimeSpan.TicksPerSecond * secondsRemaining;

                // All four conditions must hold; the state check and the cleared flag keep this
                // from firing again on later frames.
                if (secondsRemaining < playAudioAtSeconds && _stateMachine.CurrentState == AudioState.NotPlay && _levelSpawner.IsLevelStarted && _isAudioStartable)
                {
                    PlaySFX();
                    _stateMachine.ChangeState(AudioState.Play);
                    _isAudioStartable = false;
                }
            }
            
            var timeSpan = new TimeSpan((long)ticks);
            var seconds = timeSpan.Seconds;
            var minutes = timeSpan.Minutes;
            // Rounds up: 4.3 seconds left shows 0:05. At 59.5 seconds the count reaches 60 and
            // carries to give 1:00. TimeSpan.Minutes excludes whole hours, so 75 minutes shows as
            // 15.
            if (timeSpan.Milliseconds > 1)
            {
                seconds++;
            }
            if (seconds >= 60)
            {
                seconds = 0;
                minutes++;
            }
            // D1 leaves minutes unpadded, while D2 pads seconds to two digits, as in 3:07.
            text.text = minutes.ToString("D1") + ":" + seconds.ToString("D2");
        }

        private void StopSFX()
        {
            if (_audioID != -1)
            {
                _soundPlayer.StopSound(_audioID);
                _audioID = -1;
            }
        }

        private void PlaySFX()
        {
            StopSFX();
            // Stops any held sound first so only one handle is kept at a time.
            _audioID = _soundPlayer.PlayControllableSFXSound(GameSoundID._TIMER_ACTIVE_END_ROUND_TIMER, false, 0.1f, 0.2f);
        }

        private void PauseSFX()
        {
            if (_audioID != -1)
            {
                // ResumeSFX calls this same method with true.
                _soundPlayer.PauseSound(_audioID, false);
            }
        }
        
        private void ResumeSFX()
        {
            if (_audioID != -1)
            {
                _soundPlayer.PauseSound(_audioID, true);
            }
        }
    }
}
