/*
 * Serializable data for passenger enter animations. An AnimationSetup groups a name, the name of a
 * random-index parameter, an EnterAnimationState and a list of PassengerAnimationData entries.
 * Each entry holds an animation number, an enter curve, an EnterAnimationType defaulting to
 * ControlledByTween, a distance and a boarding delay. Only Name can be set from code; everything
 * else is read through getters.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Core
{
    [System.Serializable]
    public class AnimationSetup
    {
        [UsedImplicitly]
        [SerializeField] private string _name;
        
        [UsedImplicitly]
        [SerializeField] private string _randomIndexName;
        
        [UsedImplicitly]
        [SerializeField] private EnterAnimationState _animation;

        [UsedImplicitly]
        [SerializeField] private List<PassengerAnimationData> _animations;

        /// <summary>
        /// Starts with an empty list, so Animations is not null for setups created in code. Unity's
        /// serializer replaces it with saved data when one is loaded.
        /// </summary>
        public AnimationSetup()
        {
            _animations = new List<PassengerAnimationData>();
        }

        public string Name
        {
            get { return _name;}
            set { _name = value;}
        }

        public string RandomIndexName => _randomIndexName;
        public EnterAnimationState Animation => _animation;
        /// <summary>
        /// Returns the live list, so callers that add or remove entries change this setup itself.
        /// </summary>
        public List<PassengerAnimationData> Animations => _animations;
    }
    
    [System.Serializable]
    public class PassengerAnimationData
    {
        [UsedImplicitly]
        [SerializeField] private string _name;   
        
        [UsedImplicitly]
        [SerializeField] private int _animationNumber;
        
        [UsedImplicitly]
        [SerializeField] private AnimationCurve _currentEnterCurve;
        
        [UsedImplicitly]
        [SerializeField] private EnterAnimationType _type = EnterAnimationType.ControlledByTween;
        
        /// <summary>
        /// New entries start with a distance of 0.55 and a boarding delay of 0.95 until they are
        /// edited in the inspector.
        /// </summary>
        [UsedImplicitly]
        [SerializeField] private float _currentDistance = .55f;
        
        [UsedImplicitly]
        [SerializeField] private float _boardingDelay = .95f;


        public string Name => _name;
        public int AnimationNumber => _animationNumber;
        public float CurrentDistance => _currentDistance;
        public float BoardingDelay => _boardingDelay;
        public AnimationCurve CurrentCurve => _currentEnterCurve;
        public EnterAnimationType Type => _type;
    }
}
