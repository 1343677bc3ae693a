// Stand-in for UnityEngine.AudioSource: keeps its settings, plays no sound.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        [field: SerializeField] public float volume { get; set; } = 1f;

        [field: SerializeField] public bool mute { get; set; }

        /// <summary>0 is the highest priority, 256 the lowest.</summary>
        [field: SerializeField] public int priority { get; set; } = 128;

        /// <summary>Stops playing: nothing plays.</summary>
        public void Stop()
        {
        }

        /// <summary>Plays a clip over whatever the source plays: there is no sound output.</summary>
        public void PlayOneShot(AudioClip clip)
        {
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }
    }
}
