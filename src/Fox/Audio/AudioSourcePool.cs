/*
 * Keeps a growing list of AudioSources on one GameObject, hands out an idle one and creates a new
 * one when all are busy, so several sounds can overlap. New sources copy the first source's mixer
 * group. StopAll, SetMixerGroup and SetVolumeMultiplier act on every source, including ones
 * created later.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

namespace Fox.Helpers
{
    /// <summary>
    /// Hands out a source that is not playing, adding one to the root when all are busy.
    /// </summary>
    public class AudioSourcePool
    {
        private readonly GameObject _root;
        private readonly List<AudioSource> _sources;

        public AudioSourcePool(GameObject root, AudioSource[] sources)
        {
            _root = root;
            // Null entries are dropped here so the loops below need no checks.
            _sources = sources.Where(s => s != null).ToList();
        }

        public AudioSource GetSource()
        {
            var source = _sources.FirstOrDefault(s => !s.isPlaying);
            if (source == null)
            {
                // With three sources all playing, a fourth is added to the root and kept; the list
                // grows and never shrinks.
                source = _root.AddComponent<AudioSource>();
                if (_sources.Count > 0)
                {
                    source.outputAudioMixerGroup = _sources[0].outputAudioMixerGroup;
                }
                _sources.Add(source);
            }
            return source;
        }

        public void StopAll()
        {
            foreach (var source in _sources)
            {
                source.Stop();
            }
        }

        public void SetMixerGroup(AudioMixerGroup group)
        {
            foreach (var source in _sources)
            {
                source.outputAudioMixerGroup = group;
            }
        }

        /// <summary>
        /// Sets the volume of every source.
        /// </summary>
        public void SetVolumeMultiplier(float volume)
        {
            foreach (var source in _sources)
            {
                // Assigned directly, so a later play that sets the clip's own volume overrides it
                // for that source.
                source.volume = volume;
            }
        }
    }
}
