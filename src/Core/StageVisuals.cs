/*
 * Asset listing the prefabs a stage is built from: normal, dead-end and special platforms,
 * first-layer backgrounds with their end piece, and the menu background. Most lists are read-only;
 * the backgrounds and end piece can also be replaced.
 */
namespace Valdaro.Core
{
    using System.Collections.Generic;
    using JetBrains.Annotations;
    using UnityEngine;

    public class StageVisuals : ScriptableObject
    {
        [UsedImplicitly, SerializeField]
        List<GameObject> _normalPlatforms;
        [UsedImplicitly, SerializeField]
        List<GameObject> _deadEndPlatforms;
        [UsedImplicitly, SerializeField]
        List<GameObject> _specialPlatforms;
        [UsedImplicitly, SerializeField]
        List<GameObject> _firstLayerBackgrounds;
        [UsedImplicitly, SerializeField]
        GameObject _menuBackgroundPrefab;
        [UsedImplicitly, SerializeField]
        GameObject _firstLayerEndPiece;

        public GameObject MenuBackgroundPrefab => _menuBackgroundPrefab;

        public GameObject FirstLayerEndPiece { get { return _firstLayerEndPiece; } set { _firstLayerEndPiece = value; } }
        public List<GameObject> FirstLayerBackgrounds { get { return _firstLayerBackgrounds; } set { _firstLayerBackgrounds = value; } }

        public List<GameObject> NormalPlatforms => _normalPlatforms;

        public List<GameObject> DeadEndPlatforms => _deadEndPlatforms;

        public List<GameObject> SpecialPlatforms => _specialPlatforms;

        /// <summary>
        /// Scrolling needs at least two first-layer backgrounds; a single background or none
        /// reports false.
        /// </summary>
        public bool SupportsBackgroundScrolling => _firstLayerBackgrounds.Count > 1;
    }
}
