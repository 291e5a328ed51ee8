// Stand-in for the VoxelBusters native plug-ins: the device's game services (Game Center / Play
// Games) and their server. The local player signs in when SignInAllowed (a test may clear it);
// the server keeps every reported score per leaderboard in memory and answers the loads from
// them, ranked by value (rank 1 = best), each player with their best score.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    public enum eLeaderboardTimeScope
    {
        TODAY,
        WEEK,
        ALL_TIME
    }

    public enum eLeaderboardUserScope
    {
        GLOBAL,
        FRIENDS
    }

    public class User
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
    }

    public class LocalUser : User
    {
        public bool IsAuthenticated { get; private set; }

        public void Authenticate(Action<bool, string> onCompletion)
        {
            IsAuthenticated = GameServices.SignInAllowed;
            onCompletion?.Invoke(IsAuthenticated, IsAuthenticated ? null : "The player could not be signed in.");
        }

        /// <summary>The player signs out on the device (test entry).</summary>
        public void SignOut()
        {
            IsAuthenticated = false;
        }
    }

    public class Score
    {
        public User User { get; set; }
        public long Value { get; set; }
        public int Rank { get; set; }
        internal DateTime Date { get; set; }
    }

    public class Leaderboard
    {
        private readonly GameServices _service;

        internal Leaderboard(GameServices service, string identifier)
        {
            _service = service;
            Identifier = identifier;
        }

        public string Identifier { get; }
        public eLeaderboardTimeScope TimeScope { get; set; } = eLeaderboardTimeScope.ALL_TIME;
        public eLeaderboardUserScope UserScope { get; set; } = eLeaderboardUserScope.GLOBAL;
        public int MaxResults { get; set; } = 25;

        /// <summary>The local player's entry from the last load, null if the player has no score.</summary>
        public Score LocalUserScore { get; private set; }

        public void LoadTopScores(Action<Score[], Score, string> onCompletion)
        {
            if (!_service.LocalUser.IsAuthenticated)
            {
                onCompletion?.Invoke(null, null, "The player is not signed in.");
                return;
            }

            DateTime from = TimeScope == eLeaderboardTimeScope.TODAY ? DateTime.Now.Date
                : TimeScope == eLeaderboardTimeScope.WEEK ? DateTime.Now.AddDays(-7) : DateTime.MinValue;
            Score[] ranked = GameServices.ServerScores(Identifier)
                .Where(s => s.Date >= from && (UserScope == eLeaderboardUserScope.GLOBAL || s.User.Identifier == _service.LocalUser.Identifier))
                .OrderByDescending(s => s.Value)
                .Select((s, i) => new Score { User = s.User, Value = s.Value, Date = s.Date, Rank = i + 1 })
                .ToArray();
            LocalUserScore = ranked.FirstOrDefault(s => s.User.Identifier == _service.LocalUser.Identifier);
            onCompletion?.Invoke(ranked.Take(MaxResults).ToArray(), LocalUserScore, null);
        }
    }

    public class GameServices
    {
        private static readonly Dictionary<string, List<Score>> _server = new Dictionary<string, List<Score>>();

        /// <summary>Whether the device lets the player sign in (a test may clear it).</summary>
        public static bool SignInAllowed = true;

        public LocalUser LocalUser { get; } = new LocalUser { Identifier = "local-player", Name = "Player" };

        public bool IsAvailable()
        {
            return Application.isMobilePlatform;
        }

        public Leaderboard CreateLeaderboardWithGlobalID(string globalId)
        {
            return new Leaderboard(this, globalId);
        }

        public void ReportScoreWithGlobalID(string globalId, long value, Action<bool, string> onCompletion)
        {
            if (!LocalUser.IsAuthenticated)
            {
                onCompletion?.Invoke(false, "The player is not signed in.");
                return;
            }

            PostToServer(globalId, LocalUser.Identifier, LocalUser.Name, value);
            onCompletion?.Invoke(true, null);
        }

        /// <summary>The server records a score of any player; it keeps each player's best.</summary>
        public static void PostToServer(string leaderboardId, string userId, string userName, long value)
        {
            if (!_server.TryGetValue(leaderboardId, out List<Score> scores))
            {
                _server[leaderboardId] = scores = new List<Score>();
            }

            Score existing = scores.Find(s => s.User.Identifier == userId);
            if (existing == null)
            {
                scores.Add(new Score { User = new User { Identifier = userId, Name = userName }, Value = value, Date = DateTime.Now });
            }
            else if (value > existing.Value)
            {
                existing.Value = value;
                existing.Date = DateTime.Now;
            }
        }

        /// <summary>Empties the server (test entry).</summary>
        public static void ClearServer()
        {
            _server.Clear();
        }

        internal static IEnumerable<Score> ServerScores(string leaderboardId)
        {
            return _server.TryGetValue(leaderboardId, out List<Score> scores) ? scores : Enumerable.Empty<Score>();
        }
    }
}
