/*
 * Maps clip names to ExtendedAudioClip entries and plays them on an AudioSource supplied by the
 * provider set through Init. The name index is built lazily from the serialized list on first use,
 * and Add, ContainsKey, the Safe plays and enumeration all share that one dictionary. Init must
 * run before any play; until then every play returns null. Each successful play copies the clip's
 * sound, volume and loop flag onto the source, sets the pan and records the volume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Valdaro.Visuals;

namespace Fox.Helpers
{
    /// <summary>
    /// Named clips (serialized as a list) played on the sources given to Init. The Safe plays do
    /// nothing and return null for an unknown name or when no source is free.
    /// </summary>
    [Serializable]
    public class AudioClipDictionary : IEnumerable<KeyValuePair<string, ExtendedAudioClip>>
    {
        [SerializeField] private List<ExtendedAudioClip> _clips = new List<ExtendedAudioClip>();

        /// <summary>
        /// Built once, on first access, from _clips; entries added to _clips after that are not
        /// seen here.
        /// </summary>
        private Dictionary<string, ExtendedAudioClip> _byName;
        private Func<AudioSource> _getSource;

        /// <summary>
        /// The volume of the clip played last.
        /// </summary>
        public float LastSpecifiedVolume { get; private set; } = 1f;

        private Dictionary<string, ExtendedAudioClip> ByName
        {
            get
            {
                if (_byName == null)
                {
                    _byName = new Dictionary<string, ExtendedAudioClip>();
                    // A null serialized list gives an empty index instead of failing.
                    foreach (var clip in _clips ?? new List<ExtendedAudioClip>())
                    {
                        // The indexer overwrites, so with two clips named "Hit" the later one in
                        // the list wins.
                        _byName[clip.Name] = clip;
                    }
                }
                return _byName;
            }
        }

        public void Init(Func<AudioSource> getSource)
        {
            _getSource = getSource;
        }

        public void Init(AudioSource source)
        {
            // Every play reuses this one source, replacing whatever it was playing.
            _getSource = () => source;
        }

        public bool ContainsKey(string name)
        {
            return ByName.ContainsKey(name);
        }

        public void Add(string name, ExtendedAudioClip clip)
        {
            // Dictionary.Add throws when the name is already present, unlike the lazy build.
            ByName.Add(name, clip);
        }

        public AudioSource SafePlayClip(string name, float pan = 0)
        {
            return name != null && ByName.TryGetValue(name, out var clip) ? SafePlayClip(clip, pan) : null;
        }

        public AudioSource SafePlayClip(ExtendedAudioClip clip, float pan = 0)
        {
            // Null when Init has not been called.
            var source = _getSource?.Invoke();
            if (clip == null || source == null)
            {
                return null;
            }
            source.clip = clip.Clip;
            source.volume = clip.Volume;
            source.loop = clip.Loop;
            source.panStereo = pan;
            source.Play();
            // Recorded only after a successful play; a null return leaves the previous value.
            LastSpecifiedVolume = clip.Volume;
            return source;
        }

        public IEnumerator<KeyValuePair<string, ExtendedAudioClip>> GetEnumerator()
        {
            return ByName.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
