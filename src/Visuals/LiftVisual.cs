/*
 * Presents a lift on screen: thruster particles and effect objects, the animator's Open state,
 * passenger seats, a row of capacity slots, the arrivers score label and the speed-change
 * particles. Setup stores the lift and stage session, creates one capacity slot per unit of
 * capacity and places the lift, so it must run before StartObjective, which reads the lift's
 * capacity to build seats. AssignVisualSeat puts passengers into seats and records them in
 * _seatMap, and UpdateLoad later fills or clears capacity slots and frees those seats, with score
 * and effects on unload. Disconnect and Revive hand seats and position from one lift to the next,
 * and PoolNow and ResumePooledObject save and restore the local transform.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using Fox.Helpers;
using Fox.UI;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using Valdaro.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.Visuals
{
    public class LiftVisual : PoolableFoxBase, ILiftVisual, IGameComponent
    {
        /// <summary>
        /// Local-space area that seat positions are spread across. The default is a half-unit cube
        /// centred on the pivot.
        /// </summary>
        [UsedImplicitly, SerializeField] private Bounds _floorBounds = new Bounds(Vector3.zero, Vector3.one / 2f);

        /// <summary>
        /// Number of seat markers drawn by the editor gizmos only. It does not affect seats at
        /// runtime.
        /// </summary>
        [UsedImplicitly, SerializeField] private int _seatsToVisualize = 8;
        /// <summary>
        /// Its world bounds give Bounds, Height and PivotCenterDiff, so these change as the lift
        /// moves.
        /// </summary>
        [UsedImplicitly, SerializeField] private Renderer _mainRenderer;
        [UsedImplicitly, SerializeField] private Renderer _renderer;
        [UsedImplicitly, SerializeField] private Animator _animator;

        /// <summary>
        /// Parent that instantiated capacity slots are placed under. Its own parent's RectTransform
        /// also positions the attribute display.
        /// </summary>
        [UsedImplicitly, SerializeField] private GameObject _capacityParent;
        [UsedImplicitly, SerializeField] private GameObject _capacitySlotPrefab;
        /// <summary>
        /// Holds the regular seats. It is emptied when seats are rebuilt and detached from the lift
        /// in Disconnect.
        /// </summary>
        [UsedImplicitly, SerializeField] private Transform _seatParent;
        /// <summary>
        /// StartThrusters and StopThrusters switch between these thruster and effect lists.
        /// </summary>
        [UsedImplicitly, SerializeField] private List<ParticleSystem> _upwardThrusters;
        [UsedImplicitly, SerializeField] private List<ParticleSystem> _downwardThrusters;
        [UsedImplicitly, SerializeField] private List<ParticleSystem> _idleThrusters;
        [UsedImplicitly, SerializeField] private List<GameObject> _upFX;
        [UsedImplicitly, SerializeField] private List<GameObject> _downFX;
        [UsedImplicitly, SerializeField] private List<GameObject> _idleFX;
        /// <summary>
        /// When set, SetupForMenu leaves Open false so the menu shows the moving animation.
        /// </summary>
        [UsedImplicitly, SerializeField] private bool _useMovingAnimationInMenu;
        
        [UsedImplicitly, SerializeField] private List<ParticleSystem> _dockingParticles;
        [UsedImplicitly, SerializeField] private List<ParticleSystem> _speedChangeParticles;
        /// <summary>
        /// When present, one unit of capacity is kept for a priority seat at this transform's local
        /// position, so regular seats number capacity minus one.
        /// </summary>
        [UsedImplicitly, SerializeField] private Transform _heroSeat;
        [UsedImplicitly, SerializeField] private Mesh _passengerMesh;
        [UsedImplicitly, SerializeField] private LayoutGroup _capacityGroup;
        [UsedImplicitly, SerializeField] private Image _moveUpArrow;
        [UsedImplicitly, SerializeField] private AudioSource _audioSource;
        [UsedImplicitly, SerializeField] private AudioClipDictionary _clips;
        [UsedImplicitly, SerializeField] private GameObject _perfectUnloadParticleFXPrefab;
        [UsedImplicitly, SerializeField] private TextMeshProUGUI _arriversScoreLabel;
        /// <summary>
        /// Keyed by arriver count. HandleArriverEffects clamps that count to 0 through 5 before the
        /// lookup.
        /// </summary>
        [UsedImplicitly, SerializeField] private IntToGameObjectDictionary _defaultUnloadVisuals;
        [UsedImplicitly, SerializeField] private IntToGameObjectDictionary _perfectUnloadVisuals;
        [UsedImplicitly, SerializeField] private Transform _unloadEffectRoot;
        [UsedImplicitly, SerializeField] private Transform _perfectUnloadEffectRoot;
        
        [UsedImplicitly, SerializeField] private LiftAttributeController _liftAttributes;
        [UsedImplicitly, SerializeField] private LiftSpecialEffects _liftSpecialEffects;
        
        private ILift _lift;

        /// <summary>
        /// Regular seats only. The priority seat is kept apart in _prioritySeat.
        /// </summary>
        private LiftSeat[] _seats;

        /// <summary>
        /// UpdateVisibleSlots keeps this list in availability-then-sibling order, and
        /// ClearCapacitySlot's Last lookups depend on that order.
        /// </summary>
        private List<CapacitySlot> _capacitySlots = new List<CapacitySlot>();

        private IGameManager _gamemanager;

        private ISoundManager _soundManager;

        private AudioSource _arrowAudioSource;

        /// <summary>
        /// Filled before any regular seat while it is free.
        /// </summary>
        private LiftSeat _prioritySeat;

        /// <summary>
        /// Local position and rotation saved by PoolNow and restored by ResumePooledObject.
        /// </summary>
        private Vector3 _position;

        private Quaternion _rotation;

        private IObjectiveSession _session;
        /// <summary>
        /// Passenger to seat, written by AssignVisualSeat so UpdateLoad can free the right seat
        /// when that passenger unloads.
        /// </summary>
        private Dictionary<IPassenger, LiftSeat> _seatMap = new Dictionary<IPassenger, LiftSeat>();

        /// <summary>
        /// Semi-transparent tints for the speed-change particles. The decreased colour is used only
        /// for multipliers below 1, so a multiplier of exactly 1 gets the increased colour.
        /// </summary>
        private Color _increasedSpeedColor = new Color(0f, 1f, 0f, 0.42f);
        private Color _decreasedSpeedColor = new Color(1f, 0.282f, 0f, 0.42f);
        private IStageSession _stageSession;

        private static class AnimationKeys
        {
            public const string Open = "Open";
            public const string Reveal = "Reveal";
        }
        
        public Bounds FloorBounds => _floorBounds;

        /// <summary>
        /// Vertical offset from the renderer's centre to the pivot. For example, a pivot at y 2 and
        /// a bounds centre at 2.5 give -0.5.
        /// </summary>
        public float PivotCenterDiff => transform.position.y - Bounds.center.y;
        
        public AudioSource AudioSource
        {
            get => _audioSource;
            set => _audioSource = value;
        }

        public AudioClipDictionary Clips => _clips;

        public Transform Transform => transform;
        public GameObject GameObject => gameObject;
        public float Height { get; private set; }
        public Bounds Bounds => _mainRenderer.bounds;
        /// <summary>
        /// Set by GetIntoPosition and cleared only when its move tween completes.
        /// </summary>
        public bool IsMovingIntoPosition { get; private set; }
        public LiftSpecialEffects LiftSpecialEffects => _liftSpecialEffects;

        public IntToGameObjectDictionary DefaultUnloadVisuals
        {
            get => _defaultUnloadVisuals;
            set => _defaultUnloadVisuals = value;
        }

        public IntToGameObjectDictionary PerfectUnloadVisuals
        {
            get => _perfectUnloadVisuals;
            set => _perfectUnloadVisuals = value;
        }

        /// <summary>
        /// Sets up the idle thruster state and the clip player, and subscribes to game over, which
        /// OnDestroy undoes. Prewarm on the speed particles is switched off here and switched on
        /// only in HandleSpeedChanges.
        /// </summary>
        [UsedImplicitly]
        private void Awake()
        {
            StopThrusters();
            _clips.Init(_audioSource);
            _soundManager = this.GetSoundManager();
            _gamemanager = this.GetGameManager();
            _gamemanager.GameOver += OnGameOver;
            foreach (ParticleSystem system in _speedChangeParticles)
            {
                ParticleSystem.MainModule main = system.main;
                main.prewarm = false;
            }
        }
        
        [UsedImplicitly]
        private void OnDestroy()
        {
            _gamemanager.GameOver -= OnGameOver;
        }

        /// <summary>
        /// Stops any lift clip still playing when the game ends.
        /// </summary>
        private void OnGameOver(ObjectiveFailedData obj)
        {
            _audioSource.Stop();
        }

        /// <summary>
        /// Picks the available slot with the lowest Availability, breaking ties by sibling order.
        /// If no slot is free, the passenger is logged and not shown, and the visible slots are not
        /// refreshed.
        /// </summary>
        private void FillCapacitySlot(IPassenger passenger)
        {
            CapacitySlot nextSlot = _capacitySlots.Where(s => s.IsAvailable).OrderBy(s => s.Availability).ThenBy(s => s.SiblingOrder).FirstOrDefault();
            
            if (nextSlot == null)
            {
                Debug.LogError($"Failed to find a free slot when loading. Tried to load a {passenger.Profile.Id} passenger with weight {passenger.Type.Weight}");
                return;
            }

            nextSlot.Load(passenger);
            UpdateVisibleSlots();
        }

        /// <summary>
        /// Shows every slot, then hides the tail of the sorted list. If the total ExtraWeight
        /// exceeds the slot count, slotsToShow is negative, Skip skips nothing, and every slot is
        /// hidden.
        /// </summary>
        private void UpdateVisibleSlots()
        {
            foreach (CapacitySlot slot in _capacitySlots)
            {
                slot.Show();
            }
            
            // Each unit of a slot's ExtraWeight hides one more slot. With 8 slots and a total
            // ExtraWeight of 2, the 6 lowest sorted slots stay shown and the last 2 are hidden.
            int requiredSlots = _capacitySlots.Sum(s => s.ExtraWeight);
            int slotsToShow = _capacitySlots.Count - requiredSlots;
            List<CapacitySlot> sortedSlots = _capacitySlots.OrderBy(s => s.Availability).ThenBy(s => s.SiblingOrder).ToList();
            
            foreach (CapacitySlot slot in sortedSlots.Skip(slotsToShow))
            {
                slot.Hide();
            }

            // Keeping the sorted order means later Last lookups see slots in availability order.
            _capacitySlots = sortedSlots;
        }

        /// <summary>
        /// For each passenger, unloads the last slot holding that passenger's profile and tells it
        /// whether it is also the last taken slot. Last throws if no slot is taken or none holds
        /// the profile, so each passenger passed here must have a loaded slot.
        /// </summary>
        private void ClearCapacitySlot(params IPassenger[] passengers)
        {
            foreach (IPassenger passenger in passengers)
            {
                CapacitySlot lastLoaded = _capacitySlots.Last(i => i.IsTaken);
                CapacitySlot lastSpecialPassenger = _capacitySlots.Last(s => s.IsLoadedWith(passenger.Profile));
                lastSpecialPassenger.Unload(lastLoaded == lastSpecialPassenger);
            }
            
            UpdateVisibleSlots();
        }

        /// <summary>
        /// Returns the lift to its idle look by stopping the directional thrusters, playing the
        /// idle ones and swapping the effect objects. Many event handlers call it, and calling it
        /// again leaves the same state.
        /// </summary>
        private void StopThrusters()
        {
            foreach (ParticleSystem particleSystem in _upwardThrusters)
            {
                if (particleSystem.isPlaying)
                {
                    particleSystem.Stop();
                }
            }
            
            foreach (ParticleSystem particleSystem in _downwardThrusters)
            {
                if (particleSystem.isPlaying)
                {
                    particleSystem.Stop();
                }
            }

            foreach (ParticleSystem system in _idleThrusters)
            {
                system.Play();
            }

            foreach (GameObject fx in _upFX)
            {
                fx.SetActive(false);
            }

            foreach (GameObject fx in _downFX)
            {
                fx.SetActive(false);
            }

            foreach (GameObject fx in _idleFX)
            {
                fx.SetActive(true);
            }
            
            // The Open flag is set only while the animator's object is active. The same guard
            // appears wherever Open is changed during play.
            if (_animator.gameObject.activeSelf)
            { 
                _animator.SetBool(AnimationKeys.Open, true);
            }
        }

        /// <summary>
        /// Starts the chosen direction's thrusters and effects and turns the idle ones off. The
        /// opposite direction's list is left as it is.
        /// </summary>
        private void StartThrusters(bool isUp)
        {
            List<ParticleSystem> particleSystems = isUp ? _upwardThrusters : _downwardThrusters;
            List<GameObject> fx = isUp ? _upFX : _downFX;

            foreach (ParticleSystem system in particleSystems)
            {
                if (!system.isPlaying) system.Play();
            }
            
            foreach (ParticleSystem system in _idleThrusters)
            {
                if (system.isPlaying)
                {
                    system.Stop();
                }
            }

            foreach (GameObject f in fx)
            {
                f.SetActive(true);
            }

            foreach (GameObject f in _idleFX)
            {
                f.SetActive(false);
            }
        }
        

        #region Seats
        
        /// <summary>
        /// Draws seat markers only in edit mode: the layout for _seatsToVisualize seats, then the
        /// hero seat in green if one is assigned.
        /// </summary>
        [UsedImplicitly]
        
        private void OnDrawGizmos()
        {
            if (Application.isPlaying)
                return;

            foreach (Vector3 seatPosition in GetSeatPositions(_seatsToVisualize))
            {
                Gizmos.DrawMesh(_passengerMesh, seatPosition + Position, Quaternion.LookRotation(Vector3.up), Vector3.one * 3.984912f);
            }

            if (_heroSeat == null)
            {
                return;
            }
            
            Gizmos.color = Color.green;
            Gizmos.DrawMesh(_passengerMesh, _heroSeat.position, Quaternion.LookRotation(Vector3.up), Vector3.one * 3.984912f);
        }

        /// <summary>
        /// Lays seats out in rows of up to four, spread along z from the floor's min to its max,
        /// each at the floor's centre height. For a capacity of 6 there are 2 rows with zGap equal
        /// to the full depth: the first row has 4 seats at 0, 1/3, 2/3 and 3/3 of the width, and
        /// the second has 2 at 1/4 and 3/4. A single row sits at min z, and a capacity of 0 gives
        /// an empty list.
        /// </summary>
        private List<Vector3> GetSeatPositions(int capacity)
        {
            int rows = Mathf.CeilToInt(capacity / 4f);
            List<Vector3> seatPositions = new List<Vector3>();
            float zGap = rows > 1 ? _floorBounds.size.z / (rows - 1) : 0;
            float zStart = _floorBounds.min.z;
            int remainingSeats = capacity;

            for (int i = 0; i < rows; i++)
            {
                int rowSeats = Mathf.Clamp(remainingSeats, 0, 4);
                remainingSeats -= rowSeats;
                // This default matters only for a single seat, where it is 0. Every other case
                // sets its own gap.
                float xGap = (rowSeats > 1 ? _floorBounds.size.x / 3f : 0);
                float xStart;

                switch (rowSeats)
                {
                    case 1:
                        // In play mode a lone seat lands randomly at 1/4 or 3/4 of the width. In
                        // edit mode it always lands at 1/4, so the gizmo stays still.
                        int index = Application.isPlaying && Random.value > 0.5f ? 3 : 1;
                        xStart = _floorBounds.min.x + (_floorBounds.size.x / 4f * index);
                        break;
                    case 2:
                        xGap = _floorBounds.size.x / 2f;
                        xStart = _floorBounds.min.x + _floorBounds.size.x / 4f;
                        break;
                    case 3:
                        // Three seats start at 1/5 of the width with a 1/3 gap, landing at about
                        // 0.2, 0.53 and 0.87 of the width.
                        xStart = _floorBounds.min.x + _floorBounds.size.x / 5f;
                        xGap = _floorBounds.size.x / 3f;
                        break;
                    default:
                        xStart = _floorBounds.min.x;
                        xGap = _floorBounds.size.x / 3f;
                        break;
                }

                for (int seat = 0; seat < rowSeats; seat++)
                {
                    seatPositions.Add(new Vector3(xStart + seat * xGap, _floorBounds.center.y, zStart + i * zGap));
                }
            }

            return seatPositions;
        }

        /// <summary>
        /// Rebuilds this lift's seats from seats handed over by Disconnect. A leading hero seat
        /// becomes the priority seat and is moved to the hero seat's local position. Other seats
        /// fill the new positions, taken seats first; any positions left over get new empty seats,
        /// and existing seats beyond the position count are not kept in _seats.
        /// </summary>
        private void SetupSeatsFromExisting(List<LiftSeat> existingSeats)
        {
            int capacity = _lift.Capacity;

            if (_heroSeat != null)
            {
                capacity--;
            }
            
            _seatParent.DestroyAllChildren();
            var seatPositions = GetSeatPositions(capacity);
            int seatNumber = 0;
            _seats = new LiftSeat[capacity];

            LiftSeat prioritySeat = existingSeats.FirstOrDefault();
            
            if (prioritySeat != null && prioritySeat.IsHeroSeat && _heroSeat != null)
            {
                _prioritySeat = prioritySeat;
                _prioritySeat.Reparent(_heroSeat.parent, _heroSeat.localPosition);
            }
            
            // Putting taken seats first means that, when there are fewer positions than handed
            // seats, the occupied ones keep a place.
            LiftSeat[] seats = existingSeats.Where(s => !s.IsHeroSeat).OrderByDescending(s => s.IsTaken).ToArray();
            
            foreach (Vector3 seatPosition in seatPositions)
            {
                if (seats.Length > seatNumber)
                {
                    _seats[seatNumber] = seats[seatNumber];
                    _seats[seatNumber].Reparent(_seatParent, seatPosition);
                }
                else
                {
                    _seats[seatNumber] = new LiftSeat(seatPosition, _seatParent);
                }

                seatNumber++;
            }
        }

        /// <summary>
        /// Grows the seat layout for a larger capacity while keeping existing seat objects. For
        /// example, with 5 seats and 7 regular positions, the 5 seats move to the first 5 positions
        /// and 2 new seats are created. Union compares by reference, so the new seats are simply
        /// appended.
        /// </summary>
        private void AddAdditionalSeats()
        {
            int capacity = _lift.Capacity;

            if (_heroSeat != null)
            {
                capacity--;
            }
            
            var seatPositions = GetSeatPositions(capacity);
            int seatNumber = 0;
            
            // The seats that already exist keep their objects and only move, and only positions
            // past this count get new seats.
            int existingSeatCount = _seats.Length;
            List<LiftSeat> seats = new List<LiftSeat>();

            foreach (Vector3 seatPosition in seatPositions)
            {
                if (seatNumber < existingSeatCount) // Re-assign existing
                {
                    _seats[seatNumber].Reparent(_seatParent, seatPosition);
                }
                else // Create new
                {
                    seats.Add(new LiftSeat(seatPosition, _seatParent));
                }

                seatNumber++;
            }
            
            _seats = _seats.Union(seats).ToArray();
        }

        #endregion
        
        #region Capacity
        
        /// <summary>
        /// Instantiates a slot under the capacity parent without keeping its world position, so it
        /// takes its local layout from the parent.
        /// </summary>
        private CapacitySlot CreateCapacitySlot()
        {
            var go = Instantiate(_capacitySlotPrefab);
            go.transform.SetParent(_capacityParent.transform, false);
            go.name = "CapacitySlot";

            return go.GetComponent<CapacitySlot>();
        }

        #endregion
        
        #region IGameComponent

        /// <summary>
        /// Unloads every capacity slot, passing true to each.
        /// </summary>
        private void ClearLoaded()
        {
            UpdateLoad(0, _lift.Capacity, null, 0);

            foreach (CapacitySlot capacitySlot in _capacitySlots)
            {
                capacitySlot.Unload(true);
            }
        }
        /// <summary>
        /// Starts an objective with a fresh set of seats: the old seat objects are destroyed,
        /// regular seats are created for capacity minus the hero seat, and a new priority seat is
        /// created at the hero seat's local position. Needs Setup to have run first, because it
        /// reads _lift.
        /// </summary>
        public void StartObjective(IObjectiveSession session)
        {
            int capacity = _lift.Capacity;

            if (_heroSeat != null)
            {
                capacity--;
            }
            
            _session = session;
            _seatParent.DestroyAllChildren(); // Clear existing
            _seats = GetSeatPositions(capacity).Select(p => new LiftSeat(p, _seatParent)).ToArray(); // Create new
            
            if (_heroSeat != null)
            {
                _prioritySeat = new LiftSeat(_heroSeat.localPosition, _seatParent, true);
            }
            
            ClearLoaded(); // Clear any leftover loads
        }

        public void Pause()
        {
        }

        public void Resume()
        {
        }

        /// <summary>
        /// Without transfer data the same lift continues. If its capacity grew, it adds the missing
        /// seats and one capacity slot per missing seat; for example, capacity 9 with a hero seat
        /// gives 8 regular seats, and with 6 existing that adds 2 of each. With transfer data it
        /// adopts the session's current objective, takes over the previous lift's seats and moves
        /// to that lift's position.
        /// </summary>
        public void Revive(IReviveData data)
        {
            if (data.LiftTransferData == null) // Underground continuation
            {
                // Recalculate capacity and seats
                int capacity = _lift.Capacity;

                if (_heroSeat != null)
                {
                    capacity--;
                }
                if (_seats.Length < capacity)
                {
                    var missingSeats = capacity - _seats.Length;
                    AddAdditionalSeats();
                    
                    for (int i = 0; i < missingSeats; i++)
                    {
                        _capacitySlots.Add(CreateCapacitySlot());
                    }
                }

                return;
            }
            
            // Casual revive
            _session = data.Session.CurrentObjective;
            SetupSeatsFromExisting(data.LiftTransferData.ExistingSeats);
            Transform.position = data.LiftTransferData.PreviousLiftPosition;
        }

        public void Restart()
        {
            StopThrusters();
        }
		
        public void FinishObjective(IObjectiveCompletedData data)
        {
            ClearLoaded();
            StopThrusters();
        }

        public void FinishStage(IStageCompletedData data)
        {
            ClearLoaded();
        }

        public void ObjectiveFailed(IObjectiveFailedData failedData)
        {
            StopThrusters();
        }

        /// <summary>
        /// The inner call resolves to Unity's static Destroy overload that takes an object, so it
        /// destroys the whole GameObject rather than calling this method again.
        /// </summary>
        public void Destroy()
        {
            Destroy(gameObject);
        }
        
        #endregion
        
        #region ILiftVisual

        /// <summary>
        /// Both arrow methods fade over half a second, and hiding also stops the arrow sound if one
        /// is set.
        /// </summary>
        public void ShowMoveUpArrow()
        {
            _moveUpArrow.DOFade(1f, 0.5f);
        }
        
        public void HideMoveUpArrow()
        {
            _moveUpArrow.DOFade(0f, 0.5f);

            if (_arrowAudioSource != null)
            {
                _arrowAudioSource.Stop();
            }
        }

        /// <summary>
        /// Creates one capacity slot per unit of capacity, including the hero seat's unit, caches
        /// Height from the renderer and builds the attribute display. Translate moves relative to
        /// the current position in local space, so a second call would stack the offset.
        /// </summary>
        public void Setup(ILift lift, IStageSession stageSession)
        {
            _stageSession = stageSession;
            _lift = lift;
            name = $"Lift ({lift.Profile.Id})";
            
            for (int i = 0; i < lift.Capacity; i++)
            {
                CapacitySlot capacitySlot = CreateCapacitySlot();
                _capacitySlots.Add(capacitySlot);
            }

            Height = _mainRenderer.bounds.size.y;
            
            
            SetupAttributeDisplay();

            Transform.Translate(0, stageSession.Stage.LiftVerticalStartPosition, 0);
        }

        /// <summary>
        /// Uses the assigned attribute display or instantiates one from the lifts content prefab.
        /// It is parented beside the score label, reset to unit scale and no rotation, placed 150
        /// units above the capacity panel's anchored y, and its first child is pushed to z -200
        /// before Setup runs on it.
        /// </summary>
        private void SetupAttributeDisplay()
        {
            if (_liftAttributes == null)
            {
                GameObject instance = Instantiate(ContentManager.Lifts.LiftAttributesDisplayPrefab);
                _liftAttributes = instance.GetComponent<LiftAttributeController>();
            }
            
            var attributesTransform = _liftAttributes.GetComponent<RectTransform>();
            attributesTransform.SetParent(_arriversScoreLabel.transform.parent);
            attributesTransform.localScale = Vector3.one;
            attributesTransform.localRotation = Quaternion.identity;
            
            var capacityRect = _capacityParent.transform.parent.GetComponent<RectTransform>();
            attributesTransform.anchoredPosition = new Vector3(0, capacityRect.anchoredPosition.y + 150, 0);
            
            attributesTransform.GetChild(0).localPosition = new Vector3(0f, 0f, -200f);
            
            _liftAttributes.Setup();
        }

        /// <summary>
        /// Sets Open for the menu and moves every renderer under the idle thrusters onto the
        /// _layerfxName sorting layer before playing them.
        /// </summary>
        public void SetupForMenu()
        {
            _animator.SetBool(AnimationKeys.Open, !_useMovingAnimationInMenu);
            
            foreach (ParticleSystem system in _idleThrusters)
            {
                var renderers = system.GetComponentsInChildren<Renderer>();

                foreach (Renderer r in renderers)
                {
                    r.sortingLayerName = _layerfxName;
                }
                
                system.Play();
            }
        }

        public void DeSelectInMenu()
        {
        }
        
        public void PlaySelectAnimation()
        {
            _animator.SetTrigger(AnimationKeys.Reveal);
        }

        /// <summary>
        /// With no change active, the speed particles stop and shrink to zero over half a second.
        /// Otherwise their scale is reset to one, which undoes that shrink, and they are tinted (a
        /// multiplier of 0.8 gives the decreased colour, 1.5 the increased one), prewarmed and
        /// played.
        /// </summary>
        public void HandleSpeedChanges(bool hasAnyChangeActive, float speedMultiplier)
        {
            _liftAttributes.HandleSpeedChanges(hasAnyChangeActive, speedMultiplier);

            if (!hasAnyChangeActive)
            {
                foreach (ParticleSystem system in _speedChangeParticles)
                {
                    system.Stop();
                    system.transform.DOScale(0f, 0.5f);
                }
                
                return;
            }

            Color color = speedMultiplier < 1 ? _decreasedSpeedColor : _increasedSpeedColor;
            
            foreach (ParticleSystem system in _speedChangeParticles)
            {
                system.transform.localScale = Vector3.one;
                ParticleSystem.MainModule main = system.main;
                main.startColor = color;
                main.prewarm = true;
                system.Play();
            }
        }

        #endregion

        /// <summary>
        /// Detaching the seat parent keeps the seats and their passengers in the scene apart from
        /// this lift. The priority seat goes first in the list because SetupSeatsFromExisting reads
        /// only the first entry as a possible hero seat. The lift position is stored for Revive.
        /// </summary>
        public void Disconnect(LiftTransferData data)
        {
            // Handover of things that need to continue after during transfer
            _seatParent.parent = null;

            List<LiftSeat> seats = new List<LiftSeat>();

            if (_prioritySeat != null)
            {
                seats.Add(_prioritySeat);
            }
            
            seats.AddRange(_seats);

            data.ExistingSeats = seats;
            data.PreviousLiftPosition = Transform.position;
        }

        private const string _layerfxName = "UIFX";

        /// <summary>
        /// Plays the thrust clip, starts the chosen thrusters and clears Open. The duration
        /// argument is not read in either thrust handler.
        /// </summary>
        public void HandleUpThrust(float duration)
        {
            _clips.SafePlayClip("ThrustUp");
            StartThrusters(true);

            if (_animator.gameObject.activeSelf)
            {
                _animator.SetBool(AnimationKeys.Open, false);
            }
        }
        
        public void HandleDownThrust(float duration)
        {
            _clips.SafePlayClip("ThrustUp");
            StartThrusters(false);
            
            if (_animator.gameObject.activeSelf)
            {
                _animator.SetBool(AnimationKeys.Open, false);
            }
        }

        /// <summary>
        /// A positive change fills one slot per passenger, and a load at or above capacity marks
        /// every slot full. Otherwise, with passengers given, their slots are cleared. Only a
        /// negative change with passengers goes on to free seats and show results. For example,
        /// with capacity 6, a change of -6 and 6 passengers, none confused, the unload is perfect
        /// and the 6 arrivers are clamped to 5 for the effect lookup. With a positive change,
        /// passengers must not be null.
        /// </summary>
        public void UpdateLoad(int load, int capacity, IPassenger[] passengers, int loadChange)
        {
            if (loadChange > 0)
            {
                // Add
                foreach (IPassenger passenger in passengers)
                {
                    FillCapacitySlot(passenger);
                }
                
                if (load >= capacity)
                {
                    foreach (CapacitySlot slot in _capacitySlots)
                    {
                        slot.IndicateFull();
                    }
                }

            }
            else if (passengers != null)
            {
                // Remove
                ClearCapacitySlot(passengers);
            }

            if (passengers == null || loadChange >= 0)
            {
                return;
            }

            foreach (IPassenger passenger in passengers)
            {
                if (_seatMap.ContainsKey(passenger))
                {
                    _seatMap[passenger].Unload();
                }
            }

            // Unload
            var validPassengers = passengers.Where(p => !p.IsConfused).ToArray();
            
            bool hasPositiveArrivers = validPassengers.Length > 0;
            // Requiring no confused passengers is the same as all of them being counted as valid
            // arrivers.
            bool isPerfectUnload = Mathf.Abs(loadChange) == _lift.Capacity && !passengers.Any(p => p.IsConfused);
            
            if (hasPositiveArrivers)
            {
                // Show score
                ShowArriversScore(validPassengers.Length, isPerfectUnload);
            }
            
            if (hasPositiveArrivers)
            {
                HandleArriverEffects(validPassengers.Length, isPerfectUnload);
            }
        }

        /// <summary>
        /// Clamps the count to 0 through 5 and returns early when the chosen dictionary has no
        /// entry for it. Otherwise it takes a pooled effect under the matching root and hands Delay
        /// the effect's Duration and a callback that returns it to the pool.
        /// </summary>
        private void HandleArriverEffects(int arriverCount, bool isPerfectUnload)
        {
            // Add visuals based on count
            IntToGameObjectDictionary visuals = isPerfectUnload ? _perfectUnloadVisuals : _defaultUnloadVisuals;
            arriverCount = Mathf.Clamp(arriverCount, 0, 5);
            
            if (!visuals.ContainsKey(arriverCount))
            {
                return;
            }

            Transform root = isPerfectUnload ? _perfectUnloadEffectRoot : _unloadEffectRoot;
            PassengerUnloadEffect effect = _stageSession.PoolHandler.GetInstance<PassengerUnloadEffect>(visuals[arriverCount].Object, root);
            Delay(effect.Duration, () => _stageSession.PoolHandler.AddInstanceToPool(effect));
        }

        /// <summary>
        /// The score comes from the stage session's arriver formula, and the label colour shows
        /// whether the unload was perfect.
        /// </summary>
        private void ShowArriversScore(int passengerCount, bool isPerfectUnload)
        {
            int score = _stageSession.CalcScoreForArrivers(passengerCount);
            LiftConstants constants = _stageSession.LiftConstants;
            _arriversScoreLabel.color = isPerfectUnload ? constants.PerfectUnloadTextColor : constants.DefaultUnloadTextColor;
            AnimateArriversScore(score);
        }
        
        /// <summary>
        /// The rest position is recorded only once, on the first animation. Later animations start
        /// while the label may still be moving, so reading it then would let it drift.
        /// </summary>
        private void ArriversScoreStoreDefaultLocation()
        {
            if (_arriversScoreDefaultLocationStored)
            {
                return;
            }
            
            _arriversScoreDefaultLocationStored = true;
            _arriversScoreDefaultLocation = _arriversScoreLabel.transform.localPosition;
        }

        /// <summary>
        /// Shows "+score", for example "+120". Over half a second the label grows from zero to full
        /// size, dips 60 units and fades in. Each part then reverses over one second: it shrinks to
        /// zero, rises back to the stored rest y and fades out.
        /// </summary>
        private void AnimateArriversScore(int score)
        {
            _arriversScoreLabel.alpha = 0f;
            _arriversScoreLabel.SetText("+" + score);
            ArriversScoreStoreDefaultLocation();
            _arriversScoreLabel.transform.localScale = Vector3.zero;
            _arriversScoreLabel.transform.DOScale(Vector3.one, 0.5f).OnComplete(() => { _arriversScoreLabel.transform.DOScale(0f, 1); });
            Vector3 startPos = _arriversScoreDefaultLocation;
            _arriversScoreLabel.transform.DOLocalMoveY(startPos.y - 60, 0.5f).SetEase(Ease.InOutSine).OnComplete(() => { _arriversScoreLabel.transform.DOLocalMoveY(startPos.y, 1f).SetEase(Ease.InOutSine); });
            _arriversScoreLabel.DOFade(1, 0.5f).OnComplete(() => { _arriversScoreLabel.DOFade(0, 1); });
        }

        private bool _arriversScoreDefaultLocationStored;
        private Vector3 _arriversScoreDefaultLocation;
        
        public void Move(float y)
        {
            transform.Translate(0, y, 0);
        }

        /// <summary>
        /// Move time scales with distance: factor is distance / 5, so a 10-unit move with a
        /// 1-second setup takes 2 seconds, and a zero distance gives a zero-length tween. Setting
        /// the parent keeps the world position. Thrusters start only when the lift is at least 0.05
        /// away.
        /// </summary>
        public void GetIntoPosition(TweenSetup tweenSetup, float targetY, Transform levelParent, float objectiveDelay)
        {
            _animator.SetBool(AnimationKeys.Open, true);
            float distance = Mathf.Abs(Transform.position.y - targetY);
            float factor = distance / 5f;
            IsMovingIntoPosition = true;
            float tDuration = tweenSetup.Duration;
            Ease tEase = tweenSetup.Ease;
            float tDelay = tweenSetup.Delay;
            
            Transform.parent = levelParent;

            if (Mathf.Abs(Transform.position.y - targetY) >= 0.05f)
            {
                StartThrusters(true);
            }
            
            Transform.DOMoveY(targetY, tDuration * factor).SetEase(tEase).SetDelay(tDelay + objectiveDelay).OnComplete(() =>
            {
                StopThrusters();
                IsMovingIntoPosition = false;
            });
            
            // Thrusters stop 0.45 s before the tween ends; the OnComplete call stops them again
            // either way.
            Delay(tDuration * factor + tDelay + objectiveDelay - 0.45f, StopThrusters);
        }

        /// <summary>
        /// Returns to idle, opens the animator and plays the docking bursts.
        /// </summary>
        public void HandleConfirmedDocking(ILevel level)
        {
            StopThrusters();
            if (_animator.gameObject.activeSelf)
            {
                _animator.SetBool(AnimationKeys.Open, true);
            }

            foreach (ParticleSystem system in _dockingParticles)
            {
                system.Play();
            }
        }

        public void HandleGravity(float duration)
        {
            _clips.SafePlayClip("Idle");
            StopThrusters();
        }

        /// <summary>
        /// Stops thrusters after the clip choice, so a docked lift always ends in the idle look.
        /// </summary>
        public void HandleDocking(float duration, ILevel level)
        {
            // The arrival clip is skipped within the first half second of an objective, so a lift
            // that starts docked stays silent (it may dock before StartObjective hands it the session).
            if (_session?.ElapsedTime > 0.5f)
            {
                _clips.SafePlayClip("Arrive");
            }
            else
            {
                // Stops any clip already playing instead of starting the arrival sound.
                _audioSource?.Stop();
            }
            
            StopThrusters();
        }

        public void PrepareForNewObjective()
        {
        }

        /// <summary>
        /// Fills the free priority seat first, otherwise a random free regular seat. Passengers
        /// heavier than 2 get a position offset by their visual's SeatOffset, but only when a hero
        /// seat exists; otherwise the seat gets null for the position. The mapping lets UpdateLoad
        /// free the seat later.
        /// </summary>
        public void AssignVisualSeat(IPassengerVisual visual, int currentLoad)
        {
            LiftSeat nextSeat;
            if (_prioritySeat != null && !_prioritySeat.IsTaken)
            {
                nextSeat = _prioritySeat;
            }
            else
            {
                LiftSeat[] availableSeats = _seats.Where(s => !s.IsTaken).ToArray();
                nextSeat = availableSeats.GetRandomElement();
            }

            Vector3? seatPosition = null;
            
            if (visual.Passenger.Type.Weight > 2 && _heroSeat != null)
            {
                seatPosition = nextSeat.Transform.localPosition + visual.SeatOffset;
            }
            
            nextSeat.Load(visual.Passenger, seatPosition);
            _seatMap[visual.Passenger] = nextSeat;
        }

        /// <summary>
        /// Fills one slot per passenger already aboard, with no full indication and no seat
        /// changes.
        /// </summary>
        public void UpdateLoad(int currentLoad, int capacity, IEnumerable<IPassenger> existingPassengers)
        {
            foreach (IPassenger p in existingPassengers)
            {
                FillCapacitySlot(p);
            }
        }

        public void ThrustDepleted()
        {
            StopThrusters();
        }

        /// <summary>
        /// Local position and rotation are saved before reparenting, so they are the values
        /// relative to the lift's parent at that moment, and the object is then deactivated under
        /// the pool root.
        /// </summary>
        public override void PoolNow(Transform poolRoot)
        {
            base.PoolNow(poolRoot);

            _position = transform.localPosition;
            _rotation = transform.localRotation;
            
            transform.parent = poolRoot;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Restores the saved local position and rotation relative to the current parent, resets
        /// scale to one and reactivates the object.
        /// </summary>
        public override void ResumePooledObject()
        {
            base.ResumePooledObject();

            transform.localPosition = _position;
            transform.localRotation = _rotation;

            transform.localScale = Vector3.one;
            
            gameObject.SetActive(true);
        }
    }
}
