/*
 * Provides the lift catalogue: lift profiles, one shared set of movement curves and a per-id table
 * of default visual prefabs. Contents uses the runtime list once an external read has produced a
 * non-empty one. ReadItem then attaches a prefab to each profile by its id.
 */
using System.Collections.Generic;
using System.Linq;
using Fox.Helpers;
using Valdaro.User;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Core {
    public class LiftLibrary : GenericContentLibrary<LiftProfile, LiftConstants> {
        [UsedImplicitly][SerializeField] private GameObject _liftAttributesDisplayPrefab; 

        [UsedImplicitly][SerializeField] private List<LiftProfile> _lifts;
        [UsedImplicitly][SerializeField] private LiftMovement _curves;
        [UsedImplicitly][SerializeField] private List<PrefabSetup> _defaultVisuals;
        
        public GameObject LiftAttributesDisplayPrefab {
            get => _liftAttributesDisplayPrefab;
            set => _liftAttributesDisplayPrefab = value;
        }

        public List<PrefabSetup> DefaultVisuals {
            get => _defaultVisuals;
            set => _defaultVisuals = value;
        }


        public List<LiftProfile> Lifts => _lifts;

        public LiftMovement Curves {
            get => _curves;
            set => _curves = value;
        }
        
        /// <summary>
        /// Falls back to the inspector list _lifts when no external read happened, or when it left
        /// RuntimeContent null or empty.
        /// </summary>
        protected override List<LiftProfile> Contents =>
            HasReadExternal && RuntimeContent != null && RuntimeContent.Any()
                ? RuntimeContent
                : _lifts;
        /// <summary>
        /// Uses only the source's id; no value of the external item is read here.
        /// </summary>
        protected override void ReadItem(LiftProfile source, LiftProfile external) {
            source.Visual = GetVisualFor(source.Id);
        }

        /// <summary>
        /// Returns the prefab of the first entry whose Id matches, otherwise the first entry's
        /// prefab as a default. First throws InvalidOperationException when DefaultVisuals is
        /// empty.
        /// </summary>
        public GameObject GetVisualFor(string id) {
            var prefabSetup = DefaultVisuals.FirstOrDefault(l => l.Id == id) 
                              ?? DefaultVisuals.First();

            return prefabSetup.Prefab;
        }
        
        [System.Serializable]
        public class PrefabSetup
        {
            [LiftId]
            public string Id;
            public GameObject Prefab;
        }
    }
}
