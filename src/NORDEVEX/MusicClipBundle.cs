using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A playlist of music tracks played at one volume.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/MusicClipBundle")]
    public class MusicClipBundle : ScriptableObject
    {
        public List<MusicClip> clips = new List<MusicClip>();
        public float volume = 1f;

        /// <summary>
        /// A random track from the given stream; null when the playlist is empty.
        /// </summary>
        public MusicClip Pick(URandom random)
        {
            return clips.Pick(random);
        }
    }
}
