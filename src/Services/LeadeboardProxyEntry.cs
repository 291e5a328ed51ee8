/*
 * A serializable leaderboard row. Name, profile sprite, placement and score are kept in serialized
 * fields so they can be set in the Inspector, while Id and IsLocalPlayer are plain auto-properties
 * set in code.
 */
using JetBrains.Annotations;
using Valdaro.UI;
using UnityEngine;

namespace Valdaro.Services
{
	[System.Serializable]
	public class LeadeboardProxyEntry : ILeaderboardEntry
	{
		#region Fields

		[UsedImplicitly]
		[SerializeField]
		private string _name;

		[UsedImplicitly]
		[SerializeField]
		private Sprite _profile;

		[UsedImplicitly]
		[SerializeField]
		private int _placement;

		[UsedImplicitly]
		[SerializeField]
		private int _score;

		#endregion Fields

		#region ILeaderboardEntry Members

		/// <summary>
		/// Auto-properties like this one and IsLocalPlayer have no serialized backing field, so
		/// Unity does not save them with the entry.
		/// </summary>
		public string Id { get; set; }

		public int Placement
		{
			get { return _placement; }
			set { _placement = value; }
		}

		public bool IsLocalPlayer { get; set; }

		public Sprite Profile
		{
			get { return _profile; }
			set { _profile = value; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public int Score
		{
			get { return _score; }
			set { _score = value; }
		}

		#endregion ILeaderboardEntry Members

		#region Methods

		/// <summary>
		/// Yields "name:score", for example "Player:120".
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0}:{1}", _name, _score);
		}

		public void CreateProfileFromTexture(Texture2D texture)
		{
			// The sprite covers the whole texture, and a pivot of Vector2.zero puts its origin at
			// the bottom-left corner.
			Profile = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), Vector2.zero);
		}

		public LeadeboardProxyEntry SetScoreFromRaw(int rawScore)
		{
			Score = rawScore;
			// Returns the same instance, so calls can be chained.
			return this;
		}

		#endregion Methods
	}
}
