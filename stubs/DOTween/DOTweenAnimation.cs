// Stand-in for DOTween Pro's DOTweenAnimation component: pauses and restarts the tweens of its object.
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
        public void DOPause()
        {
            DOTween.Pause(this);
            DOTween.Pause(transform);
        }

        public void DORestart()
        {
            DOTween.Restart(this);
            DOTween.Restart(transform);
        }
    }
}
