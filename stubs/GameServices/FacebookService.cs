// Stand-in for the Facebook sign-in service: no network; the player is not logged in until a sign-in is
// answered (SetLoginResult), and it keeps the permissions granted.
using System;
using Fox;
using UnityEngine;

namespace Valdaro.GameServices
{
	public class FacebookService : MonoBehaviour, IFacebookService
	{
		private bool? _loginResult;

		public bool IsLoggedIn => User != null;

		public FacebookUser User { get; private set; }

		public bool HasPublishPermissions { get; private set; }

		/// <summary>
		/// The answer the next sign-in gets (the player's choice in the login dialog): a user id, or null for a
		/// cancelled or failed login. Without an answer the login fails, as with no connection.
		/// </summary>
		public void SetLoginResult(string userId)
		{
			_loginResult = userId != null;
			_userId = userId;
		}

		private string _userId;

		public void Init(Action onSuccess, Action onFail)
		{
			if (_loginResult == true)
			{
				User = new FacebookUser(_userId);
				onSuccess?.Invoke();
			}
			else
			{
				onFail?.Invoke();
			}
		}

		public void AskForPublishPermissions()
		{
			HasPublishPermissions = IsLoggedIn;
		}
	}
}
