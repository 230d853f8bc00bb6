// Engine stand-in: the Social facade and UnityEngine.SocialPlatforms interfaces. The platform is whatever is
// installed through `Social.Active = ...` (the Google Play Games stand-in); none installed means a local
// platform whose user never authenticates.
using System;

namespace UnityEngine.SocialPlatforms
{
    /// <summary>
    /// Declares only userName and id, while Unity's IUserProfile also has isFriend, state and
    /// image.
    /// </summary>
    public interface IUserProfile { string userName { get; } string id { get; } }

    /// <summary>
    /// Unity's ILocalUser also has friends, underage and an Authenticate overload whose callback
    /// gets an error string; none of them is here.
    /// </summary>
    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IScore { string leaderboardID { get; } long value { get; } string formattedValue { get; } string userID { get; } int rank { get; } }

    public interface ILeaderboard { string id { get; } string title { get; } IScore[] scores { get; } }

    /// <summary>
    /// Has only these members, while Unity's ISocialPlatform also loads scores, achievements and
    /// achievement descriptions and creates leaderboards and achievements.
    /// </summary>
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }

    // Used when no platform was installed: nobody signs in, reports fail.
    class LocalPlatform : ISocialPlatform, ILocalUser
    {
        public ILocalUser localUser => this;
        public string userName => "";
        public string id => "0";
        public bool authenticated => false;
        public void Authenticate(Action<bool> callback) { callback?.Invoke(false); }
        public void ReportScore(long score, string board, Action<bool> callback) { callback?.Invoke(false); }
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback?.Invoke(false); }
        public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback) { callback?.Invoke(new IUserProfile[0]); }
        public void ShowAchievementsUI() { }
        public void ShowLeaderboardUI() { }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        static ISocialPlatform active;
        public static ISocialPlatform Active { get => active ?? (active = new LocalPlatform()); set => active = value; }
        public static ILocalUser localUser => Active.localUser;
        public static void ReportScore(long score, string board, Action<bool> callback) => Active.ReportScore(score, board, callback);
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => Active.ReportProgress(achievementID, progress, callback);
        public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback) => Active.LoadUsers(userIDs, callback);
        public static void ShowAchievementsUI() => Active.ShowAchievementsUI();
        public static void ShowLeaderboardUI() => Active.ShowLeaderboardUI();
    }
}
