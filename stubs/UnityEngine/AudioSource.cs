// Stand-in for UnityEngine.AudioSource: keeps its settings and the last one-shot asked of it, plays no sound.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        [field: SerializeField] public float volume { get; set; } = 1f;

        [field: SerializeField] public bool mute { get; set; }

        /// <summary>0 is the highest priority, 256 the lowest.</summary>
        [field: SerializeField] public int priority { get; set; } = 128;

        /// <summary>Stand-in only: the clip of the last one-shot played (null before any).</summary>
        public AudioClip LastOneShot { get; private set; }

        /// <summary>Stand-in only: the volume scale of the last one-shot played.</summary>
        public float LastOneShotVolumeScale { get; private set; }

        /// <summary>Stand-in only: how many one-shots the source was asked to play.</summary>
        public int OneShotCount { get; private set; }

        /// <summary>Stops playing: nothing plays.</summary>
        public void Stop()
        {
        }

        /// <summary>Plays a clip over whatever the source plays: there is no sound output.</summary>
        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            LastOneShot = clip;
            LastOneShotVolumeScale = volumeScale;
            OneShotCount++;
        }
    }
}
