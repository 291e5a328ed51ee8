using System;
using UnityEngine;

namespace Valdaro.Visuals
{
    /// <summary>
    /// An audio clip with the name it is played by and how it is played.
    /// </summary>
    [Serializable]
    public class ExtendedAudioClip
    {
        public string Name;
        public AudioClip Clip;
        public float Volume = 1f;
        public bool Loop;
    }
}
