// Stand-in for the Facebook sign-in service: no network. The player is not logged in until a sign-in gets an
// answer (SetLoginResult, the player's choice in the login dialog); it keeps the user, friends and permissions.
using System;
using System.Collections.Generic;
using Fox;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.GameServices
{
	public class FacebookService : MonoBehaviour, IFacebookService
	{
		private readonly Dictionary<string, IFacebookUser> _friends = new Dictionary<string, IFacebookUser>();
		private IFacebookUser _loginAnswer;

		public bool IsLoggedIn => User != null;

		public IFacebookUser User { get; private set; }

		public bool HasPublishPermissions { get; private set; }

		/// <summary>
		/// The user the next sign-in logs in, or null for a cancelled or failed one (also the answer when offline).
		/// </summary>
		public void SetLoginResult(string userId, string firstName)
		{
			_loginAnswer = userId == null ? null : new FacebookUser(userId, firstName);
		}

		public void AddFriend(string userId, string firstName)
		{
			_friends[userId] = new FacebookUser(userId, firstName);
		}

		public void Init(Action onSuccess, Action onFail)
		{
			User = _loginAnswer;
			if (IsLoggedIn)
			{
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

		public IFacebookUser GetFriendById(string userId)
		{
			return _friends.TryGetValue(userId, out var friend) ? friend : null;
		}

		/// <summary>
		/// No picture loads without a connection; the target keeps what it shows.
		/// </summary>
		public void WaitForProfileImage(string userId, Image target)
		{
		}

		private class FacebookUser : IFacebookUser
		{
			public FacebookUser(string id, string firstName)
			{
				Id = id;
				FirstName = firstName;
			}

			public string Id { get; }

			public string FirstName { get; }
		}
	}
}
