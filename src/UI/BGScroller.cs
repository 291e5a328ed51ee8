/*
 * Scrolls a background rect upward without end by tweening both its anchors linearly from Start.
 */
using DG.Tweening;
using Valdaro.UI;
using UnityEngine;

namespace Valdaro.UI {
    public class BGScroller : MonoBehaviour {
        [SerializeField] private RectTransform _bgRect = default;

        [SerializeField] private float _scrollCycleDuration = 3.0f;

        // Start is called before the first frame update
        void Start() {
           
            MoveBG();
            
        }

        private void MoveBG () {

            // SetLoops(-1) repeats forever, and the default restart loop snaps both anchors back
            // to their starting values after each cycle.
            _bgRect.DOAnchorMin( new Vector2( 0f, 1f), _scrollCycleDuration).SetEase(Ease.Linear).SetLoops( -1);
            _bgRect.DOAnchorMax(new Vector2( 1f, 2f ), _scrollCycleDuration).SetEase(Ease.Linear).SetLoops( -1);

        }


    }
}
