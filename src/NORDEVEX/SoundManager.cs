/*
 * Plays the game's sounds. One AudioSource already on the GameObject plays UI sounds, and a pool
 * of added AudioSources plays sound effects, with one picked at random for each call. Sounds are
 * looked up by GameSoundID in a SoundCollection through a cache, and the throttled play methods
 * drop a request when the same ID, clip or bundle played within the interval. Mute and volume are
 * applied to every pooled source and stored in PlayerPrefs. Loopable, stoppable sounds and music
 * pause/resume are handed to EazySoundManager. Awake must build the pool before any play call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    public class SoundManager : MonoBehaviour, ISoundPlayer
    {
        /// <summary>
        /// Set by the first instance to wake; later instances leave it unchanged.
        /// </summary>
        private static SoundManager _Instance;
        public static SoundManager Instance
        {
            get
            {
                return _Instance;
            }
        }

        /// <summary>
        /// Always index 0 of _allAudioSources; every random SFX pick starts at index 1, so this
        /// source is kept for UI sounds.
        /// </summary>
        private AudioSource _uiAudioSource;
        // Audio
        [SerializeField] private int numberSfxAudioSource = 5;
        /// <summary>
        /// Static copy of numberSfxAudioSource, taken in Awake so it can be read without an
        /// instance.
        /// </summary>
        public static int numberSfxAS
        {
            get; private set;
        }

        /// <summary>
        /// Every AudioSource this manager drives: the GameObject's own components first, then the
        /// added SFX sources. Mute and Volume apply to all of them.
        /// </summary>
        private List<AudioSource> _allAudioSources;

        /// <summary>
        /// Minimum seconds of unscaled time between two throttled plays of the same sound when the
        /// caller passes no interval.
        /// </summary>
        public float uiThrottleInterval = 0.15f;
        public float sfxThrottleInterval = 0.15f;
        /// <summary>
        /// Last unscaled play time per GameSoundID. The throttled UI and SFX methods share it, so a
        /// throttled UI play of an ID also holds back a throttled SFX play of that ID, and the
        /// other way round.
        /// </summary>
        private Dictionary<GameSoundID, float> soundPlayTimeDict = new Dictionary<GameSoundID, float>();
        /// <summary>
        /// Last play times keyed by clip and by bundle instance ID; each key is throttled on its
        /// own.
        /// </summary>
        private Dictionary<AudioClip, float> audioClipTimeDict = new Dictionary<AudioClip, float>();
        private Dictionary<int, float> audioBundleTimeDict = new Dictionary<int, float>();
        public SoundCollection soundCollection;
        /// <summary>
        /// Only found elements are stored, so an unknown ID is searched again on every call.
        /// </summary>
        private Dictionary<GameSoundID, GameSoundElement> _cache = new Dictionary<GameSoundID, GameSoundElement>();
        /// <summary>
        /// Set when the paused state stops the music, so HandleStateEnter knows a resume is needed.
        /// </summary>
        private bool _musicStopped;

        private void Awake()
        {
            if (_Instance == null)
            {
                _Instance = this;
            }
            numberSfxAS = numberSfxAudioSource;
            // Needs at least one AudioSource already on the GameObject; the first one returned
            // becomes the UI source, and any others join the SFX pool.
            _allAudioSources = new List<AudioSource>(GetComponents<AudioSource>());
            _uiAudioSource = _allAudioSources[0];
            // Adds numberSfxAS sources with priorities 127, 126 and so on; with the default of 5
            // they run from 127 down to 123.
            for (int i = 1; i <= numberSfxAS; i++)
            {
                AudioSource a = gameObject.AddComponent<AudioSource>();
                a.priority = 128 - i;
                _allAudioSources.Add(a);
            }
            // Lower priority numbers win in Unity, so with the default count the UI source gets
            // 128 - 5 - 1 = 122 and outranks every SFX source.
            _uiAudioSource.priority = 128 - numberSfxAS - 1; ;
        }

        private void Start()
        {
            // Only the stored string "no" mutes, so a missing key leaves sound on. Muting here
            // does not rewrite the preference.
            bool isMute = PlayerPrefs.GetString("sound") == "no";
            _allAudioSources.ForEach(x => x.mute = isMute);
            // Setting Volume applies the value to every source and to EazySoundManager, and writes
            // it back to PlayerPrefs.
            if (PlayerPrefs.HasKey("soundVol"))
            {
                float v = PlayerPrefs.GetFloat("soundVol");
                Volume = v;
            }
            else
            {
                Volume = 1f;
            }
            // GameStateMachine.Instance must exist by the time Start runs.
            FSM.GameStateMachine.Instance.onStateEnter += HandleStateEnter;
        }

        public void ChangeMusicVolume(float amount)
        {
            // The result is clamped to 0..1: 0.9 + 0.2 gives 1, and 0.1 - 0.3 gives 0.
            float newVol = Mathf.Clamp01(MusicManager.Instance.Volume + amount);
            MusicManager.Instance.Volume = newVol;
            Debug.Log("MusicVolume => " + newVol);
        }

        public void ChangeAudioVolume(float amount)
        {
            // The sound volume is clamped the same way, then goes through Volume, which saves it.
            float newVol = Mathf.Clamp01(Volume + amount);
            Volume = newVol;
            Debug.Log("AudioVolume => " + newVol);
        }

        private void HandleStateEnter(FSM.StateID stateID)
        {
            // Entering the paused run state pauses all music; entering any later state resumes it
            // if it was paused here.
            if (stateID == FSM.StateID.RunGameStatePaused)
            {
                StopMusic();
                _musicStopped = true;
                return;
            }
            if (_musicStopped)
            {

                ResumeMusic();

            }

        }



        public bool Mute
        {
            get
            {
                // True only when every source is muted.
                return _allAudioSources.TrueForAll(x => x.mute);
            }
            set
            {
                _allAudioSources.ForEach(x => x.mute = value);

                if (value)
                {
                    // Stored as "no" or "yes", the form Start reads back.
                    PlayerPrefs.SetString("sound", "no");
                }
                else
                {
                    PlayerPrefs.SetString("sound", "yes");
                }
                PlayerPrefs.Save();
            }
        }

        public float Volume
        {
            get
            {
                // Reads only the UI source; the setter keeps all sources equal, so this value
                // stands for all of them.
                return _uiAudioSource.volume;
            }
            set
            {
                _allAudioSources.ForEach(x => x.volume = value);
                // EazySoundManager's global sound volume follows, so controllable sounds match the
                // pooled ones.
                Hellmade.Sound.EazySoundManager.GlobalSoundsVolume = value;
                PlayerPrefs.SetFloat("soundVol", value);
                PlayerPrefs.Save();
            }
        }

        public void Stop()
        {
            _allAudioSources.ForEach(x => x.Stop());
        }

        public GameSoundElement FindSound(GameSoundID soundID)
        {
            if (_cache.ContainsKey(soundID))
            {
                return _cache[soundID];
            }
            // Linear search of the collection; the element found here is modified below and then
            // cached.
            GameSoundElement e = soundCollection.sounds.Find(x => x.soundID == soundID);

            if (e != null)
            {
                GameSoundVariantElements ev = soundCollection.soundVariants.Find(x => x.soundID == soundID);
                if (ev != null)
                {
                    List<AudioClip> clips = ev.soundClips;
                    // A missing or empty variant list leaves the element without variants.
                    if (clips != null && clips.Count > 0)
                    {
                        e.hasVariant = true;
                        e.variantClips = new List<AudioClip>();
                        // The variant list is a copy of the collection's clips plus the main clip
                        // if it is absent. Variants [A, B] with main clip C give [A, B, C], and
                        // with main clip A they give [A, B]. The cache means this runs once per
                        // ID.
                        e.variantClips.AddRange(ev.soundClips);

                        if (!e.variantClips.Contains(e.soundClip))
                        {
                            e.variantClips.Add(e.soundClip);
                        }
                    }
                }
                _cache[soundID] = e;
            }
            return e;
        }

        // Play directly
        public void PlayUISound(GameSoundID soundID)
        {
            GameSoundElement g = FindSound(soundID);
            if (g != null)
            {
                // Plays the main soundClip, not a variant.
                _uiAudioSource.PlayOneShot(g.soundClip, g.volume);
            }
        }

        // Play throttled
        public void PlayThrottledUISound(GameSoundID soundID)
        {
            PlayThrottledUISound(soundID, uiThrottleInterval);
        }

        public void PlayThrottledUISound(GameSoundID soundID, float throttleInterval)
        {
            GameSoundElement g = FindSound(soundID);
            if (g != null)
            {
                // A missing entry counts as time 0, so the first play goes through once unscaled
                // time passes the interval.
                float playTime = soundPlayTimeDict.ContainsKey(soundID) ? soundPlayTimeDict[soundID] : 0f;
                // Unscaled time keeps throttling working while timeScale is 0. With a last play at
                // 10.0 and an interval of 0.15, requests are dropped until time passes 10.15. A
                // dropped request is not queued and does not move the stored time.
                if (Time.unscaledTime > playTime + throttleInterval)
                {
                    _uiAudioSource.PlayOneShot(g.RandomClip, g.volume);
                    soundPlayTimeDict[soundID] = Time.unscaledTime;
                }
            }
        }

        // Play directly
        public void PlaySFXSound(GameSoundID soundID)
        {
            GameSoundElement g = FindSound(soundID);
            if (g != null)
            {
                // Random.Range with ints excludes the maximum, so this picks 1..Count-1 and never
                // the UI source; with 5 SFX sources that is 1..5.
                int randomIdx = UnityEngine.Random.Range(1, _allAudioSources.Count);
                _allAudioSources[randomIdx].PlayOneShot(g.RandomClip, g.volume);
            }
        }

        /// <summary>
        /// Plays a raw clip at volumeScale on a random SFX source; a null clip does nothing.
        /// </summary>
        public void PlaySFXSound(AudioClip clip, float volumeScale = 1F)
        {
            if (clip != null)
            {
                int randomIdx = UnityEngine.Random.Range(1, _allAudioSources.Count);
                _allAudioSources[randomIdx].PlayOneShot(clip, volumeScale);
            }
        }

        // Play throttled
        public void PlayThrottledSFXSound(GameSoundID soundID, float throttleInterval)
        {
            GameSoundElement g = FindSound(soundID);
            if (g != null)
            {
                float playTime = soundPlayTimeDict.ContainsKey(soundID) ? soundPlayTimeDict[soundID] : 0f;
                if (Time.unscaledTime > playTime + throttleInterval)
                {
                    int randomIdx = UnityEngine.Random.Range(1, _allAudioSources.Count);
                    _allAudioSources[randomIdx].PlayOneShot(g.RandomClip, g.volume);
                    soundPlayTimeDict[soundID] = Time.unscaledTime;
                }
            }
        }

        public void PlayThrottledSFXSound(GameSoundID soundID)
        {
            PlayThrottledSFXSound(soundID, sfxThrottleInterval);
        }

        public void PlayThrottledSFXSound(AudioClip clip, float throttleInterval)
        {
            if (clip != null)
            {
                // Keyed by the clip itself, separate from any GameSoundID entry. The clip plays at
                // volume scale 1.
                float playTime = audioClipTimeDict.ContainsKey(clip) ? audioClipTimeDict[clip] : 0f;
                if (Time.unscaledTime > playTime + throttleInterval)
                {
                    int randomIdx = UnityEngine.Random.Range(1, _allAudioSources.Count);
                    _allAudioSources[randomIdx].PlayOneShot(clip);
                    audioClipTimeDict[clip] = Time.unscaledTime;
                }
            }
        }

        public void PlayThrottledSFXSound(AudioBundle audioBundle)
        {
            PlayThrottledSFXSound(audioBundle, sfxThrottleInterval);
        }

        public void PlayThrottledSFXSound(AudioBundle audioBundle, float interval)
        {
            // An empty bundle plays nothing and records no time.
            if (audioBundle.audioClips.Count == 0)
            {
                return;
            }
            // Keyed by Unity's instance ID, so each bundle object has its own throttle.
            int bundleID = audioBundle.GetInstanceID();
            float playTime = audioBundleTimeDict.ContainsKey(bundleID) ? audioBundleTimeDict[bundleID] : 0f;
            if (Time.unscaledTime > playTime + interval)
            {
                int randomIdx = UnityEngine.Random.Range(1, _allAudioSources.Count);
                _allAudioSources[randomIdx].PlayOneShot(audioBundle.audioClips.Pick(), audioBundle.volume);
                audioBundleTimeDict[bundleID] = Time.unscaledTime;
            }
        }

        public void PlaySound(AudioClip clip)
        {
            int randomIdx = UnityEngine.Random.Range(1, _allAudioSources.Count);
            _allAudioSources[randomIdx].PlayOneShot(clip);
        }

        public void StopMusic()
        {
            Hellmade.Sound.EazySoundManager.PauseAllMusic();
        }

        public void ResumeMusic(float delay)
        {
            Hellmade.Sound.EazySoundManager.ResumeAllMusic();
        }

        /// <summary>
        /// Returns the EazySoundManager audio ID for later calls to StopSound(int) or PauseSound,
        /// or -1 when the ID is not in the collection.
        /// </summary>
        public int PlayControllableSFXSound(GameSoundID soundID, bool loop, float fadeIn, float fadeOut)
        {
            GameSoundElement g = FindSound(soundID);
            if (g != null)
            {
                return Hellmade.Sound.EazySoundManager.PlayAudio(Hellmade.Sound.Audio.AudioType.Sound, g.RandomClip, g.volume, loop, true, fadeIn, fadeOut, -1f, null);
            }
            return -1;
        }

        public int PlayControllableSfxSoundAudioBundle(AudioBundle audioBundle, bool loop, float fadeIn, float fadeOut)
        {
            if (audioBundle.audioClips.Count == 0)
            {
                return -1;
            }
            // Uniform pick over all clips, index 0..Count-1.
            AudioClip g = audioBundle.audioClips[UnityEngine.Random.Range(0, audioBundle.audioClips.Count)];
            if (g != null)
            {
                return Hellmade.Sound.EazySoundManager.PlayAudio(Hellmade.Sound.Audio.AudioType.Sound, g, audioBundle.volume, loop, true, fadeIn, fadeOut, -1f, null);
            }
            return -1;
        }
        public void StopSound(int audioID)
        {
            Hellmade.Sound.Audio audio = Hellmade.Sound.EazySoundManager.GetAudio(audioID);
            // An unknown ID, or audio whose source is gone, is ignored.
            if (audio != null && audio.AudioSource != null)
            {
                audio.Stop();
            }
        }

        public void StopSound(GameSoundID soundID)
        {
            GameSoundElement g = FindSound(soundID);
            if (g != null)
            {
                // Finds the playing audio by the element's main soundClip.
                Hellmade.Sound.Audio audio = Hellmade.Sound.EazySoundManager.GetAudio(g.soundClip);
                if (audio != null && audio.AudioSource != null)
                {
                    audio.Stop();
                }
            }
        }

        public void PauseSound(int audioID, bool isUnpause)
        {
            Hellmade.Sound.Audio audio = Hellmade.Sound.EazySoundManager.GetAudio(audioID);
            if (audio != null && audio.AudioSource != null)
            {
                // True resumes the audio; false pauses it.
                if (isUnpause)
                {
                    audio.UnPause();
                }
                else
                {
                    audio.Pause();
                }
            }
        }

        public void ResumeMusic()
        {
            Hellmade.Sound.EazySoundManager.ResumeAllMusic();
        }

        /// <summary>
        /// Returns null when the ID is not in the collection.
        /// </summary>
        public AudioClip FindSoundClip(GameSoundID soundID)
        {
            var gameSoundElement = FindSound(soundID);
            if (gameSoundElement != null)
            {
                return gameSoundElement.soundClip;
            }
            return null;
        }
    }

}
