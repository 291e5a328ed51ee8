/*
 * Drives a UI slot in a capacity bar that shows a loaded passenger's color and animates its layout
 * width to the passenger's weight with DOTween. A private State enum tracks Load, Unload, Hide and
 * Show, and the GameObject name is changed alongside it for ToString. Tween OnComplete callbacks,
 * namely Reset, MakeAvailable and Hide's lambda, finish each transition. KillAnimations cancels
 * running group, glare and layout tweens before a new transition starts. Widths come from the
 * serialized _slotSetups list, matched by unit count.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fox;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using static DG.Tweening.Ease;
using static Fox.Extensions.UIExtensions;

namespace Valdaro.UI {
    public class CapacitySlot : FoxBase {
        
        [UsedImplicitly]
        [SerializeField] private Image _colorImage = default;
        
        [UsedImplicitly]
        [SerializeField] private LayoutElement _layoutElement = default;
        
        [UsedImplicitly]
        [SerializeField] private List<CapacitySlotSetup> _slotSetups = default;

        [UsedImplicitly]
        [SerializeField] private CanvasGroup _group = default;
        
        [UsedImplicitly]
        [SerializeField] private Image _glare = default;

        private float _defaultWidth;
        private CapacitySlot.State _state;
        private const float AnimationDuration = 0.3f;
        private const string DefaultName = "Vacant";
        private const string HiddenName = "Hidden";

        private IPassenger _loadedPassenger;

        /// <summary>
        /// Maps state to a number: Available 0, Showing 1, Loaded -1, and 10 for Unloading, Hiding
        /// and Hidden.
        /// </summary>
        public int Availability {
            get { 
                switch( _state) {
                    case CapacitySlot.State.Available : return 0;
                    case CapacitySlot.State.Showing : return 1;
                    case CapacitySlot.State.Loaded : return -1;
                    default : return 10;
                }
            }
        }

        public bool IsAvailable => _loadedPassenger == null;
        public bool IsTaken => _loadedPassenger != null;
        /// <summary>
        /// Weight above one, never negative: an empty slot gives 0 and a weight of 3 gives 2.
        /// </summary>
        public int ExtraWeight => Mathf.Clamp( CurrentLoad - 1, 0, int.MaxValue);
        public int SiblingOrder => transform.GetSiblingIndex();

        public int CurrentLoad {
            get {
                return _loadedPassenger != null ? _loadedPassenger.Type.Weight : 0;
            }
        }

        [UsedImplicitly]
        void Start () {
            // Caches the inspector width so Show can restore it after Hide has shrunk the element
            // to zero.
            _defaultWidth = _layoutElement.preferredWidth;
            _colorImage.SetAlpha( 0f);
            if( IsAvailable) {
                name = DefaultName;
            }
        }

        public override string ToString () { return $"{name}: {_state} ({SiblingOrder})"; }

        /// <summary>
        /// Load does not check state. It overwrites any previous passenger, renames the object to
        /// the profile id, fades to the profile's base color, and resizes to the passenger's
        /// weight.
        /// </summary>
        public void Load ( IPassenger passenger) {
            
            KillAnimations();

            var profile = passenger.Profile;

            transform.name = passenger.Profile.Id;
            _state = CapacitySlot.State.Loaded;
            _loadedPassenger = passenger;
            _colorImage.DOKill();
            _colorImage.DOColor( profile.BaseColor, AnimationDuration);
            _group.DOFade( 1f, AnimationDuration);
            _glare.DOFade( 1f, 0.1f);
            
            // SetCapacityUnits uses LINQ First, so a weight with no matching entry in _slotSetups
            // throws InvalidOperationException.
            SetCapacityUnits( passenger.Type.Weight);
        }

        public void Unload ( bool isLastLoadedUnit) {
            // The color fade-out runs even on an empty slot; only the remaining steps are skipped
            // when CurrentLoad is 0.
            _colorImage.DOKill();
            _colorImage.DOFade( 0f, AnimationDuration);

            if( CurrentLoad == 0 ) {
                return;
            }

            name = DefaultName;
            _state = CapacitySlot.State.Unloading;

            // A last unit of weight 1 keeps its width and becomes Available at once, with no
            // shrink and no group or glare fade. Heavier or non-last units shrink to the 0-unit
            // size, after which Reset runs.
            if( isLastLoadedUnit && CurrentLoad < 2) {
                MakeAvailable();
                return;
            }

            // The passenger is cleared before the shrink, so IsAvailable is already true while the
            // state stays Unloading until MakeAvailable runs.
            _loadedPassenger = null;

            // Requires a 0-unit entry in _slotSetups.
            SetCapacityUnits( 0)
                .OnComplete( Reset);

            _glare.DOFade( 0f, 0.1f);
            _group.DOFade( 0f, 0.15f);
        }

        public void IndicateFull () {
            transform.DOPunchScale( punch: 0.25f * Vector3.one, duration: 0.45f, vibrato: 10)
                .SetDelay( 0.5f).SetEase( OutBack);
        }

        /// <summary>
        /// Uses the same punch as IndicateFull: a 25% scale punch over 0.45 s after a 0.5 s delay.
        /// </summary>
        public void IndicatePerfectUnload () {
            transform.DOPunchScale( punch: 0.25f * Vector3.one, duration: 0.45f, vibrato: 10)
                .SetDelay( 0.5f).SetEase( OutBack);
        }

        public void Hide () {
            KillAnimations();
            
            _state = CapacitySlot.State.Hiding;
            name = HiddenName;
            
            _group.DOFade( 0f, 0.15f);
            _glare.DOFade( 0f, 0.1f);
            
            // The completion callback that marks the slot Hidden and moves it last runs only if
            // the tween ends. Show accepts Hiding and calls KillAnimations, which stops this tween
            // before the callback fires.
            _layoutElement.DOPreferredSize( new Vector2( 0f, _layoutElement.preferredHeight), AnimationDuration)
                .OnComplete( () => {
                    _state = CapacitySlot.State.Hidden;
                    transform.SetAsLastSibling();
                });
        }

        private void KillAnimations () {
            _group.DOKill();
            _glare.DOKill();
            _layoutElement.DOKill();
        }

        public void Show () {
            // Only a hidden or hiding slot can be shown; any other state returns with nothing
            // changed.
            if( _state != CapacitySlot.State.Hidden && _state != CapacitySlot.State.Hiding) {
                return;
            }
            
            KillAnimations();
            
            name = DefaultName;
            _state = CapacitySlot.State.Showing;
            
            _group.DOFade( 1f, AnimationDuration)
                .OnComplete( MakeAvailable);
            _glare.DOFade( 1f, 0.1f);
            _layoutElement.DOPreferredSize( new Vector2( _defaultWidth, _layoutElement.preferredHeight), AnimationDuration);
        }

        /// <summary>
        /// Last step of Show, Reset and the last-unit path of Unload. It clears the passenger so
        /// IsAvailable reads true.
        /// </summary>
        private void MakeAvailable () {
            _state = CapacitySlot.State.Available;
            _loadedPassenger = null;
        }

        private DG.Tweening.Tweener SetCapacityUnits ( int units) {
            
            var setup = _slotSetups.First( s => s.Units == units);
            var size = new Vector2( setup.Size, _layoutElement.preferredHeight);
            return _layoutElement.DOPreferredSize( size, AnimationDuration);
        }

        /// <summary>
        /// Called when the shrink-to-zero tween finishes. The slot always moves to the end of its
        /// siblings, but it regrows to the 1-unit size and becomes Available only if its state is
        /// still Unloading.
        /// </summary>
        private void Reset () {

            transform.SetAsLastSibling();

            if( _state != CapacitySlot.State.Unloading) {
                return;
            }

            SetCapacityUnits( 1);
            _group.DOFade( 1f, AnimationDuration)
                .OnComplete( MakeAvailable);
            _glare.DOFade( 1f, 0.15f).SetDelay( 0.15f);
        }

        public bool IsLoadedWith ( IPassengerProfile profile) {

            if( !IsTaken) {
                return false;
            }

            // Matches by profile id alone, so any two passengers sharing an id both match.
            return _loadedPassenger.Profile.Id == profile.Id;
        }

        private enum State {
            Available,
            Loaded,
            Unloading,
            Hiding,
            Hidden,
            Showing
        }
        
        [System.Serializable]
        public class CapacitySlotSetup {

            [UsedImplicitly]
            [SerializeField] private int _units = default;
            
            [UsedImplicitly]
            [SerializeField] private int _size = default;

            public int Units => _units;
            public int Size => _size;
        }
    }
}
