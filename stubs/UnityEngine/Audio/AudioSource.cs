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
        [NonSerialized] private float _startTime;

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public float panStereo;
        public bool loop;
        public AudioMixerGroup outputAudioMixerGroup;

        public bool isPlaying => _playing && clip != null && (loop || (Time.time - _startTime) * Math.Abs(pitch) < clip.length);

        public void Play()
        {
            _playing = clip != null;
            _startTime = Time.time;
        }

        public void Stop()
        {
            _playing = false;
        }
    }

    /// <summary>A blank clip (the only kind here) has no samples: its length is 0.</summary>
    public class AudioClip : Object
    {
        public float length { get; private set; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }
}
