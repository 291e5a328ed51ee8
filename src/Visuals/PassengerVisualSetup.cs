/*
 * Serializable inspector record pairing a name with a prefab, both read-only at runtime.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Visuals
{
    [System.Serializable]
    public class PassengerVisualSetup
    {
        [UsedImplicitly, SerializeField] 
        private string _name;
        
        [UsedImplicitly, SerializeField]
        private GameObject _prefab;

        public GameObject Prefab => _prefab;

        public string Name => _name;
    }
}
