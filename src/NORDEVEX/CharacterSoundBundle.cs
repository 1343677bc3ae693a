using System;

namespace NORDEVEX
{
    /// <summary>
    /// The sound a character plays for one of its sound IDs.
    /// </summary>
    [Serializable]
    public class CharacterSoundBundle
    {
        public CharacterSoundID soundID;
        public AudioBundle bundle;
    }
}
