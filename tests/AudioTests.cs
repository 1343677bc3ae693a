/*
 * Tests the game's sound and music: the sound player resolved from the core container, throttled
 * effects, saved mute and volume settings, and the choice of menu, start-area and run tracks that
 * the background music master makes as game events and state changes arrive. The helpers either
 * boot the whole game or build a scene holding only a GameStateMachine with a SoundManager and/or
 * a MusicManager and its BackgroundMusicMaster, whose private fields they fill by name. The tests
 * watch music through EazySoundManager by looking up each playlist clip and taking the one that
 * plays, and that lookup also asserts that no two tracks play at once. Time moves in steps, sixty
 * to a second.
 */
using System.Collections.Generic;
using System.Linq;
using GameStart;
using Hellmade.Sound;
using MoreMountains.Tools;
using NORDEVEX;
using NORDEVEX.FSM;
using UnityEngine;
using UnityEngine.SceneManagement;
using VContainer;
using Xunit;

namespace Game.Tests
{
    public class AudioTests : EngineTest
    {
        /// <summary>Boots the game as the start does, to its main menu.</summary>
        internal static void BootGame()
        {
            // Scenes are registered and then the first is loaded, and 300 steps give five seconds
            // of play.
            GameScenes.Register();
            SceneManager.LoadScene(GameScenes.FirstScene);
            Step(300);
        }

        /// <summary>
        /// Named clips let the music tests match tracks by name, as with the Battle prefix.
        /// </summary>
        private static AudioClip Clip(string name) => new AudioClip { name = name };

        private static AudioBundle Bundle(params AudioClip[] clips)
        {
            // The clips keep their order, and the master's menu and start-area tracks are read
            // from index 0.
            var bundle = ScriptableObject.CreateInstance<AudioBundle>();
            bundle.audioClips.AddRange(clips);
            return bundle;
        }

        /// <summary>The sound manager (its UI source first) with the sounds given, beside the game's state machine.</summary>
        private static SoundManager LoadSounds(params GameSoundElement[] sounds)
        {
            SoundManager manager = null;
            EngineLoop.Load(() =>
            {
                new GameObject("GameStateMachine").AddComponent<GameStateMachine>();
                // The SoundManager's GameObject is created with one AudioSource, which comes first
                // among its sources, and the tests treat every later source as an effect source.
                manager = new GameObject("SoundManager", typeof(AudioSource)).AddComponent<SoundManager>();
                manager.soundCollection = ScriptableObject.CreateInstance<SoundCollection>();
                // Only the given sounds have clips, because the variants list is empty.
                manager.soundCollection.sounds = sounds.ToList();
                manager.soundCollection.soundVariants = new List<GameSoundVariantElements>();
            });
            Step();
            return manager;
        }

        /// <summary>The music manager and its master with one-track menu and start-area playlists and the run playlist given.</summary>
        private static BackgroundMusicMaster LoadMusic(MusicClipBundle runMusic, bool withSounds = false)
        {
            BackgroundMusicMaster master = null;
            EngineLoop.Load(() =>
            {
                new GameObject("GameStateMachine").AddComponent<GameStateMachine>();
                // withSounds adds a SoundManager with an empty SoundCollection for tests that look
                // at its sources or at paused music.
                if (withSounds)
                {
                    var sounds = new GameObject("SoundManager", typeof(AudioSource)).AddComponent<SoundManager>();
                    sounds.soundCollection = ScriptableObject.CreateInstance<SoundCollection>();
                }
                var music = new GameObject("MusicManager").AddComponent<MusicManager>();
                // The music manager gets no tracks of its own, and the master gets one-track menu
                // and start-area bundles plus the run bundle passed in.
                Set(music, "musics", new List<AudioClip>());
                master = music.gameObject.AddComponent<BackgroundMusicMaster>();
                Set(master, "mainMenuBGM", Bundle(Clip("Menu")));
                Set(master, "startAreaBGM", Bundle(Clip("Start Area")));
                Set(master, "gameplayBGM", runMusic);
            });
            Step();
            return master;
        }

        private static MusicClipBundle RunMusic(float volume, params string[] tracks)
        {
            var bundle = ScriptableObject.CreateInstance<MusicClipBundle>();
            // The bundle's volume scales how loud its tracks play, as the run-track test checks
            // with 0.5.
            bundle.volume = volume;
            bundle.clips.AddRange(tracks.Select(track => new MusicClip { clip = Clip(track) }));
            return bundle;
        }

        /// <summary>The music track playing now, or null.</summary>
        private static Audio PlayingMusic(BackgroundMusicMaster master)
        {
            // Every clip the master could play: the two one-track bundles and each run track.
            var clips = new[] { Get<AudioBundle>(master, "mainMenuBGM").audioClips[0], Get<AudioBundle>(master, "startAreaBGM").audioClips[0] }
                .Concat(Get<MusicClipBundle>(master, "gameplayBGM").clips.Select(track => track.clip));
            // An audio that exists but is paused does not count as playing, so this gives null
            // during a pause.
            var playing = clips.Select(EazySoundManager.GetAudio).Where(audio => audio != null && audio.IsPlaying).ToList();
            Assert.True(playing.Count <= 1, "one music track at a time");
            return playing.FirstOrDefault();
        }

        [Fact]
        public void GamesSoundPlayerPlaysASoundsClipOnTheUiSourceOrAnEffectSourceAndControlsItById()
        {
            BootGame();
            var click = Clip("Click");
            var manager = SoundManager.Instance;
            // The click sound is added to the live collection of the booted game's SoundManager
            // before the player is resolved from the core container.
            manager.soundCollection.sounds.Add(new GameSoundElement { soundID = GameSoundID.UIButtonClickSFX, soundClip = click, volume = 0.5f });
            var player = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            var sources = manager.GetComponents<AudioSource>();

            // A UI sound goes to the first source as a one-shot, and the element's 0.5 volume is
            // used as the scale.
            player.PlayUISound(GameSoundID.UIButtonClickSFX);
            Assert.Same(click, sources[0].LastOneShot);
            Assert.Equal(0.5f, sources[0].LastOneShotVolumeScale);

            // An SFX sound leaves the UI source at its single one-shot and lands on exactly one of
            // the other sources, with the same 0.5 scale.
            player.PlaySFXSound(GameSoundID.UIButtonClickSFX);
            Assert.Equal(1, sources[0].OneShotCount);
            Assert.Single(sources.Skip(1), source => source.LastOneShot == click && source.LastOneShotVolumeScale == 0.5f);

            // A controllable sound returns an EazySoundManager id. Pausing with false pauses it,
            // pausing with true resumes it, and after a stop the id finds no audio.
            int id = player.PlayControllableSFXSound(GameSoundID.UIButtonClickSFX, true, 0f, 0f);
            var audio = EazySoundManager.GetAudio(id);
            Assert.Same(click, audio.Clip);
            Assert.True(audio.Loop);
            player.PauseSound(id, false);
            Assert.False(audio.IsPlaying);
            player.PauseSound(id, true);
            Assert.True(audio.IsPlaying);
            player.StopSound(id);
            Assert.Null(EazySoundManager.GetAudio(id));
            // StoreItemSelect has no element in the collection, so the player returns -1 instead
            // of an id.
            Assert.Equal(-1, player.PlayControllableSFXSound(GameSoundID.StoreItemSelect, false, 0f, 0f));
        }

        [Fact]
        public void ThrottledSoundsDoNotRepeatWithinTheirIntervalEachBundleOnItsOwn()
        {
            var hit = Clip("Hit");
            // Only the click ID is in the collection, and it plays the Hit clip. otherSwing is a
            // second bundle holding the very same clip as swing.
            var manager = LoadSounds(new GameSoundElement { soundID = GameSoundID.UIButtonClickSFX, soundClip = hit });
            var effects = manager.GetComponents<AudioSource>().Skip(1).ToArray();
            int Played() => effects.Sum(source => source.OneShotCount);
            var swing = Bundle(Clip("Swing"));
            var otherSwing = Bundle(swing.audioClips[0]);
            Step(60);

            // Two calls in the same step play once. At 0.1 s the third call is still inside the
            // 0.15 s interval, and at 0.2 s the fourth plays, so two play in all.
            manager.PlayThrottledSFXSound(GameSoundID.UIButtonClickSFX);
            manager.PlayThrottledSFXSound(GameSoundID.UIButtonClickSFX);
            Step(6); // 0.1 s, within the 0.15 s interval
            manager.PlayThrottledSFXSound(GameSoundID.UIButtonClickSFX);
            Assert.Equal(1, Played());
            Assert.Contains(effects, source => source.LastOneShot == hit);
            Step(6);
            manager.PlayThrottledSFXSound(GameSoundID.UIButtonClickSFX);
            Assert.Equal(2, Played());

            // Of the two swing calls only one plays, and otherSwing still plays despite sharing
            // the clip because the interval is kept per bundle: 2 + 1 + 1 = 4.
            manager.PlayThrottledSFXSound(swing);
            manager.PlayThrottledSFXSound(swing);
            manager.PlayThrottledSFXSound(otherSwing);
            Assert.Equal(4, Played());
        }

        [Fact]
        public void SavedSoundSettingsMuteAndSetEverySourceAndTheGlobalVolumes()
        {
            // A sound pref of no mutes the sources, while the two volumes go to the sources and to
            // EazySoundManager's global sound and music volumes.
            PlayerPrefs.SetString("sound", "no");
            PlayerPrefs.SetFloat("soundVol", 0.3f);
            PlayerPrefs.SetFloat("musicVol", 0.6f);

            LoadMusic(RunMusic(1f, "Battle"), withSounds: true);

            var sources = SoundManager.Instance.GetComponents<AudioSource>();
            // The loaded SoundManager ends up with six sources, its UI source and five more, and
            // each of them must be muted and set to 0.3.
            Assert.Equal(6, sources.Length);
            Assert.All(sources, source => Assert.True(source.mute));
            Assert.All(sources, source => Assert.Equal(0.3f, source.volume));
            Assert.Equal(0.3f, EazySoundManager.GlobalSoundsVolume);
            Assert.Equal(0.6f, EazySoundManager.GlobalMusicVolume);
        }

        [Fact]
        public void GamePlaysTheMenuTrackOnItsMainMenuAndTheStartAreaTrackWhenStarted()
        {
            BootGame();
            var master = Object.FindObjectOfType<BackgroundMusicMaster>();

            // Right after the boot the menu track is the one playing.
            Assert.Same(Get<AudioBundle>(master, "mainMenuBGM").audioClips[0], PlayingMusic(master)?.Clip);

            // StartGame from the menu moves the master state to StartArea within a second, and the
            // start-area track takes over.
            Object.FindObjectOfType<MainMenuManager>().StartGame();
            Step(60);

            Assert.Equal(MasterGameState.StartArea, TAGameManager.Instance.CurrentMasterGameState);
            Assert.Same(Get<AudioBundle>(master, "startAreaBGM").audioClips[0], PlayingMusic(master)?.Clip);
        }

        [Fact]
        public void RunTrackStartsTwoSecondsAfterTheRunAndEveryNextFloorReplaysIt()
        {
            var master = LoadMusic(RunMusic(0.5f, "Battle A", "Battle B", "Battle C"));
            MMGameEvent.Trigger("MainMenu");

            MMGameEvent.Trigger("StartRun");
            // Right after StartRun and through the first second nothing plays. After 121 steps,
            // just past two seconds, one of the run's tracks does.
            Assert.Null(PlayingMusic(master));
            Step(60);
            Assert.Null(PlayingMusic(master));
            Step(61);
            var track = PlayingMusic(master);
            Assert.StartsWith("Battle", track.Clip.name);
            // The expected volume is 0.8 times the bundle's 0.5, which is 0.4, compared to four
            // decimal places.
            Assert.Equal(0.8f * 0.5f, track.Volume, 4);

            for (int floor = 0; floor < 5; floor++)
            {
                // After each of five NextFloor events, the clip playing is still the one picked
                // when the run started.
                MMGameEvent.Trigger("NextFloor");
                Step();
                Assert.Same(track.Clip, PlayingMusic(master).Clip);
            }
        }

        [Fact]
        public void AnEndedTrackIsFollowedByTheNextPickOfItsPlaylist()
        {
            var master = LoadMusic(RunMusic(1f, "Battle"));
            MMGameEvent.Trigger("MainMenu");
            var menuTrack = PlayingMusic(master);

            // The menu bundle has a single clip, so the next pick after the stopped track must be
            // that clip again, playing one step later.
            menuTrack.Stop();
            Step();

            Assert.Same(menuTrack.Clip, PlayingMusic(master)?.Clip);
        }

        [Fact]
        public void EnteringTheMainMenuStateStopsTheMusicAndCancelsARunTrackAboutToStart()
        {
            var master = LoadMusic(RunMusic(1f, "Battle"));
            MMGameEvent.Trigger("MainMenu");
            GameStateMachine.Instance.ChangeState(StateID.NORMAL);
            MMGameEvent.Trigger("StartRun");
            // The run track is due two seconds after StartRun. Half a second in, the MAINMENU
            // state arrives, and three more seconds then pass with nothing playing.
            Step(30);

            GameStateMachine.Instance.ChangeState(StateID.MAINMENU);
            Step(3 * 60);

            Assert.Null(PlayingMusic(master));
        }

        [Fact]
        public void PausingTheRunPausesTheMusicAndTheNextStateResumesIt()
        {
            var master = LoadMusic(RunMusic(1f, "Battle"), withSounds: true);
            var states = GameStateMachine.Instance;
            states.ChangeState(StateID.NORMAL);
            // EnterStartZone in the NORMAL state starts a track, which PlayingMusic then finds.
            MMGameEvent.Trigger("EnterStartZone");
            var track = PlayingMusic(master);

            states.ChangeState(StateID.PAUSE);
            Assert.False(track.IsPlaying);
            // The paused track keeps its AudioSource, which lets the NORMAL state resume that same
            // audio.
            Assert.NotNull(track.AudioSource);
            states.ChangeState(StateID.NORMAL);
            Assert.True(track.IsPlaying);
        }
    }
}
