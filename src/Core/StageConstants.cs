/*
 * Serializable stage-wide constants: the level height, kept in a Unity-serialized field behind a
 * read-write property.
 */
namespace Valdaro.Core
{
    using System;
    using JetBrains.Annotations;
    using UnityEngine;

    [Serializable]
    public class StageConstants
    {
        [UsedImplicitly, SerializeField]
        private float _levelHeight;

        public float LevelHeight { get { return _levelHeight; } set { _levelHeight = value; } }
    }
}
