using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A set of interchangeable clips played at one volume; one clip is picked at random each time.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/AudioBundle")]
    public class AudioBundle : ScriptableObject
    {
        public List<AudioClip> audioClips = new List<AudioClip>();
        public float volume = 1f;
    }
}
