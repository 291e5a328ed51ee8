/*
 * Shakes a camera by jittering its local position around the position captured when Shake is
 * called. The shake starts after a delay scheduled through FoxBase.Delay and runs until the shake
 * duration drains.
 */
using Fox;
using UnityEngine;

public class CameraShake : FoxBase
{
    public Transform camTransform;

    public float shakeAmount = 0.7f;
    public float decreaseFactor = 1.0f;

    public float _shakeDuration;
    private float _currentShakeDuration;

    private bool _isShaking;

    private Vector3 originalPos;

    public void Shake(float delay)
    {
        // _isShaking is set only when the delay ends, so this guard does not stop a second call
        // made during the delay.
        if (_isShaking)
        {
            return;
        }

        originalPos = camTransform.localPosition;
        Delay(delay, () =>
            {
                _currentShakeDuration = _shakeDuration;
                _isShaking = true;
            });
    }

    void Update()
    {
        if (_currentShakeDuration > 0)
        {
            camTransform.localPosition = originalPos + Random.insideUnitSphere * shakeAmount;
            // decreaseFactor scales how fast the duration drains: with a duration of 0.5, a factor
            // of 1 shakes for half a second and a factor of 2 for a quarter.
            _currentShakeDuration -= Time.deltaTime * decreaseFactor;
        }
        else if(_isShaking)
        {
            _currentShakeDuration = 0;
            camTransform.localPosition = originalPos;
            _isShaking = false;
        }
    }
}
