using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Valdaro.Core
{
	/// <summary>
	/// The game's content libraries, read from Resources. The Preloader loads them asynchronously;
	/// a library read before that finishes is loaded synchronously on first access.
	/// </summary>
	public static class ContentManager
	{
		private const string Folder = "Content/";

		private static StageLibrary _stages;
		private static LiftLibrary _lifts;
		private static PassengerLibrary _passengers;
		private static PickUpLibrary _pickups;
		private static GiftLibrary _gifts;
		private static GameConstants _gameConstants;
		private static ShaderLibrary _shaders;
		private static NotificationsLibrary _notifications;

		public static StageLibrary Stages => Get(ref _stages);

		public static LiftLibrary Lifts => Get(ref _lifts);

		public static PassengerLibrary Passengers => Get(ref _passengers);

		public static PickUpLibrary Pickups => Get(ref _pickups);

		public static GiftLibrary Gifts => Get(ref _gifts);

		public static GameConstants GameConstants => Get(ref _gameConstants);

		public static ShaderLibrary Shaders => Get(ref _shaders);

		public static NotificationsLibrary Notifications => Get(ref _notifications);

		/// <summary>
		/// Starts loading every library (each is the resource named after its type in the content
		/// folder); pass the requests to FinishAsyncInit once all are done.
		/// </summary>
		public static List<ResourceRequest> InitializeAsync()
		{
			return new List<ResourceRequest>
			{
				LoadAsync<StageLibrary>(),
				LoadAsync<LiftLibrary>(),
				LoadAsync<PassengerLibrary>(),
				LoadAsync<PickUpLibrary>(),
				LoadAsync<GiftLibrary>(),
				LoadAsync<GameConstants>(),
				LoadAsync<ShaderLibrary>(),
				LoadAsync<NotificationsLibrary>()
			};
		}

		public static void FinishAsyncInit(List<ResourceRequest> loaders)
		{
			var assets = loaders.Select(l => l.asset).ToArray();
			if (_stages == null) _stages = assets.OfType<StageLibrary>().FirstOrDefault();
			if (_lifts == null) _lifts = assets.OfType<LiftLibrary>().FirstOrDefault();
			if (_passengers == null) _passengers = assets.OfType<PassengerLibrary>().FirstOrDefault();
			if (_pickups == null) _pickups = assets.OfType<PickUpLibrary>().FirstOrDefault();
			if (_gifts == null) _gifts = assets.OfType<GiftLibrary>().FirstOrDefault();
			if (_gameConstants == null) _gameConstants = assets.OfType<GameConstants>().FirstOrDefault();
			if (_shaders == null) _shaders = assets.OfType<ShaderLibrary>().FirstOrDefault();
			if (_notifications == null) _notifications = assets.OfType<NotificationsLibrary>().FirstOrDefault();
		}

		/// <summary>
		/// A library already in use is kept; one that is missing (or was destroyed) is loaded now.
		/// </summary>
		private static T Get<T>(ref T library) where T : Object
		{
			if (library == null)
			{
				library = Resources.Load<T>(Folder + typeof(T).Name);
			}
			return library;
		}

		private static ResourceRequest LoadAsync<T>() where T : Object
		{
			return Resources.LoadAsync<T>(Folder + typeof(T).Name);
		}
	}
}
