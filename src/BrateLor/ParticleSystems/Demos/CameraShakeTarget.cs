/*
 * Enum choosing whether a camera shake acts on position or on rotation.
 */
namespace BrateLor.ParticleSystems.Demos
{
    public enum CameraShakeTarget
    {
        Position,
        Rotation
    }
}
