namespace Valdaro.Core
{
	/// <summary>
	/// Upgrades the user bought on top of a lift's base stats.
	/// </summary>
	public interface ILiftUpgrade
	{
		int CapacityUpgrades { get; }
		int SpeedUpgrades { get; }
	}
}
