/*
 * A ContentLibrary that holds serialized lists of passenger color profiles, types, visual
 * variations and prefabs, plus one PassengerConstants block. Types and colors are looked up by id
 * with a linear scan. PassengerProfile defines equality and hashing by BaseColor alone, so two
 * profiles with different ids but the same color are equal. NeutralPlatformColor is a fixed white
 * IColorProfile, and it is the only shown profile that reports IsNeutral as true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fox.Helpers;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Valdaro.Core
{
    public class PassengerLibrary : ContentLibrary
    {
        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField]
        [FormerlySerializedAs("_passengers")]
        private List<PassengerProfile> _passengerColors;
        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField]
        private List<PassengerType> _passengerTypes;
        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField] private List<PassengerVisuals> _passengerVisualVariations;
        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField] private PassengerConstants _constants;
        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField] private List<GameObject> _passengerPrefabs;

        public PassengerConstants Constants => _constants;
        public List<PassengerType> PassengerTypes => _passengerTypes;

        public List<PassengerVisuals> PassengerVisualVariations => _passengerVisualVariations;

        public List<PassengerProfile> PassengerColors => _passengerColors;

        public List<GameObject> PassengerPrefabs => _passengerPrefabs;

        /// <summary>
        /// The first match wins if ids repeat, and null is returned when no id matches.
        /// ObjectiveItem.TotalWeight reads Weight from this result without a check.
        /// </summary>
        public PassengerType GetTypeById(string id)
        {
            return _passengerTypes.FirstOrDefault(t => t.Id == id);
        }

        public PassengerProfile GetColorById(string id)
        {
            return _passengerColors.FirstOrDefault(t => t.Id == id);
        }
    }

    [Serializable]
    public class PassengerConstants
    {
        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField] private float _panicTime = 1.5f;
        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField] private float _exitSpeedMultiplier = 1.5f;
        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField] private float _walkSpeedReferenceValue = 0.7f;
        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField] private float _runSpeedReferenceValue = 0.9f;

        public float RunSpeedReferenceValue => _runSpeedReferenceValue;
        public float WalkSpeedReferenceValue => _walkSpeedReferenceValue;

        public float ExitSpeedMultiplier => _exitSpeedMultiplier;

        public float PanicTime => _panicTime;
    }

    [Serializable]
    public class PassengerProfile : IPassengerProfile, IColorProfile
    {
        public const string Blue = "Blue";
        public const string Green = "Green";
        public const string Yellow = "Yellow";
        public const string Orange = "Orange";
        public const string Red = "Red";
        public const string Purple = "Purple";

        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField] private string _id;
        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField] private Color _baseColor;
        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField] private int _patience;
        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField] private float _walkSpeed;
        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField] private float _runSpeed;
        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField] private float _depthOffset;
        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField] private Sprite _normalSprite;

        public Color BaseColor => _baseColor;

        public string Id => _id;

        public bool IsNeutral => false;

        public int Patience => _patience;

        public float WalkSpeed => _walkSpeed;

        public float RunSpeed => _runSpeed;

        public float DepthOffset => _depthOffset;

        public Sprite NormalSprite => _normalSprite;

        /// <summary>
        /// The "as" cast turns any object that is not an IColorProfile into null, so the result is
        /// false. A NeutralPlatformColor compares equal to a profile whose BaseColor is white.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals((IColorProfile) this, obj as IColorProfile);
        }

        /// <summary>
        /// Hashing by BaseColor keeps the hash consistent with color-based Equals, so equal
        /// profiles hash alike in dictionaries and sets.
        /// </summary>
        public override int GetHashCode()
        {
            return BaseColor.GetHashCode();
        }

        public override string ToString()
        {
            return Id;
        }

        /// <summary>
        /// Two nulls are equal, and exactly one null is unequal. Otherwise, the colors are compared
        /// component by component with Color.Equals, so even a tiny difference in one channel makes
        /// the profiles unequal.
        /// </summary>
        public bool Equals(IColorProfile x, IColorProfile y)
        {
            if (x == null && y != null)
            {
                return false;
            }

            if (y == null && x != null)
            {
                return false;
            }

            return x == null || x.BaseColor.Equals(y.BaseColor);
        }
    }
    
    /// <summary>
    /// Has no fields; every instance reports the same id and white. Equals is not overridden here,
    /// so comparing two instances directly uses reference equality.
    /// </summary>
    public class NeutralPlatformColor : IColorProfile
    {
        private const string NeutralId = "Neutral";

        public Color BaseColor => Color.white;

        public string Id => NeutralId;
        
        public bool IsNeutral => true;
    }
}
