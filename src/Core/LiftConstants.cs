/*
 * Holds Unity-serialized lift tuning: movement numbers, docking and boarding values, screen
 * limits, default lift stats and two per-level upgrade cost tables. It also turns a lift's current
 * total plus an upgrade count into a price. Values are exposed as properties, and many of them are
 * writable so other code can override them at runtime. The two cost methods read the cost arrays
 * by index and do not use the level caps.
 */
using System;
using Valdaro.User;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Core {
    [Serializable]
    public class LiftConstants {
        [UsedImplicitly] [SerializeField] private Color _perfectUnloadTextColor;
        [UsedImplicitly] [SerializeField] private Color _defaultUnloadTextColor;
        
        [UsedImplicitly] [SerializeField] private float _dockingDistance = 0.15f;
        [SerializeField] private float _maxSpeed = 0.5f;
        [SerializeField] private float _accelerationMaxTime = 1f;
        [SerializeField] private float _deccelerationMaxTime = 1f;
        [SerializeField] private float _gravity = 0.2f;
        [SerializeField] private float _maxGravity = 0.9f;
        [SerializeField] private float _maxSpeedForDocking = 1;
        [UsedImplicitly] [SerializeField] private float _boardingInterval = 0.5f;

        /// <summary>
        /// Indexed by the level an upgrade reaches, not by the number of upgrades bought. The
        /// default table has 11 entries, indices 0 to 10, and the first three cost nothing.
        /// </summary>
        [UsedImplicitly] [SerializeField] private int[] _costPerSpeedUpgrade = {
            0, 0, 0, 40, 80, 120, 320, 640, 1280, 2560 , 5120
        };

        [UsedImplicitly] [SerializeField] private int[] _costPerCapacityUpgrade = {
            0, 0, 0, 40, 80, 120, 320, 640, 1280, 2560, 5120
        };

        /// <summary>
        /// Level caps; nothing in this class checks them against the cost table lengths.
        /// </summary>
        [UsedImplicitly] [SerializeField] private int _maxSpeedLevel = 10;
        [UsedImplicitly] [SerializeField] private int _maxCapacityLevel = 10;


        [UsedImplicitly] [SerializeField] private float _defaultLiftUpperLimit = -0.5f;
        [UsedImplicitly] [SerializeField] private float _defaultLiftLowerMargin = 0.1f;
        [UsedImplicitly] [SerializeField] private float _limitSpeedMultiplier = 3f;
        [UsedImplicitly] [SerializeField] private float _limitSpeedRefDistance = 0.5f;


        [UsedImplicitly] [SerializeField] private int _defaultLiftCapacity = 3;
        [UsedImplicitly] [SerializeField] private int _defaultLiftSpeed = 3;

        public Color PerfectUnloadTextColor => _perfectUnloadTextColor;
        public Color DefaultUnloadTextColor => _defaultUnloadTextColor;

        
        public int DefaultLiftCapacity => _defaultLiftCapacity;
        /// <summary>
        /// Writable, unlike DefaultLiftCapacity above, which is read-only.
        /// </summary>
        public int DefaultLiftSpeed {
            get => _defaultLiftSpeed;
            set => _defaultLiftSpeed = value;
        }
        public float DockingDistance => _dockingDistance;
        public float LimitSpeedRefDistance => _limitSpeedRefDistance;
        public float LimitSpeedMultiplier => _limitSpeedMultiplier;
        public float DefaultLiftLowerMargin => _defaultLiftLowerMargin;
        public float DefaultLiftUpperLimit => _defaultLiftUpperLimit;
        public int MaxCapacityLevel => _maxCapacityLevel;
        public int MaxSpeedLevel => _maxSpeedLevel;
        public float BoardingInterval
        {
            get => _boardingInterval;
            set => _boardingInterval = value;
        }

        public float MaxSpeedForDocking
        {
            get => _maxSpeedForDocking;
            set => _maxSpeedForDocking = value;
        }

        public float MaxSpeed {
            get => _maxSpeed;
            set => _maxSpeed = value;
        }

        public float AccelerationMaxTime {
            get => _accelerationMaxTime;
            set => _accelerationMaxTime = value;
        }

        public float DeccelerationMaxTime {
            get => _deccelerationMaxTime;
            set => _deccelerationMaxTime = value;
        }

        public float Gravity {
            get => _gravity;
            set => _gravity = value;
        }

        public float MaxGravity {
            get => _maxGravity;
            set => _maxGravity = value;
        }

        public int[] CostPerSpeedUpgrade {
            get => _costPerSpeedUpgrade;
            set => _costPerSpeedUpgrade = value;
        }

        public int[] CostPerCapacityUpgrade {
            get => _costPerCapacityUpgrade;
            set => _costPerCapacityUpgrade = value;
        }

        /// <summary>
        /// Prices only the level reached: with TotalCapacity 3 and upgrade 1 the index is 4, giving
        /// 80 from the default table. Upgrade 2 returns the price of level 5 alone (120), not the
        /// sum of levels 4 and 5. A zero or negative upgrade returns 0 without touching the lift,
        /// and an index past the array end throws IndexOutOfRangeException.
        /// </summary>
        public int GetCapacityUpgradeCost(UserLift currentLift, int upgrade = 1) {
            if (upgrade <= 0) {
                return 0;
            }

            var level = currentLift.TotalCapacity + upgrade;
            return CostPerCapacityUpgrade[level];
        }

        /// <summary>
        /// Same rule on TotalSpeed and the speed table: TotalSpeed 5 plus one upgrade reads index
        /// 6, which is 320 by default.
        /// </summary>
        public int GetSpeedUpgradeCost(UserLift currentLift, int upgrade = 1) {
            if (upgrade <= 0) {
                return 0;
            }

            var level = currentLift.TotalSpeed + upgrade;
            return CostPerSpeedUpgrade[level];
        }

    }
}
