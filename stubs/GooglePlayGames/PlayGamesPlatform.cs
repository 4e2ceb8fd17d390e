// Stand-in for the Google Play Games plugin (PlayGamesPlatform): Activate makes it Social.Active; sign-in answers not signed in and the rest prints.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : Local
    {
        private static PlayGamesPlatform instance;

        private PlayGamesPlatform() : base("GooglePlayGames") { }

        public static PlayGamesPlatform Instance
        {
            get { if (instance == null) instance = new PlayGamesPlatform(); return instance; }
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public void SignOut()
        {
            Engine.Log("[" + name + "] sign out");
        }
    }
}
