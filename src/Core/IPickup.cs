using Fox.Helpers;

namespace Valdaro.Core
{
	/// <summary>
	/// An in-run pickup: what it gives when collected and how often it may spawn.
	/// </summary>
	public interface IPickup : IPickupBase
	{
		string GroupId { get; }
		IntRange SpawnFrequency { get; }
		bool HasSpawnCap { get; }
		int MaxPickupCount { get; }
		int Coins { get; }
		int Lives { get; }
		int ThrustSeconds { get; }
		int ExtraSeconds { get; }
		int SpeedChangePercentage { get; }
		float SpeedChangeDuration { get; }
		bool ColorSwap { get; }
	}
}
