/*
 * Once, on Start, writes the serialized celebration ID into the animator's "celebrationAnimID"
 * integer parameter. Nothing in this class changes it afterwards.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Animation
{
    public class CelebrationAnimation : MonoBehaviour
    {
        [UsedImplicitly]
        [SerializeField] private Animator _animator;

        [UsedImplicitly]
        [SerializeField] private int _celebrationID;

        private const string Celebration = "celebrationAnimID";

        [UsedImplicitly]
        private void Start()
        {
            _animator.SetInteger(Celebration, _celebrationID);
        }
    }
}
