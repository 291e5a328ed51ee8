/*
 * Drifts clouds sideways by a shared offset. The first instance to wake starts one static yoyo
 * tween that moves _x between -100 and 100 every 40 s. Each cloud adds _x, scaled by its speed
 * modifier, to its starting position every frame.
 */
using DG.Tweening;
using JetBrains.Annotations;
using Valdaro.UI;
using UnityEngine;

namespace Valdaro.UI {
    public class CloudMovementController : MonoBehaviour { 

        private const float _time = 40.0f;
        private const float _distance = 100.0f;
        private static float _x = -_distance;

        private static bool _started;

        private RectTransform _rectTransform;
        private Vector2 _startingAnchor;

        [UsedImplicitly]
        [SerializeField] private float _speedModifier = 1.0f;
        [UsedImplicitly]
        [SerializeField] private float _distanceModifier = 1.0f;

        private void Awake()
        {
            if( !_started)
            {
                _started = true;
                DOTween.To(() => _x, value => _x = value, _distance, _time).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
            }
            
            _rectTransform = GetComponent<RectTransform>();
            _startingAnchor = _rectTransform.anchoredPosition;
        }

        private void Update()
        {
            // For example, _x = 50 with a modifier of 2 places the cloud 100 units right of its
            // start.
            _rectTransform.anchoredPosition = _startingAnchor + new Vector2(_x*_speedModifier, 0);
        }
    }
}
