// Facebook SDK stand-in (Facebook.Unity): sign-in as the user whose email the setting GAME_FACEBOOK_EMAIL names
// (none: every login, share and invite reports Cancelled); the Graph "me" call answers that user. Calls answer at once.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    /// <summary>
    /// Only GET exists here, while the SDK's HttpMethod also has POST and DELETE.
    /// </summary>
    public enum HttpMethod { GET }

    /// <summary>
    /// Unlike the SDK's IResult, this interface has no ResultDictionary, so callers reach that
    /// dictionary only through the Result class.
    /// </summary>
    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }
    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
    public interface IGraphResult : IResult { }
    public interface IShareResult : IResult { }
    public interface IAppInviteResult : IResult { }

    sealed class Result : ILoginResult, IGraphResult, IShareResult, IAppInviteResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
        public string RawResult => JsonConvert.SerializeObject(ResultDictionary);
        public AccessToken AccessToken { get; set; }
    }

    /// <summary>
    /// Carries only UserId and Permissions, while the SDK's AccessToken also holds the token string
    /// and its expiry time, among others.
    /// </summary>
    public sealed class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId { get; internal set; }
        public IEnumerable<string> Permissions { get; internal set; }
    }

    public static class FB
    {
        static string email;
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;
        static FB() { EngineLoop.OnReset += () => { IsInitialized = false; AccessToken.CurrentAccessToken = null; email = null; }; }

        static void Record(string call) => Console.WriteLine("[Facebook] " + call);
        static string UserEmail => StandInSettings.Get("GAME_FACEBOOK_EMAIL");
        // A stable numeric id for an email, as the Graph API would give.
        static string UserIdOf(string mail) => ((uint)mail.ToLowerInvariant().Aggregate(17, (h, c) => h * 31 + c)).ToString();

        /// <summary>
        /// onHideUnity is never called and authResponse is ignored here; the SDK calls onHideUnity
        /// when its dialogs cover or uncover the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            Record("Init");
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() => Record("ActivateApp");

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            string mail = UserEmail;
            var result = new Result();
            if (string.IsNullOrEmpty(mail))
            {
                result.Cancelled = true;
                result.ResultDictionary["cancelled"] = true;
                Record("LogIn cancelled");
            }
            else
            {
                email = mail;
                AccessToken.CurrentAccessToken = result.AccessToken =
                    new AccessToken { UserId = UserIdOf(mail), Permissions = (permissions ?? new string[0]).ToList() };
                result.ResultDictionary["user_id"] = UserIdOf(mail);
                result.ResultDictionary["access_token"] = "token-" + UserIdOf(mail);
                Record("LogIn " + mail);
            }
            callback?.Invoke(result);
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            email = null;
            Record("LogOut");
        }

        // Answers "me" (the logged-in user) with the requested fields among id, name and email.
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Record("API " + method + " " + query);
            var result = new Result();
            string[] parts = query.Split('?');
            if (parts[0].Trim('/') != "me") result.Error = "Unsupported request: " + query;
            else if (!IsLoggedIn) result.Error = "An active access token must be used to query information about the current user.";
            else
            {
                // The SDK answers with the profile's own name, but here "name" is the part of the
                // email before the '@'.
                var user = new Dictionary<string, object> { { "id", UserIdOf(email) }, { "name", email.Split('@')[0] }, { "email", email } };
                string fields = parts.Length > 1 ? parts[1].Split('&').Where(p => p.StartsWith("fields=")).Select(p => p.Substring(7)).FirstOrDefault() : null;
                var wanted = new HashSet<string>((fields ?? "id,name").Split(',')) { "id" };
                foreach (var pair in user.Where(p => wanted.Contains(p.Key))) result.ResultDictionary[pair.Key] = pair.Value;
            }
            callback?.Invoke(result);
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            Record("ShareLink " + contentURL + " " + contentTitle);
            Result result = DialogResult("posted");
            if (!result.Cancelled) result.ResultDictionary["id"] = Guid.NewGuid().ToString("N");
            callback?.Invoke(result);
        }

        // Dialogs: the configured user posts; without one the dialog is cancelled.
        static Result DialogResult(string done)
        {
            bool cancelled = string.IsNullOrEmpty(UserEmail);
            var result = new Result { Cancelled = cancelled };
            result.ResultDictionary[cancelled ? "cancelled" : done] = true;
            return result;
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                Record("AppInvite " + appLinkUrl);
                callback?.Invoke(DialogResult("didComplete"));
            }
        }
    }
}
