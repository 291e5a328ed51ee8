/*
 * Spawns pickup effects: either a one-shot collect prefab, or a trail prefab that a DOTween tween
 * flies from a start point to a target and then destroys. Trail pairs the prefab with a
 * MovementType, and CalculateEaseTypes turns that type into separate horizontal and vertical eases
 * so the path can bend instead of running straight.
 */
using DG.Tweening;
using DG.Tweening.Core.Easing;
using UnityEngine;

namespace Valdaro.Visuals
{
    [System.Serializable]
    public class Trail
    {
        public GameObject Prefab;

        public PickupParticles.MovementType Movement;
    }
    
    public static class PickupParticles
    {
        public enum MovementType
        {
            Linear,
            AcrossThenVertical,
            VerticalThenAcross
        }
        
        /// <summary>
        /// Throws on a null trail, prefab or target. The end point is read again from target and
        /// Camera.main on every tween step, so a moving target is followed, and it sits 0.45 units
        /// along the camera's forward axis. Each axis lerps with its own ease; z always uses
        /// InQuint.
        /// </summary>
        public static void SpawnParticleTrail(Trail trail, Vector3 startLocation, Transform target, float particleLifetime, Transform parent = null)
        {
            if (trail == null || trail.Prefab == null)
            {
                throw new System.Exception("ParticleTrailSpawner cannot spawn a null trail.");
            }

            if (target == null)
            {
                throw new System.Exception("ParticleTrailSpawner cannot target a null transform.");
            }

            var particle = Object.Instantiate(trail.Prefab, startLocation, Quaternion.identity);
            if (parent != null)
            {
                particle.transform.SetParent(parent, true);
            }
            
            const float MoveZ = 0.45F;

            CalculateEaseTypes(trail.Movement, out Ease vertical, out Ease horizontal);
            // Passing interpolator * particleLifetime as the time and particleLifetime as the
            // duration makes each ease see the normalized progress, so at interpolator 0.5 every
            // axis is evaluated at half its curve.
            DOTween.To(
                interpolator => particle.transform.position = new Vector3(
                    Mathf.Lerp(startLocation.x, target.position.x + Camera.main.transform.forward.x * MoveZ, 
                        EaseManager.Evaluate(horizontal, null, interpolator * particleLifetime, particleLifetime, 0, 0)),
                    Mathf.Lerp(startLocation.y, target.position.y + Camera.main.transform.forward.y * MoveZ,
                        EaseManager.Evaluate(vertical, null, interpolator * particleLifetime, particleLifetime,0, 0)),
                    Mathf.Lerp(startLocation.z, target.position.z + Camera.main.transform.forward.z * MoveZ,
                        EaseManager.Evaluate(Ease.InQuint, null, interpolator * particleLifetime, particleLifetime,0, 0))), 
                0F, 1F, particleLifetime);

            // The extra 0.05 s leaves the tween time for its last step before the object is
            // removed.
            Object.Destroy(particle, particleLifetime + 0.05F);
        }
        
        /// <summary>
        /// For AcrossThenVertical, x uses OutSine (fast at first) while y uses InSine (slow at
        /// first), so the particle moves sideways before climbing; an undefined enum value throws.
        /// </summary>
        private static void CalculateEaseTypes(MovementType movement, out Ease vertical, out Ease horizontal)
        {
            switch (movement)
            {
                case MovementType.Linear:
                    vertical = Ease.Linear;
                    horizontal = Ease.Linear;
                    break;
                case MovementType.AcrossThenVertical:
                    vertical = Ease.InSine;
                    horizontal = Ease.OutSine;
                    break;
                case MovementType.VerticalThenAcross:
                    vertical = Ease.Linear;
                    horizontal = Ease.InSine;
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(movement), movement, null);
            }
        }

        /// <summary>
        /// The instance is neither parented nor destroyed here.
        /// </summary>
        public static void SpawnCollectParticle(GameObject prefab, Vector3 startLocation)
        {
            Object.Instantiate(prefab, startLocation, Quaternion.identity);
        }
    }
}
