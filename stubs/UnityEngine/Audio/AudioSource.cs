// Stand-in for the Unity engine: AudioSource, AudioClip and AudioListener. No sound is made: a source keeps
// its settings and plays its clip on the game clock (Time.time, times the pitch) until the clip's length has
// passed, or until stopped when looping.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        [NonSerialized] private bool _playing;
        [NonSerialized] private bool _paused;
        [NonSerialized] private float _startTime;
        [NonSerialized] private float _pausedPosition;

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public float panStereo;
        public bool loop;
        public bool mute;
        public AudioMixerGroup outputAudioMixerGroup;

        /// <summary>The play position in seconds (wrapped when looping).</summary>
        public float time
        {
            get
            {
                if (!_playing || clip == null)
                {
                    return 0f;
                }
                var position = _paused ? _pausedPosition : (Time.time - _startTime) * Math.Abs(pitch);
                return loop && clip.length > 0f ? position % clip.length : Math.Min(position, clip.length);
            }
        }

        public bool isPlaying
        {
            get
            {
                if (!_playing || _paused || clip == null)
                {
                    return false;
                }
                return loop || (Time.time - _startTime) * Math.Abs(pitch) < clip.length;
            }
        }

        public void Play()
        {
            _playing = clip != null;
            _paused = false;
            _startTime = Time.time;
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
        }

        public void Pause()
        {
            if (isPlaying)
            {
                _pausedPosition = (Time.time - _startTime) * Math.Abs(pitch);
                _paused = true;
            }
        }

        public void UnPause()
        {
            if (_paused)
            {
                _paused = false;
                _startTime = Time.time - _pausedPosition / Math.Max(Math.Abs(pitch), 1e-6f);
            }
        }
    }

    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public int channels { get; private set; }
        public float length => frequency > 0 ? (float) samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }
}
