// Stand-in for the Unity engine: Physics. The game places no colliders, so a ray hits nothing.
namespace UnityEngine
{
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            return false;
        }
    }

    public struct RaycastHit
    {
        public float distance { get; }
    }
}
