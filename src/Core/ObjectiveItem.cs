/*
 * Each instance is one delivery requirement. It names a passenger color id, a type id, or both,
 * with a Count and spawn settings: a minimum time before spawning, a cap on active instances, the
 * number of platforms generated, and optional fixed placements. Remaining counts the arrivers that
 * match whichever ids are set and subtracts them from Count, and IsFulfilled checks that result.
 * TotalWeight turns Count into weight units through the passenger library. Parse builds an item
 * from "count (platforms)" text. PlatformPlacement and its subclass carry the optional fixed
 * positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Valdaro.Gameplay;
using Newtonsoft.Json;
using UnityEngine;

namespace Valdaro.Core
{
    [Serializable]
    public class ObjectiveItem
    {
        [PassengerColorId]
        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField] private string _passengerColorId;
        [PassengerTypeId]
        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField] private string _passengerTypeId;
        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField] private int _count;
        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField] private List<PlatformPlacement> _fixedPlatformPlacements;
        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField] private List<PassengerPlatformPlacement> _fixedPassengerPlacements;
        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField] private float _minTimeBeforeSpawn;
        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField] private int _passengersGenerated = -1;
        /// <summary>
        /// Only values above zero act as a cap (see HasInstanceLimit), so the default -1, or 0,
        /// means an unlimited number of active instances.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField] private int _maxActiveInstances = -1;
        [JetBrains.Annotations.UsedImplicitly] 
        [SerializeField] private int _platformsGenerated = 1;

        /// <summary>
        /// Only the passenger placement list is created here; the platform placement list holds
        /// whatever deserialization or the setter gives it.
        /// </summary>
        public ObjectiveItem()
        {
            FixedPassengerPlacements = new List<PassengerPlatformPlacement>();
        }

        public float MinTimeBeforeSpawn
        {
            get => _minTimeBeforeSpawn;
            set => _minTimeBeforeSpawn = value;
        }

        public List<PassengerPlatformPlacement> FixedPassengerPlacements
        {
            get => _fixedPassengerPlacements;
            set => _fixedPassengerPlacements = value;
        }

        public List<PlatformPlacement> FixedPlatformPlacements
        {
            get => _fixedPlatformPlacements;
            set => _fixedPlatformPlacements = value;
        }

        public int MaxActiveInstances
        {
            get => _maxActiveInstances;
            set => _maxActiveInstances = value;
        }
        
        public int PlatformsGenerated
        {
            get => _platformsGenerated;
            set => _platformsGenerated = value;
        }
        
        public int PassengersGenerated
        {
            get => _passengersGenerated;
            set => _passengersGenerated = value;
        }
        
        public string PassengerTypeId
        {
            get => _passengerTypeId;
            set => _passengerTypeId = value;
        }
        
        public string PassengerColorId
        {
            get => _passengerColorId;
            set => _passengerColorId = value;
        }

        public int Count
        {
            get => _count;
            set => _count = value;
        }

        public bool HasInstanceLimit => _maxActiveInstances > 0;

        /// <summary>
        /// JsonIgnore keeps this derived key out of JSON output. If the color id is empty, the key
        /// still starts with the colon.
        /// </summary>
        [JsonIgnore]
        public string UniqueId
        {
            get
            {
                return $"{PassengerColorId}:{PassengerTypeId}";
            }
        }

        /// <summary>
        /// Count times the weight of the type, e.g. Count 3 with a weight-2 type gives 6.
        /// PassengerTypeId must name a type in the library: GetTypeById returns null for an unknown
        /// id, and reading Weight on null then throws.
        /// </summary>
        public int TotalWeight
        {
            get { return Count * ContentManager.Passengers.GetTypeById(PassengerTypeId).Weight; }
        }

        /// <summary>
        /// With both ids set, the tail is the same "count (platforms)" shape that Parse reads back,
        /// e.g. "3 (2)". With neither id set, the result is the color id as it is, which may be
        /// null or empty.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(PassengerTypeId) && !string.IsNullOrEmpty(PassengerColorId))
            {
                return $"{PassengerColorId}/{PassengerTypeId}: {Count} ({PlatformsGenerated})";
            }

            if (!string.IsNullOrEmpty(PassengerTypeId))
            {
                return PassengerTypeId;
            }

            return PassengerColorId;
        }

        public bool IsFulfilled(List<IPassenger> arrivers)
        {
            return Remaining(arrivers) <= 0;
        }

        /// <summary>
        /// The most specific filter applies. With both ids set, an arriver must match both. With
        /// one id set, any arriver matching it counts. With neither set, nothing is subtracted. The
        /// result can go negative, e.g. Count 2 with 3 matching arrivers gives -1, which
        /// IsFulfilled still treats as done.
        /// </summary>
        public int Remaining(List<IPassenger> arrivers)
        {
            if (!string.IsNullOrEmpty(PassengerTypeId) && !string.IsNullOrEmpty(PassengerColorId))
            {
                return Count - arrivers.Count(a => a.Profile.Id == PassengerColorId && a.Type.Id == PassengerTypeId);
            }

            if (!string.IsNullOrEmpty(PassengerTypeId))
            {
                return Count - arrivers.Count(a => a.Type.Id == PassengerTypeId);
            }

            if (!string.IsNullOrEmpty(PassengerColorId))
            {
                return Count - arrivers.Count(a => a.Profile.Id == PassengerColorId);
            }
            
            return Count;
        }

        /// <summary>
        /// The comparison is inclusive, so an elapsed time equal to the minimum counts as
        /// available. The default of 0 makes the item available from the start.
        /// </summary>
        public bool IsAvailable(float elapsedTime)
        {
            return elapsedTime >= _minTimeBeforeSpawn;
        }

        /// <summary>
        /// Reads text such as "3 (2)" as Count 3 with 2 platforms; "0 (1)" returns null. A non-number inside the
        /// parentheses makes int.Parse throw. Only the literal type id "Large" gets the
        /// one-instance cap.
        /// </summary>
        public static ObjectiveItem Parse(string value, string color, string type)
        {
            var item = new ObjectiveItem();
            // Regex.Match is not anchored, so the first match anywhere in the text is used. For
            // example, "x 12(3) y" yields Count 12 and 3 platforms. At most one whitespace
            // character may sit between the number and the parenthesis.
            var pattern = @"([0-9]+)\s?\(([^\)]*)\)";
            var match = Regex.Match(value, pattern);
            if (!match.Success || match.Groups.Count < 3)
            {
                return null;
            }
            // A digit run too long for int makes int.Parse throw OverflowException instead of
            // returning null.
            item.Count = int.Parse(match.Groups[1].Value);
            if (item.Count <= 0)
            {
                return null;
            }
            // The platform number is not range-checked, so values such as "(0)" or "(-1)" are
            // accepted as written.
            item.PlatformsGenerated = int.Parse(match.Groups[2].Value);
            item.PassengerColorId = color;
            item.PassengerTypeId = type;
            item.MaxActiveInstances = type == "Large" ? 1 : -1;

            return item;
        }
    }

    /// <summary>
    /// A fixed spot given by a level index and a side flag.
    /// </summary>
    [Serializable]
    public class PlatformPlacement
    {
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private int _level;
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private bool _isLeftSide;

        public int Level
        {
            get => _level;
            set => _level = value;
        }

        public bool IsLeftSide
        {
            get => _isLeftSide;
            set => _isLeftSide = value;
        }
    }

    /// <summary>
    /// Because it derives from PlatformPlacement, a passenger placement can be used wherever a
    /// platform placement is expected.
    /// </summary>
    [Serializable]
    public class PassengerPlatformPlacement : PlatformPlacement
    {
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private bool _useForAllPassengers;

        public bool UseForAllPassengers
        {
            get => _useForAllPassengers;
            set => _useForAllPassengers = value;
        }
    }
}
