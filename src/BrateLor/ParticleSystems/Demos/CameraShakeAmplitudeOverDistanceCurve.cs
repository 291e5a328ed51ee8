/*
 * Enum of three distance curve options: constant, linear fade in and linear fade out.
 */
namespace BrateLor.ParticleSystems.Demos
{
    public enum CameraShakeAmplitudeOverDistanceCurve
    {
        Constant,
        LinearFadeIn,
        LinearFadeOut,
    }
}
