/*
 * Serializable data record, filled in through the Unity inspector, that groups an enter animation
 * state with a name, a random-index name, a list of integer types and passenger animation data;
 * only Types can be reassigned after load.
 */
using System.Collections.Generic;
using Valdaro.Core;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Visuals
{
    [System.Serializable]
    public class EnterState
    {
        [UsedImplicitly, SerializeField] 
        private string _name;
        
        [UsedImplicitly, SerializeField] 
        private string _randomIndexName;
        
        [UsedImplicitly, SerializeField]
        private EnterAnimationState _animation;
        
        [UsedImplicitly, SerializeField]
        private List<int> _types;
        
        [UsedImplicitly, SerializeField]
        private List<PassengerAnimationData> _data;

        public string Name => _name;

        public string RandomIndexName => _randomIndexName;

        public EnterAnimationState Animation => _animation;

        /// <summary>
        /// The setter swaps the whole list reference rather than copying its items.
        /// </summary>
        public List<int> Types
        {
            get => _types;
            set => _types = value;
        }

        public List<PassengerAnimationData> Data => _data;
    }
}
