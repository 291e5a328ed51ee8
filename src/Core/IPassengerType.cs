namespace Valdaro.Core
{
	/// <summary>
	/// A passenger kind: how many lift units it takes, how wide it stands in a queue and whether it
	/// may leave on any floor.
	/// </summary>
	public interface IPassengerType
	{
		string Id { get; }
		int Weight { get; }
		float Width { get; }
		bool WillExitAnywhere { get; }
	}
}
