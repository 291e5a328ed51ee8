using DG.Tweening;
using UnityEngine;

namespace Fox
{
    /// <summary>
    /// A background layer that follows the vertical movement of the transform it is attached to,
    /// by a factor (against it when inverted), from where it was at the first attach.
    /// </summary>
    public class ParallaxBackground : FoxBase
    {
        [SerializeField] private float _factor = 0.5f;

        private Transform _target;
        private float _targetStartY;
        private float _direction;
        private Vector3 _restPosition;
        private bool _hasRestPosition;

        public void Attach(Transform target, bool invert)
        {
            if (!_hasRestPosition)
            {
                _restPosition = transform.localPosition;
                _hasRestPosition = true;
            }
            transform.DOKill();
            _target = target;
            _direction = invert ? -1f : 1f;
            _targetStartY = target.position.y - (transform.localPosition.y - _restPosition.y) / (_factor * _direction);
        }

        /// <summary>
        /// Detaches and moves back to the rest position over duration (at once for 0).
        /// </summary>
        public void Reset(float duration)
        {
            _target = null;
            if (!_hasRestPosition)
            {
                return;
            }
            transform.DOKill();
            if (duration <= 0f)
            {
                transform.localPosition = _restPosition;
                return;
            }
            transform.DOLocalMoveY(_restPosition.y, duration);
        }

        private void LateUpdate()
        {
            if (_target == null)
            {
                return;
            }
            var offset = (_target.position.y - _targetStartY) * _factor * _direction;
            transform.localPosition = new Vector3(_restPosition.x, _restPosition.y + offset, _restPosition.z);
        }
    }
}
