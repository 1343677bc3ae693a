// Stand-in for Hellmade.Sound.Audio: one sound or music that the sound manager started; keeps its clip and state, makes no sound.
using UnityEngine;

namespace Hellmade.Sound
{
    public class Audio
    {
        public enum AudioType
        {
            Music,
            Sound,
            UISound
        }

        internal Audio(int id, AudioType type, AudioClip clip, float volume, bool loop, AudioSource source)
        {
            AudioID = id;
            Type = type;
            Clip = clip;
            Volume = volume;
            Loop = loop;
            AudioSource = source;
        }

        public int AudioID { get; }

        public AudioType Type { get; }

        public AudioClip Clip { get; }

        public float Volume { get; }

        public bool Loop { get; }

        public int Priority { get; set; } = 128;

        public bool Paused { get; private set; }

        /// <summary>The source the audio plays through; null once it was stopped.</summary>
        public AudioSource AudioSource { get; private set; }

        public bool IsPlaying => AudioSource != null && !Paused;

        /// <summary>Stops the audio: its source is removed and the manager forgets it.</summary>
        public void Stop()
        {
            if (AudioSource != null)
            {
                Object.Destroy(AudioSource);
            }
            AudioSource = null;
            EazySoundManager.Forget(this);
        }

        public void Pause() => Paused = true;

        public void UnPause() => Paused = false;
    }
}
