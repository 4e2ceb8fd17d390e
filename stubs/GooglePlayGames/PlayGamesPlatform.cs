// Stand-in for the Google Play Games plugin (PlayGamesPlatform): Activate makes it Social.Active; sign-in answers not signed in and the rest prints.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesLocalUser : ILocalUser
    {
        public string id { get { return string.Empty; } }
        public bool authenticated { get { return false; } }

        public void Authenticate(Action<bool> callback)
        {
            Engine.Log("[GooglePlayGames] sign-in: not signed in");
            callback(false);
        }
    }

    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform instance;
        private readonly PlayGamesLocalUser user = new PlayGamesLocalUser();

        public static PlayGamesPlatform Instance
        {
            get { if (instance == null) instance = new PlayGamesPlatform(); return instance; }
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser { get { return user; } }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Engine.Log("[GooglePlayGames] score " + score + " for " + board + ": not signed in");
            callback(false);
        }

        public void ShowLeaderboardUI()
        {
            Engine.Log("[GooglePlayGames] show leaderboard");
        }

        public void SignOut()
        {
            Engine.Log("[GooglePlayGames] sign out");
        }
    }
}
