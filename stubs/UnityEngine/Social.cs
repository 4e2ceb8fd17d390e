// Stand-in for UnityEngine.Social and the UnityEngine.SocialPlatforms interfaces behind it: calls go to Social.Active, a default platform where no one is signed in until another is activated.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public class Social
    {
        private static ISocialPlatform active;

        public static ISocialPlatform Active
        {
            get { if (active == null) active = new Local(); return active; }
            set { active = value; }
        }

        public static ILocalUser localUser
        {
            get { return Active.localUser; }
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Active.ReportScore(score, board, callback);
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowLeaderboardUI();
    }

    // The platform Social uses before another is activated: no one is signed in, and what it would do prints under its name.
    public class Local : ISocialPlatform
    {
        private class SignedOutUser : ILocalUser
        {
            public Local platform;
            public string id { get { return string.Empty; } }
            public bool authenticated { get { return false; } }

            public void Authenticate(Action<bool> callback)
            {
                Engine.Log("[" + platform.name + "] sign-in: not signed in");
                callback(false);
            }
        }

        protected readonly string name;
        private readonly ILocalUser user;

        public Local() : this("Social") { }

        protected Local(string name)
        {
            this.name = name;
            user = new SignedOutUser { platform = this };
        }

        public ILocalUser localUser { get { return user; } }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Engine.Log("[" + name + "] score " + score + " for " + board + ": not signed in");
            callback(false);
        }

        public void ShowLeaderboardUI()
        {
            Engine.Log("[" + name + "] show leaderboard");
        }
    }
}
