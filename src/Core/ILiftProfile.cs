using UnityEngine;

namespace Valdaro.Core
{
	/// <summary>
	/// A lift model: its stats, names and visual prefab.
	/// </summary>
	public interface ILiftProfile
	{
		string Id { get; }
		string Name { get; }
		string ReadableId { get; }
		int Capacity { get; }
		int Speed { get; }
		int Acceleration { get; }
		int Decceleration { get; }
		GameObject Visual { get; }
	}
}
