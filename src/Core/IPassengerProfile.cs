using UnityEngine;

namespace Valdaro.Core
{
	/// <summary>
	/// A passenger colour with its patience and movement speeds.
	/// </summary>
	public interface IPassengerProfile : IColorProfile
	{
		int Patience { get; }
		float WalkSpeed { get; }
		float RunSpeed { get; }
		Sprite NormalSprite { get; }
	}
}
