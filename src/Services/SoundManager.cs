/*
 * Central audio singleton that plays UI effects, background music and stingers through an audio
 * mixer and reacts to game events. Start subscribes to game-manager events, builds the UI and SFX
 * source pools, and binds each clip dictionary to its pool or dedicated source. It then applies
 * the current settings to the mixer. Settings gate sound in two ways: exposed mixer parameters are
 * faded to MutedValue when a category is off, and the play methods return null instead of playing.
 * PlayClipTask wraps a delayed clip so callers can cancel it before or after it starts.
 */
using System;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using Fox.Helpers;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.User;
using Valdaro.Visuals;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Valdaro.Services
{
  /// <summary>
  /// Handle for a clip scheduled through SoundManager.Delay. The callback checks _cancelled, so
  /// Cancel before the delay ends prevents playback, and Cancel afterwards stops the source.
  /// </summary>
  public class PlayClipTask
  {
    private bool _cancelled;

    internal PlayClipTask(SoundManager soundManager, string clip, float delay)
    {
      soundManager.Delay(delay, () =>
      {
        if (!_cancelled)
        {
          // AudioSource stays null when SFX are off, because PlayClip returns null then.
          AudioSource = soundManager.PlayClip(clip);
        }
      });
    }
    /// <summary>
    /// A second delay, counted from when the clip starts, stops the source. Example: delay 0.5 and
    /// duration 2 stop it 2.5 seconds after creation. If Cancel already ran, AudioSource is null
    /// and the stop is skipped.
    /// </summary>
    internal PlayClipTask(SoundManager soundManager, string clip, float delay, float duration)
    {
      soundManager.Delay(delay, () =>
      {
        if (!_cancelled)
        {
          AudioSource = soundManager.PlayClip(clip);

          soundManager.Delay(duration, () =>
          {
            if (AudioSource != null)
            {
              AudioSource.Stop();
              AudioSource = null;
            }
          });
        }
      });
    }

    public AudioSource AudioSource { get; private set; }

    public void Cancel()
    {
      // The flag covers a Cancel that comes before the delayed callback fires.
      _cancelled = true;

      if (AudioSource != null)
      {
        AudioSource.Stop();
        AudioSource = null;
      }
    }
  }
  public class SoundManager : Singleton<SoundManager>, ISoundManager
  {
    /// <summary>
    /// Pairs a pooled-source root object with its preset AudioSources; Start wraps each pair in an
    /// AudioSourcePool.
    /// </summary>
    [Serializable]
    public class SourcesPoolConfiguration
    {
      [UsedImplicitly]
      [SerializeField]
      private GameObject _sourceRoot;
      [UsedImplicitly]
      [SerializeField]
      private AudioSource[] _sources;

      public GameObject SourceRoot => _sourceRoot;

      public AudioSource[] Sources => _sources;
    }
    [UsedImplicitly]
    [SerializeField]
    private AudioSource _musicSource;
    [UsedImplicitly]
    [SerializeField]
    private AudioSource _stingerSource;
    [UsedImplicitly]
    [SerializeField]
    private AudioMixer _mixer;
    
    
    [UsedImplicitly]
    [SerializeField]
    private SourcesPoolConfiguration _sourcePoolUI;
    [UsedImplicitly]
    [SerializeField]
    private SourcesPoolConfiguration _sourcePoolSFX;
    [UsedImplicitly]
    [SerializeField]
    private AudioClipDictionary _clips;
    [UsedImplicitly]
    [SerializeField]
    private AudioClipDictionary _musicClips;
    [UsedImplicitly]
    [SerializeField]
    private AudioClipDictionary _stingerClips;

    private IGameManager _manager;
    private AudioSourcePool _sourcesUI;
    private AudioSourcePool _sourcesSFX;
    /// <summary>
    /// Names of exposed mixer parameters written with DOSetFloat. DefaultVolume and MutedValue are
    /// the two values written to them.
    /// </summary>
    private const string SfxVolume = "SfxVolume";
    private const string UIVolume = "UIVolume";
    private const string MusicVolume = "MusicVolume";
    private const string StingerVolume = "StingerVolume";
    private const string EndSectionSfxVolume = "EndSectionSfxVolume";
    private const int DefaultVolume = 0;
    private const int MutedValue = -80;
    /// <summary>
    /// Created in Start, bound to the SFX pool, and filled at runtime with each stage's environment
    /// clip.
    /// </summary>
    private AudioClipDictionary _specialClips;
    /// <summary>
    /// Null until a stage track is first chosen; CurrentStageMusic then picks one lazily.
    /// </summary>
    private string _currentStageMusic;

    private bool UseMusic => _manager.Settings.UseMusic;

    private bool UseSfx => _manager.Settings.UseSfx;

    /// <summary>
    /// Stingers play unless both music and SFX are off.
    /// </summary>
    private bool UseStinger => !IsMuted;

    private bool IsMuted => !_manager.Settings.UseMusic && !_manager.Settings.UseSfx;

    private string CurrentStageMusic => _currentStageMusic == null ? SelectDifferentStageMusic() : _currentStageMusic;

    public AudioClipDictionary Clips => _clips;

    private bool IsTutorial => !_manager.UserStats.HasCompletedTutorial;

    [UsedImplicitly]
    private void Start()
    {
      _manager = this.GetGameManager();

      _manager.StageCompleted += StageCompleted;
      _manager.StageOutroCompleted += StageOutroCompleted;
      _manager.StageLoaded += StageLoaded;
      _manager.GameOver += GameOver;
      _manager.Paused += GamePaused;
      _manager.UnPaused += GameUnpaused;

      _manager.SettingsChanged += SettingsChanged;

      _manager.ObjectiveLoaded += ObjectiveLoaded;
      _manager.ObjectiveStarted += ObjectiveStarted;
      _manager.ObjectiveCompleted += ObjectiveCompleted;

      _manager.SessionDestroyed += SessionDestroyed;

      _sourcesUI = new AudioSourcePool(_sourcePoolUI.SourceRoot, _sourcePoolUI.Sources);
      _sourcesSFX = new AudioSourcePool(_sourcePoolSFX.SourceRoot, _sourcePoolSFX.Sources);

      // UI clips draw sources from the UI pool, whereas the music and stinger dictionaries each
      // bind one dedicated source.
      _clips.Init(_sourcesUI.GetSource);
      _specialClips = new AudioClipDictionary();
      _specialClips.Init(_sourcesSFX.GetSource);
      _musicClips.Init(_musicSource);
      _stingerClips.Init(_stingerSource);

      // Applies the stored settings once, so mixer levels match them before any event fires.
      SettingsChanged(_manager.Settings);

      // The tutorial hook is registered only if the tutorial is unfinished when Start runs.
      if (IsTutorial)
      {
        this.GetTutorialManager().TutorialStarted += TutorialStarted;
      }
    }

    private void StopMusic()
    {
      _musicSource.Stop();
    }

    private void ResumeMusic()
    {
      // Replays the current music clip; with no clip assigned yet it starts the main-menu theme
      // instead.
      if (_musicSource.clip != null)
      {
        _musicSource.Play();
      }
      else
      {
        // Start menu music.
        _musicClips.SafePlayClip("MainMenuTheme", 0);
      }
    }

    private void FadeOutSfx()
    {
      // Tweens over one second, like every DOSetFloat call here.
      _mixer.DOSetFloat(SfxVolume, MutedValue, 1);
    }

    private void FadeInSfx()
    {
      _mixer.DOSetFloat(SfxVolume, UseSfx ? DefaultVolume : MutedValue, 1);
    }

    private void StopSfx()
    {
      _sourcesSFX.StopAll();
    }

    private void SettingsChanged(IUserSettings settings)
    {
      _mixer.DOSetFloat(MusicVolume, settings.UseMusic ? DefaultVolume : MutedValue, 1);

      // SFX volume is left alone while a stage session is paused, because pausing faded it out and
      // unpausing restores it through FadeInSfx.
      if ((_manager.StageSession != null && !_manager.StageSession.IsPaused) || _manager.StageSession == null)
      {
        _mixer.DOSetFloat(SfxVolume, settings.UseSfx ? DefaultVolume : MutedValue, 1);
      }
      
      _mixer.DOSetFloat(UIVolume, settings.UseSfx ? DefaultVolume : MutedValue, 1);
      _mixer.DOSetFloat(StingerVolume, settings.UseSfx || settings.UseMusic ? DefaultVolume : MutedValue, 1);

      // The listener is silenced only when music and SFX are both off.
      AudioListener.volume = IsMuted ? 0 : 1;
    }

    private void TutorialStarted()
    {
      var audioSource = PlayStinger("TutorialIntro");
      // With no stinger source or clip the length is 0, so tutorial music starts at once.
      var stingerLength = audioSource != null && audioSource.clip != null ? audioSource.clip.length : 0f;

      Delay(stingerLength, () =>
      {
        _musicClips.SafePlayClip("Tutorial", 0);
      });
    }

    private void StageLoaded(StageLoadedData data)
    {
      FadeInSfx();
      
      StopMusic();

      var environmentClip = data.Stage.EnvironmentClip;

      if (environmentClip == null)
      {
        return;
      }

      // Each environment clip is registered by name once, and later loads reuse the stored entry.
      if (!_specialClips.ContainsKey(environmentClip.Name))
      {
        _specialClips.Add(environmentClip.Name, environmentClip);
      }

      // Environment audio plays on the SFX pool, so StopSfx at session end or outro stops it too.
      _specialClips.SafePlayClip(environmentClip, 0);
    }

    private void SessionDestroyed(ValdaroSession session, bool isRestart)
    {
      StopSfx();
    }

    private void GameUnpaused()
    {
      // During the tutorial, music is neither resumed here nor stopped on pause.
      if (!IsTutorial)
      {
        ResumeMusic();
      }

      FadeInSfx();
    }

    private void GamePaused(PausedData obj)
    {
      if (!IsTutorial)
      {
        StopMusic();
      }

      FadeOutSfx();
    }

    private void GameOver(ObjectiveFailedData obj)
    {
      PlayStinger("GameOver");
    }

    private void StageCompleted(StageCompletedData obj)
    {
      StopMusic();
      // Picks the next track in advance, so the following stage plays a different one.
      SelectDifferentStageMusic();
    }

    private void StageOutroCompleted(StageCompletedData obj)
    {
      StopMusic();
      StopSfx();
    }

    private void ObjectiveLoaded(ObjectiveLoadedData obj)
    {
      // Stops music when objective "1" loads, so ObjectiveStarted starts a fresh stage track.
      if (obj.Id == "1")
      {
        StopMusic();
      }
    }

    private void ObjectiveStarted(IObjectiveSession obj)
    {
      if (!IsTutorial)
      {
        // Starts the stage track only if nothing is playing, so music carries on across
        // objectives. In the tutorial the current clip is resumed instead.
        if (!_musicSource.isPlaying)
        {
          _musicClips.SafePlayClip(CurrentStageMusic, 0);
        }
      }
      else
      {
        if (!_musicSource.isPlaying)
        {
          _musicSource.Play();
        }
      }
    }

    private void ObjectiveCompleted(IObjectiveCompletedData data)
    {
    }

    private string SelectDifferentStageMusic()
    {
      var names = new[] {"InGameTwo", "InGameThree"};

      string name;

      // Rerolls until the pick differs from the current track. The first call accepts either name;
      // after that, with two names, it always switches to the other.
      do
      {
        name = names[Random.Range(0, names.Length)];
      } while (name == _currentStageMusic);

      _currentStageMusic = name;

      return _currentStageMusic;
    }

    /// <summary>
    /// This overload and the ExtendedAudioClip and pan overloads return null without playing when
    /// SFX are off, so callers must handle a null source.
    /// </summary>
    public AudioSource PlayClip(string clip)
    {
      return UseSfx ? _clips.SafePlayClip(clip, 0) : null;
    }
    
    public AudioSource PlayClipWithPan(string clip, float pan = 0)
    {
      return UseSfx ? _clips.SafePlayClip(clip, pan) : null;
    }

    public PlayClipTask PlayClip(string clip, float delay)
    {
      return new PlayClipTask(this, clip, delay);
    }

    public PlayClipTask PlayClip(string clip, float delay, float duration)
    {
      return new PlayClipTask(this, clip, delay, duration);
    }

    public AudioSource PlayClip(ExtendedAudioClip clip)
    {
      return UseSfx ? _clips.SafePlayClip(clip, 0) : null;
    }

    public AudioSource PlayClipWithPan(ExtendedAudioClip clip, float pan)
    {
      return UseSfx ? _clips.SafePlayClip(clip, pan) : null;
    }
    
    public AudioSource PlayStinger(string stinger)
    {
      // Music stops even when the stinger itself is suppressed.
      StopMusic();
      return UseStinger ? _stingerClips.SafePlayClip(stinger, 0) : null;
    }

    /// <summary>
    /// The delayed variants check settings when the delay ends, not when they are scheduled.
    /// </summary>
    public void PlayStinger(string stinger, float delay)
    {
      Delay(delay, () => PlayStinger(stinger));
    }

    public AudioSource PlayMusic(string music)
    {
      return UseMusic ? _musicClips.SafePlayClip(music, 0) : null;
    }

    public void PlayMusic(string music, float delay)
    {
      Delay(delay, () => PlayMusic(music));
    }
  }
}
