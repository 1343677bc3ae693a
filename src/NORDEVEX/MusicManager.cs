/*
 * Keeps background music playing through EazySoundManager. It picks a random clip from musics and
 * plays it with fades, and Update starts another pick whenever the current audio is gone or has
 * finished. enablePlay gates that loop. StopMusics clears the list and turns the loop off, while
 * UpdateMusics replaces the list with one clip and its own volume, optionally starting it after a
 * delay through a coroutine. The Volume property sets the library's global music volume and stores
 * it in PlayerPrefs. The first instance to run Awake becomes Instance.
 */
using System.Collections;
using System.Collections.Generic;
using Hellmade.Sound;
using UnityEngine;

namespace NORDEVEX
{
    public class MusicManager : MonoBehaviour
    {
        /// <summary>
        /// This per-clip volume multiplier is stored in clipSettings and is set only by
        /// UpdateMusics.
        /// </summary>
        public struct PlaySettings
        {
            public float volume;
        }
        [SerializeField]
        private float fadeDuration = 1f;
        [SerializeField]
        private float fadeOutDuration = 2f;
        [SerializeField]
        private int priority = 10;
        /// <summary>
        /// This is the base volume of each play, which is separate from the global music volume
        /// exposed by Volume.
        /// </summary>
        public float volume = 0.8f;
        [SerializeField]
        private List<AudioClip> musics;

        public bool enablePlay = true;

        [SerializeField]
        private bool selectTrackAtStart;
        [SerializeField]
        private List<AudioClip> gameTracks;

        private int currentMusicID;
        private Dictionary<AudioClip, PlaySettings> clipSettings = new();

        public static MusicManager Instance { get; private set; }
        private Coroutine _delayedRoutine;

        /// <summary>
        /// Each set writes the global music volume and saves it to PlayerPrefs under "musicVol".
        /// </summary>
        public float Volume { get => EazySoundManager.GlobalMusicVolume;
            set
            {
                EazySoundManager.GlobalMusicVolume = value;
                PlayerPrefs.SetFloat("musicVol", value);
                PlayerPrefs.Save();
            }
        }

        #region Public Methods

        public void SetMusics(List<AudioClip> clips)
        {
            musics.Clear();
            musics.AddRange(clips);
        }

        #endregion

        #region Private Methods
        private void Awake()
        {
            // A later instance leaves Instance unchanged but still runs its own playback.
            if (Instance == null)
            {
                Instance = this;
            }

            //initial sound volume
            if (PlayerPrefs.HasKey("musicVol"))
            {
                float volume = PlayerPrefs.GetFloat("musicVol");
                Volume = volume;
            }
            else
            {
                // With no saved value the volume defaults to 1, and the setter also stores that 1
                // in PlayerPrefs.
                Volume = 1f;
            }
            
            Debug.Log("IgnoreDuplicateMusic SETTING: " + EazySoundManager.IgnoreDuplicateMusic);
        }

        private void Start()
        {
            if (selectTrackAtStart)
            {
                // With selectTrackAtStart, one random game track replaces the whole musics list.
                AudioClip clip = RGUtility.Pick(gameTracks);
                List<AudioClip> clips = new();
                clips.Add(clip);
                SetMusics(clips);
            }
            if (enablePlay)
            {
                PlayRandomClip();
            }
        }

        private void PlayRandomClip()
        {
            // An empty list turns the loop off, so Update does not retry every frame.
            if (musics.Count == 0)
            {
                enablePlay = false;
                return;
            }

            AudioClip clip = RGUtility.Pick(musics);
            if (clip == null)
            {
                return;
            }
            // The played volume is volume times the clip multiplier: 0.8 * 0.5 gives 0.4. A clip
            // with no entry uses 1.
            float currentVolume = 1f;
            if (clipSettings.ContainsKey(clip))
            {
                currentVolume = clipSettings[clip].volume;
            }

            // The clip is played without looping, so Update picks the next track once this one
            // ends.
            currentMusicID = EazySoundManager.PlayMusic(clip, volume * currentVolume, false, false, fadeDuration, fadeOutDuration);

            Audio newAudio = EazySoundManager.GetAudio(currentMusicID);
            if (newAudio != null)
            {
                newAudio.Priority = priority;
            }
            Debug.Log("Play AUDIO ID " + currentMusicID);
        }

        public void UpdateMusics(AudioClip clip, float volume, float playDelay, float fadeIn, float fadeOut)
        {
            // These fade times persist for all later plays, not just this clip.
            fadeDuration = fadeIn;
            fadeOutDuration = fadeOut;

            Audio audio = EazySoundManager.GetAudio(currentMusicID);
            if (audio != null)
            {
                audio.Stop();
            }

            musics.Clear();
            musics.Add(clip);
            clipSettings[clip] = new PlaySettings
            {
                volume = volume
            };
            // Any pending delayed start is cancelled so only the latest request plays.
            if (_delayedRoutine != null)
            {
                StopCoroutine(_delayedRoutine);
                _delayedRoutine = null;
            }
            if (playDelay > 0f)
            {
                // enablePlay stays false during the delay so Update does not start a clip early.
                enablePlay = false;
                _delayedRoutine = StartCoroutine(DelayedPlayRandomClip(playDelay));
            }
            else
            {
                enablePlay = true;
                PlayRandomClip();
            }

        }

        public void StopMusics()
        {
            var audio = EazySoundManager.GetAudio(currentMusicID);
            if (audio != null)
            {
                audio.Stop();
            }

            musics.Clear();
            enablePlay = false;
            if (_delayedRoutine != null)
            {
                StopCoroutine(_delayedRoutine);
                _delayedRoutine = null;
            }
        }

        private IEnumerator DelayedPlayRandomClip(float delay)
        {
            yield return new WaitForSeconds(delay);
            enablePlay = true;
            PlayRandomClip();
        }

        private void Update()
        {
            if (!enablePlay)
            {
                return;
            }
            Audio audio = EazySoundManager.GetAudio(currentMusicID);
            // If no audio exists for the stored ID, a new pick starts. With an empty list, that
            // pick turns enablePlay off.
            if (audio == null)
            {
                PlayRandomClip();
                return;
            }

            // A track counts as finished only when it is not playing and its AudioSource is gone.
            if (!audio.IsPlaying && audio.AudioSource == null)
            {
                Debug.Log("AUDIO ID " + currentMusicID + " Is stopped. Play next track");
                PlayRandomClip();
            }
        }
        #endregion
    }
}
