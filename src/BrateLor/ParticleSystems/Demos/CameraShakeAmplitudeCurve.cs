/*
 * Enum of four amplitude curve choices: one constant and three fade-in-out variants.
 */
namespace BrateLor.ParticleSystems.Demos
{
    public enum CameraShakeAmplitudeCurve
    {
        Constant,
        FadeInOut25,
        FadeInOut50,
        FadeInOut75,
    }
}
