/*
 * Runs a scripted tutorial from steps set in the inspector. Init caches services, subscribes to
 * stage completion, passenger spawns and the HUD thrust button, enables the component and raises
 * TutorialStarted. Each spawned passenger whose objective id and number match any steps is stored
 * with them and watched. When it enters a step's state, that step queues animator parameter
 * changes and tutorial events on DOTween delayed calls. Update turns the first thrust press into
 * the riding animation, and StageCompleted removes every subscription, clears the stored steps and
 * disables the component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using Fox.UI;
using JetBrains.Annotations;
using Valdaro.Gameplay;
using Valdaro.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Valdaro.Services
{
    public class TutorialManager : Singleton<TutorialManager>, ITutorialManager
    {
        // used in inspector
        [System.Serializable]
        public class TutorialInfoStep
        {
            [UsedImplicitly] [SerializeField] private string _name;
            [UsedImplicitly] [SerializeField] private int _passengerNumber;
            [UsedImplicitly] [SerializeField] private PassengerState _state;
            [UsedImplicitly] [SerializeField] private List<TriggerAnimationData> _triggers;
            [UsedImplicitly] [SerializeField] private List<TutorialEventData> _tutorialEventTypes;
            [UsedImplicitly] [SerializeField] private string _objectiveId = "1";
            
            
            public string Name           => _name;
            public List<TriggerAnimationData> Triggers => _triggers;
            public List<TutorialEventData>  TutorialEventTypes  => _tutorialEventTypes;
            public int               PassengerNumber => _passengerNumber;
            public PassengerState    State           => _state;
            public string ObjectiveId => _objectiveId;
        }
        
        [UsedImplicitly]
        [SerializeField] private List<TutorialInfoStep> _infoSteps;

        public event Action TutorialStarted;
        public event Action ReadyForInput;
        public event Action DisableIntroCam;
        public event Action<bool> ShowButtonFx;
        public event Action PassengerReadyForDropoff;
        
        /// <summary>
        /// True only while the lift is moving into position, and false before Init sets _lift.
        /// </summary>
        public bool IsControllingScene
        {
            get
            {
                return _lift != null && _lift.IsMovingIntoPosition;
            }
        }

        //Dependencies
        private IGameManager _gameManager;
        private ValdaroScreenManager _screenManager;
        private ISoundManager _soundManager;
        private ILift _lift;
        private bool _didSteer;
        /// <summary>
        /// The most recently spawned passenger that matched any step; Update animates this one.
        /// </summary>
        private IPassenger _currentPassenger;
        private HUDPanel _hud;
        /// <summary>
        /// Matched steps per passenger. Its keys are exactly the passengers whose StateChanged is
        /// hooked, which is how StageCompleted finds them to unhook.
        /// </summary>
        private Dictionary<IPassenger, TutorialInfoStep[]> _activeInfos = new Dictionary<IPassenger, TutorialInfoStep[]>();

        /// <summary>
        /// Set by the HUD thrust event and consumed by the next Update. After that _firstMoveDone
        /// stays true, since nothing in this class clears it, so the riding switch happens once.
        /// </summary>
        private bool _userDidThrust;
        private bool _firstMoveDone;

        /// <summary>
        /// Must run before any spawn it should react to. Setting enabled lets Update run, and
        /// TutorialStarted fires here as well as from any TutorialStarted step event.
        /// </summary>
        public void Init(IGameManager manager)
        {
            _gameManager = manager;
            _screenManager = this.GetScreenManager();
            _soundManager = this.GetSoundManager();
            _hud = GetObject<HUDPanel>();
            _lift = manager.CurrentLift;
            
            manager.StageCompleted += StageCompleted;
            manager.PassengerSpawned += PassengerSpawned;
            _hud.ThrustUpButtonPressed += ThrustButtonPressed;
            
            enabled = true;
            
            TutorialStarted.SafeInvoke();
        }

        private void ThrustButtonPressed()
        {
            _userDidThrust = true;
        }

        private void StageCompleted(StageCompletedData obj)
        {
            _gameManager.StageCompleted -= StageCompleted;
            _gameManager.PassengerSpawned -= PassengerSpawned;
            _hud.ThrustUpButtonPressed -= ThrustButtonPressed;
            // Unhooks every tracked passenger before clearing the map, so no state handler stays
            // attached after the stage ends.
            foreach (var passenger in _activeInfos.Keys)
                passenger.StateChanged -= PassengerStateChanged;
            _activeInfos.Clear();
            enabled = false;
        }

        [UsedImplicitly] private void Update()
        {
            // Does nothing before a thrust, after the first move has been handled, or before Init.
            if (!_userDidThrust || _firstMoveDone || _gameManager == null)
                return;
            
            // Sets InTutorial to 2 and fires Riding on the current passenger, then tells listeners
            // it is ready for drop-off.
            _currentPassenger.Visual.Animator.SetInteger("InTutorial", 2);
            _currentPassenger.Visual.Animator.SetTrigger("Riding");
            
            PassengerReadyForDropoff.SafeInvoke();
            _firstMoveDone = true;
            _userDidThrust = false;
        }

        private void PassengerSpawned(PassengerSpawnedData passengerData)
        {
            // Steps must match both the current objective id and the spawn number. A passenger
            // with no match is neither stored nor watched.
            var forObjective = _infoSteps.Where(i => 
                i.ObjectiveId == passengerData.Session.CurrentObjective.Id &&
                i.PassengerNumber == passengerData.PassengerNumber).ToArray();
            
            
            if(!forObjective.Any())
                return;
            
            // Indexing replaces any earlier entry for the same passenger.
            _activeInfos[passengerData.Passenger] = forObjective;
            _currentPassenger = passengerData.Passenger;
            passengerData.Passenger.StateChanged += PassengerStateChanged;
        }

        private void PassengerStateChanged(IPassenger passenger, PassengerState newState, PassengerState oldState)
        {
            // Only hooked passengers reach here, so the lookup finds their steps. Steps whose
            // State differs from newState are skipped, and every matching step runs in list order.
            var steps = _activeInfos[passenger];
            
            foreach (var step in steps)
            {
                if (step.State != newState)
                    continue;

                if (step.Triggers.Count > 0)
                {
                    // Each trigger waits its own Delay. Int parameters take Value cast to int, so
                    // 2.7 sets 2.
                    foreach (var d in step.Triggers)
                    {
                        switch (d.Type)
                        {
                            case AnimationTriggerType.Trigger:
                            {
                                var data = d;
                            
                                DOVirtual.DelayedCall(d.Delay, () =>
                                {
                                    passenger.Visual.Animator.SetTrigger(data.Trigger);
                                });
                                
                                break;
                            }
                            case AnimationTriggerType.Bool:
                            {
                                var data = d;

                                DOVirtual.DelayedCall(d.Delay, () => { passenger.Visual.Animator.SetBool(data.Trigger, data.IsOn); });

                                break;
                            }
                            case AnimationTriggerType.Int:
                            {
                                var data = d;
                            
                                DOVirtual.DelayedCall(d.Delay, () =>
                                {
                                    passenger.Visual.Animator.SetInteger(data.Trigger, (int) data.Value);
                                });
                                
                                break;
                            }
                            case AnimationTriggerType.Float:
                            {
                                var data = d;
                            
                                DOVirtual.DelayedCall(d.Delay, () =>
                                {
                                    passenger.Visual.Animator.SetFloat(data.Trigger, data.Value);
                                });
                                break;
                            }
                        }
                    }                    
                }

                // Events with a Delay are queued through DOVirtual.DelayedCall. HighlightPlatform
                // and ResetPlatformColor act at once and do not read Delay.
                foreach (var tutorialEventData in step.TutorialEventTypes)
                {
                    switch (tutorialEventData.Type)
                    {
                        case TutorialEventType.TutorialStarted:
                        {
                            DOVirtual.DelayedCall(tutorialEventData.Delay, () =>
                            {
                                TutorialStarted.SafeInvoke();
                            });
                            break;
                        }
                        case TutorialEventType.ReadyForInput:
                        {
                            DOVirtual.DelayedCall(tutorialEventData.Delay, () =>
                            {
                                ReadyForInput.SafeInvoke();
                            });
                            break;
                        }
                        case TutorialEventType.ShowButtonFx:
                        {
                            DOVirtual.DelayedCall(tutorialEventData.Delay, () =>
                            {
                                ShowButtonFx.SafeInvoke(true);
                            });
                            break;
                        }
                        case TutorialEventType.HighlightPlatform:
                        {
                            // Highlights the highest platform of the passenger's profile; nothing
                            // happens when there is none.
                            var platform = _gameManager.StageSession.CurrentObjective.FindHighestPlatformOfColor(passenger.Profile);
                            if (platform != null)
                            {
                                platform.Visual.Highlight();
                            }
                            break;
                        }
                        case TutorialEventType.ResetPlatformColor:
                        {
                            var platform = _gameManager.StageSession.CurrentObjective.FindHighestPlatformOfColor(passenger.Profile);

                            // Recolours only when that platform differs from the passenger's own
                            // Platform, using a fixed 1 s delay.
                            if (platform != passenger.Platform)
                            {
                                platform.SetToColorWithDelay(passenger.Profile, 1.0f);
                            }

                            break;
                        }
                        case TutorialEventType.PlayHelloSound:
                        {
                            DOVirtual.DelayedCall(tutorialEventData.Delay, () =>
                            {
                                _soundManager.PlayClip("TutorialWave");
                            });
                            break;
                        }
                        case TutorialEventType.DisableIntroCam:
                        {
                            DOVirtual.DelayedCall(tutorialEventData.Delay, () =>
                            {
                                DisableIntroCam.SafeInvoke();
                            });
                            break;
                        }
                        case TutorialEventType.ShowTutorialPopup:
                        {
                            DOVirtual.DelayedCall(tutorialEventData.Delay, () =>
                            {
                                // The pause waits 0.5 s after the popup appears; closing the popup
                                // drops a pause still to come, unpauses and allows input again.
                                var pause = Delay(.5f, () => _gameManager.Pause());
                                var popup = _screenManager.ShowPopup<TutorialPopup>();
                                // The popup is given the current level number. When it closes,
                                // level 1 also gets the button FX.
                                popup.Init(_gameManager.StageSession.CurrentObjective.Objective.LevelNumber, () =>
                                {
                                    StopCoroutine(pause);
                                    _gameManager.UnPause();
                                    ReadyForInput.SafeInvoke();
                                    
                                    if (_gameManager.StageSession.CurrentObjective.Objective.LevelNumber == 1)
                                    {
                                        ShowButtonFx.SafeInvoke(true);
                                    }
                                });
                            });
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Type selects the Animator setter. Trigger uses only the name, Bool adds IsOn, and Int and
    /// Float use Value. Delay is the wait in seconds before the change is applied.
    /// </summary>
    [Serializable]
    public class TriggerAnimationData
    {
        [UsedImplicitly] [SerializeField] private string  _trigger;
        [UsedImplicitly] [SerializeField] private float   _delay;
        [UsedImplicitly] [SerializeField] private bool    _isOn;
        [UsedImplicitly] [SerializeField] private float   _value;
        [UsedImplicitly] [SerializeField] private AnimationTriggerType _type;
        
        public string Trigger => _trigger;
        public float  Delay   => _delay;
        public bool   IsOn    => _isOn;
        public float  Value   => _value;

        public AnimationTriggerType Type => _type;
    }

    /// <summary>
    /// The default type, None, matches no case in PassengerStateChanged, so an entry left at None
    /// does nothing.
    /// </summary>
    [Serializable]
    public class TutorialEventData
    {
        [UsedImplicitly] [SerializeField]
        private float _delay;
        [UsedImplicitly] [SerializeField]
        private TutorialEventType _type = TutorialEventType.None;

        public float Delay => _delay;
        public TutorialEventType Type => _type;
    }
}
