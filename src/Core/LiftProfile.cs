/*
 * Describes one lift type: identity, display text, capacity and speed stats with their caps,
 * unlock level, price tier and visual prefab. LiftLibrary fills Visual from the id. ReadValues
 * overwrites the stats, caps and text from an externally loaded copy, leaving id, order, unlock
 * level, price tier and visual untouched.
 */
using JetBrains.Annotations;
using Fox.Extensions;
using Fox.Helpers;
using Valdaro.Services;
using Newtonsoft.Json;
using UnityEngine;

namespace Valdaro.Core {
    [System.Serializable]
    public class LiftProfile : ILiftProfile, IUpdateable<LiftProfile> {
        [UsedImplicitly] [SerializeField] private string _name;
        [UsedImplicitly] [SerializeField] private string _id;
        [UsedImplicitly] [SerializeField] private string _description;
        [UsedImplicitly] [SerializeField] private int _capacity;
        [UsedImplicitly] [SerializeField] private int _speed;

        [UsedImplicitly] [SerializeField] private int _availableFromLevel = 0;
        [UsedImplicitly] [SerializeField] private GameObject _visual;
         
        [UsedImplicitly] [SerializeField] private int _order = 0;
        [UsedImplicitly] [SerializeField] private PriceTier _priceTier;
        [UsedImplicitly] [SerializeField] private int _acceleration = 1;
        [UsedImplicitly] [SerializeField] private int _decceleration = 1;
        [UsedImplicitly] [SerializeField] private int _maxCapacity = 10;
        [UsedImplicitly] [SerializeField] private int _maxSpeed = 10;

        public int MaxCapacity {
            get => _maxCapacity;
            set => _maxCapacity = value;
        }

        public int MaxSpeed {
            get => _maxSpeed;
            set => _maxSpeed = value;
        }

        public int Order {
            get => _order;
            set => _order = value;
        }

        public string Description {
            get => _description;
            set => _description = value;
        }

        public string SafeName => Name.ToPascalCase();

        /// <summary>
        /// Falls back to the id when _name.HasValue() is false, so SafeName and ToString fall back
        /// to the id as well.
        /// </summary>
        public string Name { 
            get => _name.HasValue() 
                ? _name 
                : _id; 
            set => _name = value; 
        }

        public int AvailableFromLevel {
            get => _availableFromLevel;
            set => _availableFromLevel = value;
        }

        /// <summary>
        /// Excluded from Newtonsoft.Json serialization; LiftLibrary assigns it from its visual
        /// table instead.
        /// </summary>
        [JsonIgnore]
        public GameObject Visual {
            get => _visual;
            set => _visual = value;
        }

        public string Id {
            get => _id; 
            set => _id = value;
        }

        /// <summary>
        /// Pads the id to at least two characters: id "3" gives "Lift03", while "12" stays
        /// "Lift12". A null id throws.
        /// </summary>
        public string ReadableId => "Lift" + Id.PadLeft(2, '0');

        public int Capacity {
            get => _capacity; 
            set => _capacity = value;
        }

        public int Speed {
            get => _speed; 
            set => _speed = value;
        }

        public int Acceleration {
            get => _acceleration; 
            set => _acceleration = value;
        }

        public int Decceleration {
            get => _decceleration; 
            set => _decceleration = value;
        }

        public PriceTier PriceTier {
            get => _priceTier;
            set => _priceTier = value;
        }


        public override string ToString() {
            return Name;
        }

        /// <summary>
        /// Reads externalLift.Name rather than its field, so an external lift without a name writes
        /// its id into _name.
        /// </summary>
        public void ReadValues(LiftProfile externalLift) {
            _capacity = externalLift.Capacity;
            _speed = externalLift.Speed;
            _acceleration = externalLift.Acceleration;
            _decceleration = externalLift.Decceleration;

            _name = externalLift.Name;
            _description = externalLift.Description;
            _maxCapacity = externalLift.MaxCapacity;
            _maxSpeed = externalLift.MaxSpeed;
        }

        /// <summary>
        /// Shallow copy: the clone shares reference-typed fields such as the Visual prefab with the
        /// original.
        /// </summary>
        public LiftProfile Clone()
        {
            return (LiftProfile) MemberwiseClone();
        }
    }
}
