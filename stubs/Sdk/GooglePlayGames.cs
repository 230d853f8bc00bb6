// Google Play Games SDK stand-in (GooglePlayGames, .BasicApi, .BasicApi.SavedGame): sign-in always succeeds as a
// local user "Player"; saved games are files under Application.persistentDataPath/gpg-saves/; scores and
// achievements (also those reported through UnityEngine.Social once Activate() made this the active platform) are
// recorded in static tables and printed as [GPG]. Callbacks answer at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public enum Gravity { TOP }
    public enum DataSource { ReadCacheOrNetwork }
    public enum UIStatus { Valid = 1, NotAuthorized = -3 }
    public enum CommonStatusCodes { Success = 0, SignInRequired = 4 }

    public sealed class PlayerStats { }

    /// <summary>
    /// IsIncremental starts true and there is no total step count, so every achievement looks
    /// incremental here, while the SDK takes both from the achievement's definition.
    /// </summary>
    public sealed class Achievement
    {
        public string Id, Name;
        public bool IsIncremental = true, IsUnlocked;
        public int CurrentSteps;
    }

    public sealed class PlayGamesClientConfiguration
    {
        public bool EnableSavedGames { get; private set; }

        public sealed class Builder
        {
            bool savedGames;
            public Builder EnableSavedGames() { savedGames = true; return this; }
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration { EnableSavedGames = savedGames };
        }
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum SavedGameRequestStatus { Success = 1, InternalError = -2, AuthenticationError = -3, BadInputError = -4 }
    public enum ConflictResolutionStrategy { UseLastKnownGood }

    public interface ISavedGameMetadata
    {
        bool IsOpen { get; }
        string Filename { get; }
        DateTime LastModifiedTimestamp { get; }
    }

    public interface IConflictResolver
    {
        void ChooseMetadata(ISavedGameMetadata chosenMetadata);
    }

    public delegate void ConflictCallback(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData, ISavedGameMetadata unmerged, byte[] unmergedData);

    public struct SavedGameMetadataUpdate
    {
        /// <summary>
        /// Builds an empty update, and CommitUpdate ignores it, so description, played time and
        /// cover image never change here as they would through the SDK's builder.
        /// </summary>
        public sealed class Builder { public SavedGameMetadataUpdate Build() => new SavedGameMetadataUpdate(); }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);
        void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict, ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void Delete(ISavedGameMetadata metadata);
    }
}

namespace GooglePlayGames
{
    sealed class SavedGameFile : ISavedGameMetadata
    {
        public bool IsOpen { get; set; }
        public string Filename { get; set; }
        public DateTime LastModifiedTimestamp { get; set; }
    }

    // One device, one copy: an open never meets a conflict. Files live in persistentDataPath/gpg-saves/.
    sealed class SavedGameClient : ISavedGameClient
    {
        static string Folder => Path.Combine(Application.persistentDataPath, "gpg-saves");
        static string PathOf(string name) => Path.Combine(Folder, name + ".bin");

        void Open(string filename, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            if (!PlayGamesPlatform.Instance.IsAuthenticated()) { callback(SavedGameRequestStatus.AuthenticationError, null); return; }
            if (string.IsNullOrEmpty(filename)) { callback(SavedGameRequestStatus.BadInputError, null); return; }
            string path = PathOf(filename);
            callback(SavedGameRequestStatus.Success, new SavedGameFile
            {
                IsOpen = true, Filename = filename, LastModifiedTimestamp = File.Exists(path) ? File.GetLastWriteTime(path) : new DateTime(1970, 1, 1)
            });
        }

        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
            => Open(filename, completedCallback);

        /// <summary>
        /// The conflict callback is never called and prefetchDataOnConflict is ignored, because the
        /// shared Open never meets a conflict.
        /// </summary>
        public void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict, ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
            => Open(filename, completedCallback);

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            if (metadata == null || !metadata.IsOpen) { completedCallback(SavedGameRequestStatus.BadInputError, new byte[0]); return; }
            string path = PathOf(metadata.Filename);
            completedCallback(SavedGameRequestStatus.Success, File.Exists(path) ? File.ReadAllBytes(path) : new byte[0]);
        }

        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            if (metadata == null || !metadata.IsOpen || updatedBinaryData == null) { callback(SavedGameRequestStatus.BadInputError, metadata); return; }
            Directory.CreateDirectory(Folder);
            File.WriteAllBytes(PathOf(metadata.Filename), updatedBinaryData);
            Console.WriteLine("[GPG] saved game " + metadata.Filename + " (" + updatedBinaryData.Length + " bytes)");
            callback(SavedGameRequestStatus.Success, new SavedGameFile { Filename = metadata.Filename, LastModifiedTimestamp = DateTime.Now });
        }

        public void Delete(ISavedGameMetadata metadata)
        {
            if (metadata == null) return;
            File.Delete(PathOf(metadata.Filename));
            Console.WriteLine("[GPG] deleted saved game " + metadata.Filename);
        }
    }

    /// <summary>
    /// Rank is fixed at 1 and formattedValue is the plain number, while the SDK takes both from the
    /// leaderboard service.
    /// </summary>
    sealed class PlayGamesScore : IScore
    {
        public string leaderboardID { get; set; }
        public long value { get; set; }
        public string userID { get; set; }
        public string formattedValue => value.ToString();
        public int rank { get; set; } = 1;
    }

    sealed class PlayGamesLeaderboard : ILeaderboard
    {
        public string id { get; set; }
        public string title => id;
        public IScore[] scores { get; set; }
    }

    public sealed class PlayGamesLocalUser : ILocalUser
    {
        public const string LocalId = "g00000000000000000001";
        public string userName => authenticated ? "Player" : "";
        public string id => authenticated ? LocalId : "";
        public bool authenticated { get; internal set; }
        public void Authenticate(Action<bool> callback) => PlayGamesPlatform.Instance.Authenticate(callback);
        /// <summary>
        /// Always gives an empty PlayerStats; the SDK fills it with the player's figures, such as
        /// average session length.
        /// </summary>
        public void GetStats(Action<CommonStatusCodes, PlayerStats> callback) =>
            callback(authenticated ? CommonStatusCodes.Success : CommonStatusCodes.SignInRequired, new PlayerStats());
    }

    public sealed class PlayGamesPlatform : ISocialPlatform
    {
        static PlayGamesPlatform instance;
        /// <summary>Scores reported, in order, as (leaderboard id, score) (test hook).</summary>
        public static readonly List<KeyValuePair<string, long>> Scores = new List<KeyValuePair<string, long>>();
        /// <summary>Achievements touched, by id (test hook).</summary>
        public static readonly Dictionary<string, Achievement> Achievements = new Dictionary<string, Achievement>();
        public static PlayGamesPlatform Instance => instance ?? (instance = new PlayGamesPlatform());
        static PlayGamesPlatform()
        {
            EngineLoop.OnReset += () =>
            {
                if (Social.Active == instance) Social.Active = null;
                instance = null; Scores.Clear(); Achievements.Clear();
            };
        }
        public PlayGamesClientConfiguration Configuration { get; private set; }
        readonly PlayGamesLocalUser user = new PlayGamesLocalUser();
        readonly SavedGameClient savedGames = new SavedGameClient();

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) { Instance.Configuration = configuration; }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        static void Print(string message) => Console.WriteLine("[GPG] " + message);

        public ILocalUser localUser => user;
        public ISavedGameClient SavedGame => savedGames;
        public bool IsAuthenticated() => user.authenticated;
        /// <summary>
        /// Does nothing here; the SDK moves its sign-in and achievement pop-ups to the given edge.
        /// </summary>
        public void SetGravityForPopups(Gravity gravity) { }

        /// <summary>
        /// The silent flag is ignored, so a silent sign-in succeeds here too, where the SDK's
        /// silent sign-in can fail without showing any UI.
        /// </summary>
        public void Authenticate(Action<bool> callback, bool silent = false)
        {
            if (!user.authenticated) { user.authenticated = true; Print("signed in as Player"); }
            callback?.Invoke(true);
        }

        public void SignOut()
        {
            if (user.authenticated) Print("signed out");
            user.authenticated = false;
        }

        /// <summary>
        /// Returns at most the signed-in local user, and only if their id is asked for; the SDK
        /// loads the profiles of any player ids.
        /// </summary>
        public void LoadUsers(string[] userIds, Action<IUserProfile[]> callback) =>
            callback(userIds.Where(i => user.authenticated && i == user.id).Select(i => (IUserProfile)user).ToArray());

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (user.authenticated)
            {
                Scores.Add(new KeyValuePair<string, long>(board, score));
                Print("score " + score + " on " + board);
            }
            callback?.Invoke(user.authenticated);
        }

        public ILeaderboard GetLeaderboard(string id) => new PlayGamesLeaderboard
        {
            id = id,
            scores = Scores.Where(s => s.Key == id).OrderByDescending(s => s.Value).Take(1)
                .Select(s => (IScore)new PlayGamesScore { leaderboardID = id, value = s.Value, userID = PlayGamesLocalUser.LocalId }).ToArray()
        };

        public Achievement GetAchievement(string id)
        {
            if (!Achievements.TryGetValue(id, out Achievement a)) Achievements[id] = a = new Achievement { Id = id, Name = id };
            return a;
        }

        public void IncrementAchievement(string id, int steps, Action<bool> callback)
        {
            if (user.authenticated)
            {
                GetAchievement(id).CurrentSteps += steps;
                Print("achievement " + id + " +" + steps + " = " + Achievements[id].CurrentSteps);
            }
            callback?.Invoke(user.authenticated);
        }

        public void UnlockAchievement(string id, Action<bool> callback)
        {
            if (user.authenticated)
            {
                GetAchievement(id).IsUnlocked = true;
                Print("achievement " + id + " unlocked");
            }
            callback?.Invoke(user.authenticated);
        }

        // Social.ReportProgress: 100 or more unlocks, less records the progress as steps.
        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            // The SDK reads progress as a percentage of an incremental achievement's total steps,
            // but here its integer part becomes CurrentSteps: with 25 steps recorded, 40 adds 15,
            // and 10 adds -15.
            if (progress >= 100) UnlockAchievement(achievementID, callback);
            else IncrementAchievement(achievementID, (int)progress - GetAchievement(achievementID).CurrentSteps, callback);
        }

        public void ShowAchievementsUI() => Print("achievements UI: " + string.Join(", ", Achievements.Values.Select(a => a.Id + (a.IsUnlocked ? " unlocked" : " " + a.CurrentSteps))));
        public void ShowLeaderboardUI() => Print("leaderboards UI");

        /// <summary>
        /// The callback comes at once with Valid or NotAuthorized, where the SDK answers only after
        /// its leaderboard UI closes.
        /// </summary>
        public void ShowLeaderboardUI(string leaderboardId, Action<UIStatus> callback)
        {
            Print("leaderboard UI " + leaderboardId + ": " + string.Join(", ", GetLeaderboard(leaderboardId).scores.Select(s => s.formattedValue)));
            callback?.Invoke(user.authenticated ? UIStatus.Valid : UIStatus.NotAuthorized);
        }
    }
}
