/*
 * Defines a ScriptableObject asset that holds game sound entries keyed by GameSoundID, plus
 * separate lists of variant clips per ID. Each entry returns either its single clip or a random
 * variant.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(fileName = "SoundCollection", menuName = "Database/SoundCollection")]
    public class SoundCollection : ScriptableObject
    {
        public List<GameSoundElement> sounds;
        public List<GameSoundVariantElements> soundVariants;

        private void SortBySoundID()
        {
            // Sorts the entries in ascending order of soundID, using the enum's CompareTo.
            sounds.Sort((GameSoundElement s1, GameSoundElement s2) => { return s1.soundID.CompareTo(s2.soundID); });
        }
    }

    [System.Serializable]
    public class GameSoundElement
    {
        public GameSoundID soundID;
        public AudioClip soundClip;
        /// <summary>
        /// These fields are not saved in the asset. They start as false and null and are filled
        /// only by code at runtime.
        /// </summary>
        [System.NonSerialized]
        public bool hasVariant;
        [System.NonSerialized]
        public List<AudioClip> variantClips;
        /// <summary>
        /// When hasVariant is true a random clip comes from variantClips, otherwise soundClip is
        /// returned.
        /// </summary>
        public AudioClip RandomClip => hasVariant ? RGUtility.Pick(variantClips) : soundClip;

        public float volume = 1;
    }

    [System.Serializable]
    public class GameSoundVariantElements
    {
        public GameSoundID soundID;
        public List<AudioClip> soundClips;
    }
}
