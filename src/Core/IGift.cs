using System.Collections.Generic;

namespace Valdaro.Core
{
	/// <summary>
	/// A reward given at the end of a stage or daily: coins, lifts or both.
	/// </summary>
	public interface IGift : IPickupBase
	{
		bool HasCoinAward { get; }
		int AwardedCoins { get; }
		bool HasLiftAward { get; }
		IList<string> AwardedLiftIds { get; }
		/// <summary>
		/// Makes the awarded lift the current one when it is claimed.
		/// </summary>
		bool SetAsCurrentLift { get; }
	}
}
