/*
 * Routes leaderboard requests to one of two leaderboard services by group. Start binds the friends
 * group to a serialized proxy leaderboard, and binds the global group to a proxy in the editor or
 * to the external service elsewhere. GetLeaderboard therefore works only after Start has run, and
 * both groups fetch all-time scores.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Fox;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.UI;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Valdaro.Services
{
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	public class LeaderboardManager : Singleton<LeaderboardManager>, ILeaderboardManager
	{
		[UsedImplicitlyAttribute]
		[SerializeField]
		private LeadeboardProxyEntry _localPlayerEntry;

		[UsedImplicitlyAttribute]
		[SerializeField]
		private ProxyLeaderboard _proxyFriendsLeaderboard;

		[UsedImplicitlyAttribute]
		[SerializeField]
		private ProxyLeaderboard _proxyGlobalLeaderboard;

		private ILeaderboardService _friendsLeaderboard;

		private ILeaderboardService _globalLeaderboard;

		#region ILeaderboardManager Members

		public ILeaderboardEntry LocalPlayerEntry
		{
			get { return _localPlayerEntry; }
		}

		public ILeaderboardService GlobalLeaderboard
		{
			get { return _globalLeaderboard; }
		}

		[UsedImplicitly]
		private void Start()
		{
			_friendsLeaderboard = _proxyFriendsLeaderboard;
			_globalLeaderboard = UnityEngine.Application.isEditor ? _proxyGlobalLeaderboard : this.GetExternalLeaderboardService();
		}

		/// <summary>
		/// Groups other than Global and Friends match no case, so nothing is fetched and the
		/// callback is never invoked.
		/// </summary>
		public void GetLeaderboard(LeaderboardGroup group, int numberOfEntries,
			Action<bool, ILeaderboardEntry[], ILeaderboardEntry, string> callback)
		{
			switch (group)
			{
				case LeaderboardGroup.Global:
					_globalLeaderboard.FetchScores(numberOfEntries, TimeScope.AllTime, callback);
					break;
				case LeaderboardGroup.Friends:
					_friendsLeaderboard.FetchScores(numberOfEntries, TimeScope.AllTime, callback);
					break;
			}
		}

		#endregion ILeaderboardManager Members
	}
}
