/*
 * Animator state behaviour that, on entering its state, asks the animator's
 * PassengerVisualComponent to play a named clip and sets that source's pitch, then on exit stops
 * the source if it is still playing and looping.
 */
using JetBrains.Annotations;
using Valdaro.Gameplay;
using UnityEngine;

/// <summary>
///     This class will play audio clip on animator state enter
/// </summary>
public class PlayAudioClipOnStateEnter : StateMachineBehaviour {
    [SerializeField]
    [UsedImplicitly]
    private string _clipName;

    private PassengerVisualComponent _pvc;

    private AudioSource _audioSource;

    [SerializeField]
    [UsedImplicitly]
    private float _pitch = 1f;

    public override void OnStateEnter(
        Animator animator,
        AnimatorStateInfo stateInfo,
        int layerIndex) {
        _pvc = animator.GetComponent<PassengerVisualComponent>();
        if (_pvc != null) {
            _audioSource = _pvc.PlayClip(_clipName);
            if (_audioSource != null) {
                _audioSource.pitch = _pitch;
            }
        }
    }

    public override void OnStateExit(
        Animator animator,
        AnimatorStateInfo stateInfo,
        int layerIndex) {
        // A source that does not loop, or whose pitch no longer equals _pitch, is left playing and
        // its reference is kept.
        if (_audioSource != null && _audioSource.isPlaying && _audioSource.loop && _pitch == _audioSource.pitch) {
            _audioSource.Stop();
            _audioSource = null;
        }
    }
}
