using UnityEngine;

namespace Valdaro.Core
{
	/// <summary>
	/// A platform or passenger colour; neutral platforms accept any passenger.
	/// </summary>
	public interface IColorProfile
	{
		string Id { get; }
		Color BaseColor { get; }
		bool IsNeutral { get; }
	}
}
