namespace NORDEVEX
{
    /// <summary>
    /// Plays the game's sounds. Controllable sounds return an audio id (-1 when nothing played)
    /// that pauses and stops them.
    /// </summary>
    public interface ISoundPlayer
    {
        void PlayUISound(GameSoundID soundID);
        void PlaySFXSound(GameSoundID soundID);
        void PlayThrottledSFXSound(GameSoundID soundID);
        void PlayThrottledSFXSound(AudioBundle audioBundle);
        int PlayControllableSFXSound(GameSoundID soundID, bool loop, float fadeIn, float fadeOut);
        int PlayControllableSfxSoundAudioBundle(AudioBundle audioBundle, bool loop, float fadeIn, float fadeOut);
        /// <summary>isUnpause true resumes the sound, false pauses it.</summary>
        void PauseSound(int audioID, bool isUnpause);
        void StopSound(int audioID);
    }
}
