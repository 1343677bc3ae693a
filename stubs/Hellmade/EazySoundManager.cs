// Stand-in for Hellmade.Sound.EazySoundManager: starts, finds, pauses and stops audios by id, with global volumes; nothing is heard.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Hellmade.Sound
{
    public static class EazySoundManager
    {
        private static readonly Dictionary<int, Audio> _audios = new Dictionary<int, Audio>();
        private static GameObject _host;
        private static int _lastId;

        static EazySoundManager()
        {
            EngineLoop.Resetting += Reset;
        }

        public static float GlobalMusicVolume { get; set; } = 1f;

        public static float GlobalSoundsVolume { get; set; } = 1f;

        /// <summary>When set, playing music whose clip already plays returns that audio instead of starting another.</summary>
        public static bool IgnoreDuplicateMusic { get; set; }

        /// <summary>Starts music; other music stops, as one track plays at a time.</summary>
        public static int PlayMusic(AudioClip clip, float volume, bool loop, bool persist, float fadeInSeconds, float fadeOutSeconds)
        {
            if (IgnoreDuplicateMusic)
            {
                var playing = _audios.Values.FirstOrDefault(a => a.Type == Audio.AudioType.Music && a.Clip == clip);
                if (playing != null)
                {
                    return playing.AudioID;
                }
            }
            // Other music stops at once here, and persist and both fade times are ignored, unlike
            // the library, which fades the old track out and the new one in.
            foreach (var music in _audios.Values.Where(a => a.Type == Audio.AudioType.Music).ToArray())
            {
                music.Stop();
            }
            return Add(Audio.AudioType.Music, clip, volume, loop);
        }

        public static int PlayAudio(Audio.AudioType audioType, AudioClip clip, float volume, bool loop, bool persist, float fadeInSeconds, float fadeOutSeconds, float currentMusicfadeOutSeconds, Transform sourceTransform)
        {
            if (audioType == Audio.AudioType.Music)
            {
                return PlayMusic(clip, volume, loop, persist, fadeInSeconds, fadeOutSeconds);
            }
            // The source transform is ignored here, so no sound is placed in space, unlike the
            // library, which plays the sound as 3D audio at that transform.
            return Add(audioType, clip, volume, loop);
        }

        /// <summary>The audio with this id, or null when there is none (never started, or stopped).</summary>
        public static Audio GetAudio(int audioID) => _audios.TryGetValue(audioID, out var audio) ? audio : null;

        /// <summary>The first audio playing this clip, or null.</summary>
        public static Audio GetAudio(AudioClip audioClip) => _audios.Values.FirstOrDefault(a => a.Clip == audioClip);

        public static void PauseAllMusic()
        {
            foreach (var audio in _audios.Values.Where(a => a.Type == Audio.AudioType.Music))
            {
                audio.Pause();
            }
        }

        public static void ResumeAllMusic()
        {
            foreach (var audio in _audios.Values.Where(a => a.Type == Audio.AudioType.Music))
            {
                audio.UnPause();
            }
        }

        internal static void Forget(Audio audio) => _audios.Remove(audio.AudioID);

        private static int Add(Audio.AudioType type, AudioClip clip, float volume, bool loop)
        {
            if (_host == null)
            {
                _host = new GameObject("Eazy Sound Manager");
                Object.DontDestroyOnLoad(_host);
            }
            int id = ++_lastId;
            _audios[id] = new Audio(id, type, clip, volume, loop, _host.AddComponent<AudioSource>());
            return id;
        }

        private static void Reset()
        {
            _audios.Clear();
            _host = null;
            _lastId = 0;
            GlobalMusicVolume = 1f;
            GlobalSoundsVolume = 1f;
            IgnoreDuplicateMusic = false;
        }
    }
}
