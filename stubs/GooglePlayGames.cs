// Stand-in for the Google Play Games sign-in service (GooglePlayGames): signing in succeeds as a
// local player unless a test sets refuseSignIn; reported achievement progress is what
// LoadAchievements gives back; scores are kept; the UI calls print what they would show.
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            /// <summary>
            /// This stub records nothing; the real builder turns saved games on in the
            /// configuration it builds.
            /// </summary>
            public Builder EnableSavedGames() { return this; }
            public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform, ILocalUser
    {
        public static PlayGamesPlatform Instance { get; private set; }
        public static bool DebugLogEnabled;

        /// <summary>
        /// For tests only: makes every sign-in fail.
        /// </summary>
        public static bool refuseSignIn;

        private readonly Dictionary<string, double> progress = new Dictionary<string, double>();
        private readonly Dictionary<string, long> scores = new Dictionary<string, long>();

        public bool authenticated { get; private set; }
        public ILocalUser localUser { get { return this; } }

        /// <summary>
        /// The configuration is ignored here, unlike the real InitializeInstance, which applies it
        /// to the platform.
        /// </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration _configuration) { Instance = new PlayGamesPlatform(); }

        /// <summary>
        /// Makes this platform the one that Social uses.
        /// </summary>
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public void Authenticate(Action<bool> _callback)
        {
            authenticated = !refuseSignIn;
            // The callback runs before Authenticate returns; the real sign-in answers
            // asynchronously once the service replies.
            _callback(authenticated);
        }

        public void SignOut() { authenticated = false; }

        public void ReportProgress(string _achievementId, double _progress, Action<bool> _callback)
        {
            if (authenticated) progress[_achievementId] = _progress;
            _callback?.Invoke(authenticated);
        }

        public void ReportScore(long _score, string _leaderboardId, Action<bool> _callback)
        {
            if (authenticated) scores[_leaderboardId] = _score;
            _callback?.Invoke(authenticated);
        }

        public void LoadAchievements(Action<IAchievement[]> _callback)
        {
            _callback(progress.Select(p => (IAchievement)new Achievement { id = p.Key, percentCompleted = p.Value }).ToArray());
        }

        public void ShowAchievementsUI() { Debug.Log("[play games] shows the achievements: " + progress.Count); }

        public void ShowLeaderboardUI() { Debug.Log("[play games] shows the leaderboards: " + scores.Count); }

        public void ShowLeaderboardUI(string _leaderboardId)
        {
            Debug.Log("[play games] shows leaderboard " + _leaderboardId + ": " + (scores.TryGetValue(_leaderboardId, out long score) ? score.ToString() : "no score"));
        }

        private class Achievement : IAchievement
        {
            public string id { get; set; }
            public double percentCompleted { get; set; }
        }
    }
}
