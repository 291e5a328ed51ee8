using System.Collections.Generic;
using Fox.Helpers;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Core
{
	/// <summary>
	/// Content list for gifts (stage rewards and the daily gift).
	/// </summary>
	public class GiftLibrary : GenericContentLibrary<Gift, GiftConstants>
	{
		[UsedImplicitly, SerializeField]
		private List<Gift> _gifts;

		protected override List<Gift> Contents => _gifts;
	}

	/// <summary>
	/// Empty: gifts share no constants; it fills the library's type parameter.
	/// </summary>
	[System.Serializable]
	public class GiftConstants
	{
	}
}
