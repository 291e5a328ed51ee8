/*
 * ScriptableObject asset holding a list of AnimationSetup entries. Name returns the asset's Unity
 * object name, and Setups returns the live list.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Core
{
    [System.Serializable]
    public class AnimationSetupLibrary : ScriptableObject
    {
        [UsedImplicitly]
        [SerializeField] private List<AnimationSetup> _setups;

        public AnimationSetupLibrary()
        {
            _setups = new List<AnimationSetup>();
        }   

        public List<AnimationSetup> Setups => _setups;
        public string Name => name;
    }
}
