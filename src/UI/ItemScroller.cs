/*
 * Runs a horizontal carousel that you scroll by dragging. Setup records where the root starts and
 * how far it may scroll, and Update turns mouse drags into a velocity that fades over time and
 * moves _scrollRoot within that range. Each frame the item nearest the start x becomes current.
 * When that changes, highlight tweens re-run on the old and new item and the change callback
 * fires. After release, once speed falls below the threshold, the root snaps to the current item
 * and the settled callback fires. Setup must precede Update and SelectItem, which both read
 * _startPos.Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Valdaro.UI
{
    /// <summary>
    /// Holds tween-driven UI state, so Pause, Resume and Disable act on the component and every
    /// tween it owns together.
    /// </summary>
    public class ItemScroller<T> : FoxBase where T : IScrollableItem
    {
        [UsedImplicitly]
        [SerializeField]
        private float _speed = 1f;

        [UsedImplicitly]
        [SerializeField]
        private float _drag = 0.5f;

        [UsedImplicitly]
        [SerializeField]
        private float _stopSpeedThreshold = 0.035f;

        [UsedImplicitly]
        [SerializeField]
        private Transform _scrollRoot;

        [UsedImplicitly]
        [SerializeField]
        private Fox.UI.TweenSetup _highlightMoveTweenSetup;

        [UsedImplicitly]
        [SerializeField]
        private Fox.UI.TweenSetup _highlightScaleTweenSetup;

        [UsedImplicitly]
        [SerializeField]
        private Fox.UI.TweenSetup _itemSelectionTweenSetup;

        [UsedImplicitly]
        [SerializeField]
        private Fox.UI.TweenSetup _snappingTweenSetup;

        /// <summary>
        /// The item nearest the start x, recomputed each frame while scrolling is not stopped.
        /// </summary>
        private T _currentObject;
        private T[] _items;

        /// <summary>
        /// Horizontal movement per frame in world units; only x is applied.
        /// </summary>
        private Vector3 _velocity;
        private Vector3 _delta = Vector3.zero;
        private Vector3 _lastPos = Vector3.zero;
        /// <summary>
        /// True once a snap has started; it blocks further movement until the next press or until
        /// the component is disabled.
        /// </summary>
        private bool _stopped;
        private float _minPosLimit;
        /// <summary>
        /// Null until the first Setup; later Setups keep its x and refresh y and z from the root.
        /// </summary>
        private Vector3? _startPos;
        private T _lastObject;
        private T _lastSettledObject;
        private Action<T> _changeCallback;

        private float _zStartPos;
        private float _yStartPos;
        private bool _isMovingToCurrent;

        private Action<T> _settledCallback;
        private Sequence _hoverLoop;

        [UsedImplicitly]
        private void Start()
        {
            // Update stays off until something enables the component, such as Resume.
            enabled = false;
        }

        public void Setup(IEnumerable<T> items, T currentItem = default(T), Action<T> changeCallback = null, Action<T> settledCallback = null)
        {
            _startPos = _startPos == null ? _scrollRoot.position : new Vector3(_startPos.Value.x, _scrollRoot.position.y, _scrollRoot.position.z);
            _items = items.ToArray();
            // Lets the root move left only until the last item reaches the origin; a last item at
            // local x 6 gives a clamp range of [-6, 0].
            _minPosLimit = -_items.Last().Transform.localPosition.x;
            // The first item's local y and z become the rest height and depth for every item's
            // highlight tweens.
            _zStartPos = _items[0].Transform.localPosition.z;
            _yStartPos = _items[0].Transform.localPosition.y;
            _changeCallback = changeCallback;
            _settledCallback = settledCallback;

            if (currentItem != null)
            {
                SelectItem(currentItem);
            }
        }

        public void SelectItem(T item)
        {
            var start = _startPos.Value;
            // Shifts the root by the item's distance from the start x; start.x 0 and an item at
            // world x 2 give moveTo = rootX - 2.
            var offset = start.x - item.Transform.position.x;
            var moveTo = _scrollRoot.position.x + offset;

            var duration = _itemSelectionTweenSetup.Duration;

            if (duration > 0)
            {
                // Update returns early while this is set, so dragging cannot fight the selection
                // tween.
                _isMovingToCurrent = true;
                _scrollRoot.DOLocalMoveX(moveTo, duration).OnComplete(() => { _isMovingToCurrent = false; }).ApplySettings(_itemSelectionTweenSetup);
            }
            else
            {
                _scrollRoot.position = new Vector3(moveTo, start.y, start.z);
            }
        }

        public void Disable()
        {
            if (_items == null) return;
            _currentObject = default(T);
            _lastObject = default(T);

            enabled = false;

            foreach (var item in _items)
            {
                item.Transform.DOKill(false);
            }

            // The hover loop is a sequence, which the item kills above don't reach.
            if (_hoverLoop != null)
            {
                _hoverLoop.Kill(false);
            }

            _items = null;

            // A selection tween killed here never completes, so its flag is cleared with it.
            _scrollRoot.DOKill(false);
            _isMovingToCurrent = false;
        }

        public void Pause()
        {
            if (_items == null) return;

            enabled = false;

            foreach (var item in _items)
            {
                item.Transform.DOPause();
            }

            if (_hoverLoop != null)
            {
                _hoverLoop.Pause();
            }

            _scrollRoot.DOPause();
        }

        public void Resume()
        {
            if (_items == null) return;

            enabled = true;

            foreach (var item in _items)
            {
                item.Transform.DOPlay();
            }

            if (_hoverLoop != null)
            {
                _hoverLoop.Play();
            }

            _scrollRoot.DOPlay();
        }

        [UsedImplicitly]
        private void OnDisable()
        {
            // Clears the snap lock, so after re-enabling, a slow release can snap again.
            _stopped = false;
        }

        [UsedImplicitly]
        private void Update()
        {
            // A running selection tween owns the root until it completes.
            if (_isMovingToCurrent) return;
            var mouseButton = Input.GetMouseButton(0);
            var start = _startPos.Value;

            #region Auto-Snap

            // Fires once per stop: _stopped stays true until the next press, so the snap tween is
            // not restarted every frame.
            if (_currentObject != null && !_stopped && !mouseButton && Mathf.Abs(_velocity.x) < _stopSpeedThreshold)
            {
                _stopped = true;

                var offset = start.x - _currentObject.Transform.position.x;

                var moveTo = _scrollRoot.position.x + offset;

                _scrollRoot.DOLocalMoveX(moveTo, _snappingTweenSetup.Duration).ApplySettings(_snappingTweenSetup).OnComplete(SettledOnItem);
            }

            if (Input.GetMouseButtonDown(0))
            {
                _stopped = false;
                // Resetting the last position stops the first drag frame from jumping by the
                // distance moved since the previous drag.
                _lastPos = Input.mousePosition;
                // A new press cancels any running snap, so SettledOnItem does not fire for that
                // snap.
                _scrollRoot.DOKill(false);
            }

            if (mouseButton)
            {
                _delta = Input.mousePosition - _lastPos;
                // The per-frame mouse delta is scaled by _speed/100; a 50 px drag at speed 1 gives
                // 0.5 units that frame.
                _velocity = _delta * (_speed / 100f);
                _lastPos = Input.mousePosition;
            }

            // After a snap starts, no translation, item search or highlight runs.
            if (_stopped) return;

            #endregion

            _scrollRoot.Translate(_velocity.x, 0, 0);
            _scrollRoot.position = new Vector3(Mathf.Clamp(_scrollRoot.position.x, _minPosLimit, 0), _scrollRoot.position.y, start.z);

            // Frame-rate independent decay: drag 0.5 keeps 0.5% of the speed per second, and at a
            // 0.016 s frame the velocity is multiplied by about 0.919.
            _velocity *= Mathf.Pow(_drag / 100f, Time.deltaTime);

            #region Find Current

            var closest = _items[0];
            var closestDist = float.MaxValue;

            foreach (var item in _items)
            {
                // The scan stops at the first item farther than the best so far. This relies on
                // _items being ordered along x, so that distance falls and then rises; on a tie
                // the earlier item wins.
                var absX = Mathf.Abs(start.x - item.Transform.position.x);
                if (absX < closestDist)
                {
                    closest = item;
                    closestDist = absX;
                    continue;
                }

                break;
            }

            _currentObject = closest;

            #endregion

            // _currentObject is always set above, so Equals is safe to call; the same item means
            // no tweens and no callback.
            if (_currentObject.Equals(_lastObject))
                return; // still on same item , shouldnt animate

            #region ItemSelectedAnimation

            if (_lastObject != null)
            {
                _lastObject.Transform.DOScale(_lastObject.DefaultScale, _highlightScaleTweenSetup.Duration).ApplySettings(_highlightScaleTweenSetup);
                _lastObject.Transform.DOLocalMoveZ(_zStartPos, _highlightMoveTweenSetup.Duration).ApplySettings(_highlightMoveTweenSetup);
                _lastObject.Transform.DOLocalMoveY(_yStartPos, _highlightMoveTweenSetup.Duration).ApplySettings(_highlightMoveTweenSetup);
            }

            // FloatMultiplier scales the size of the highlight here, and below it is the distance
            // the item moves toward the camera in z.
            var toScale = _currentObject.DefaultScale * _highlightScaleTweenSetup.FloatMultiplier;

            _currentObject.Transform.DOScale(toScale, _highlightScaleTweenSetup.Duration).ApplySettings(_highlightScaleTweenSetup);
            _currentObject.Transform.DOLocalMoveZ(_zStartPos - _highlightMoveTweenSetup.FloatMultiplier, _highlightMoveTweenSetup.Duration).ApplySettings(_highlightMoveTweenSetup);

            if (_hoverLoop != null)
            {
                // Only one hover loop exists at a time, so the previous item stops bobbing before
                // the new one starts.
                _hoverLoop.Kill(false);
            }

            _hoverLoop = DOTween.Sequence();
            _hoverLoop.SetLoops(-1, LoopType.Restart);
            // The three steps total 2 s and return to the rest y, so the infinite restart loop has
            // no visible jump.
            _hoverLoop.Append(_currentObject.Transform.DOLocalMoveY(_yStartPos + 0.02f, 0.5f, false).SetEase(Ease.OutSine));
            _hoverLoop.Append(_currentObject.Transform.DOLocalMoveY(_yStartPos -0.02f, 1f, false).SetEase(Ease.InOutSine));
            _hoverLoop.Append(_currentObject.Transform.DOLocalMoveY(_yStartPos, 0.5f, false).SetEase(Ease.InSine));

            #endregion

            _lastObject = _currentObject;
            _changeCallback.SafeInvoke(_currentObject);
        }

        private void SettledOnItem()
        {
            // Repeated snaps onto the same item fire the settled callback only once.
            if (!_currentObject.Equals(_lastSettledObject))
            {
                _settledCallback.SafeInvoke(_currentObject);
            }

            _lastSettledObject = _currentObject;
        }
    }
    
    /// <summary>
    /// Closes the generic scroller over SelectableMenuLift, giving a concrete non-generic type.
    /// </summary>
    public class LiftScroller : ItemScroller<SelectableMenuLift> { }
}
