using Valdaro.Core;
using Valdaro.Visuals;
using UnityEngine;

namespace Valdaro.Gameplay
{
	/// <summary>
	/// The pickup on the pickup prefabs. When collected it shows the collect effect and sends a
	/// trail to the HUD counter the pickup adds to (coins, lives or seconds); the reward is applied
	/// once the trail arrives.
	/// </summary>
	public class PickupItem : GenericPickupItem<IPickup, PickupEventData>, IPickupItem
	{
		private const float TrailDuration = 0.75f;

		public float YPosition => transform.position.y;

		protected override void OnCollected(IPickup pickup, PickupEventData eventData)
		{
			var point = _renderer.bounds.center;
			if (pickup.CollectEffectPrefab != null)
			{
				Destroy(Instantiate(pickup.CollectEffectPrefab, point, Quaternion.identity), 2f);
			}

			if (pickup.Trail == null || pickup.Trail.Prefab == null)
			{
				return;
			}

			var target = pickup.Coins > 0 ? TrailManager.GetCoinTarget()
				: pickup.Lives > 0 ? TrailManager.GetHeartTarget()
				: pickup.ExtraSeconds > 0 ? TrailManager.GetTimeTarget()
				: null;
			if (target == null)
			{
				return;
			}

			// Z is flattened to 0 so the trail starts in the plane of the HUD targets.
			PickupParticles.SpawnParticleTrail(pickup.Trail, new Vector3(point.x, point.y, 0f), target, TrailDuration);
			eventData.CollectDelay = TrailDuration;
		}
	}
}
