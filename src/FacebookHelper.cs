/*
 * Wraps the Facebook SDK for initialization, login with an email lookup, link sharing, app invites
 * and logout, and exposes the token and parsed user data statically. Each public operation stores
 * its caller's callback in a private property and passes a private completion method to the SDK,
 * which later reports true or false to that callback. Login goes through Init when needed and then
 * through GetUserInfo, and reports success only once an email has been read. At that point isAdmin
 * is computed against the game config's admin list. Awake publishes the component as instance, so
 * the last one to wake is the one reachable statically.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
/// <summary> 
/// Facebook Sdk login, share and invite
/// Side notes: if game gets closed while facebook resuming from background the game will start unintentional scripts like facebook login
/// </summary>
public class FacebookHelper : MonoBehaviour
{
    /// <summary>
    /// When set, Start initializes the SDK and, if that succeeds, records an app activation.
    /// </summary>
    public bool initAtStart;

    /// <summary>
    /// Recomputed only after a successful user-info lookup; otherwise it keeps its last value.
    /// </summary>
    public bool isAdmin;

    #region Get Data
    /// <summary>
    /// Set from the SDK's current token when the login callback sees a logged-in user.
    /// </summary>
    public static AccessToken accessToken { get; set; }
    /// <summary>
    /// Filled from the Graph response in OnGetUserInfoDone. A response that parses but lacks an
    /// email still overwrites it.
    /// </summary>
    public static UserData userData { get; set; }
    #endregion

    #region Callback
    /// <summary>
    /// Each slot holds one pending caller; starting the same operation again replaces it, so only
    /// the latest caller is answered.
    /// </summary>
    private System.Action<bool> actionOnInitDone { get; set; }
    private System.Action<bool> actionOnLoginDone { get; set; }
    private System.Action<bool> actionOnShareDone { get; set; }
    private System.Action<bool> actionOnInviteDone { get; set; }
    #endregion

    private string lastResponse;

    /// <summary>
    /// FacebookHelper Instance.
    /// Set by FacebookHelper in Awake
    /// </summary>
    public static FacebookHelper instance { get; set; }

    /// <summary>
    /// Unity Awake()
    /// Initialize FacebookHelper
    /// </summary>
    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        if (initAtStart)
        {
            Init((result) =>
            {
                if (result)
                {
                    FB.ActivateApp();
                }
            });
        }
    }

    /// <summary>
    /// Initialize facebook sdk
    /// </summary>
    public void Init(Action<bool> onInitDone)
    {
        // The callback is stored even when the SDK is already initialized; FB.Init is skipped in
        // that case, so the callback is not invoked.
        actionOnInitDone = onInitDone;
        if (!FB.IsInitialized)
        {
            // OnHideUnity is told whenever the SDK hides or shows the game.
            FB.Init(OnInitComplete, OnHideUnity, null);
        }
    }

    private void OnInitComplete()
    {
        UILogView.Log(string.Format("[FacebookSDK] IsLoggedIn='{0}' IsInitialized='{1}'", FB.IsLoggedIn, FB.IsInitialized), false);
        if (actionOnInitDone != null)
        {
            if (FB.IsInitialized)
            {
                actionOnInitDone(true);
            }
            else
            {
                actionOnInitDone(false);
            }

        }
    }

    /// <summary>
    ///  Did fb resume the game
    /// </summary>
    /// <param name="isGameShown"></param>
    private void OnHideUnity(bool isGameShown)
    {
        if (!isGameShown)
        {
            // Freezes time-scaled game logic while the SDK's UI covers the game; setting 1
            // restores normal speed.
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1;
        }

        UILogView.Log("[FacebookSDK] is game shown: " + isGameShown, false);
    }

    public void Login(Action<bool> onLoginDone)
    {
        // Not initialized: initialize first, then retry Login with the same callback. If
        // initialization fails, that callback is never called.
        if (!FB.IsInitialized)
        {
            Init((result) =>
            {
                if (result)
                {
                    Login(onLoginDone);
                }
            });
        }
        else
        {
            actionOnLoginDone = onLoginDone;
            if (FB.IsInitialized)
            {
                if (!FB.IsLoggedIn)
                {
                    // The Graph call in GetUserInfo asks for the email field, which needs the
                    // email permission requested here.
                    var perms = new List<string>() { "public_profile", "email", "user_friends" };
                    FB.LogInWithReadPermissions(perms, OnLoginDone);
                }
                else
                {
                    // Already logged in: the dialog is skipped and the email fetch completes the
                    // login callback.
                    GetUserInfo();
                }
            }
        }
    }

    /// <summary>
    /// Invoke after facebook login callback
    /// </summary>
    /// <param name="result"></param>
    private void OnLoginDone(ILoginResult result)
    {
        // Success continues only through GetUserInfo. Every other outcome, including a logged-in
        // user with no current token, falls through and reports false.
        if (FB.IsLoggedIn)
        {
            accessToken = AccessToken.CurrentAccessToken;
            if (accessToken != null)
            {
                string permissions = string.Empty;
                // Joins the permissions with a trailing comma for logging only.
                foreach (string perm in accessToken.Permissions)
                {
                    permissions += perm + ",";
                }

                UILogView.Log("[Facebook] LoginCallback: " + permissions, false);
                UILogView.Log("[Facebook] LoginCallback: " + accessToken.UserId, false);

                GetUserInfo();
                return;
            }

        }
        else if (result == null)
        {
            UILogView.LogError("[Facebook] LoginCallback: " + result);
        }
        else if (!string.IsNullOrEmpty(result.Error))
        {
            UILogView.LogError("[Facebook] LoginCallback: " + result.Error);
        }
        else if (result.Cancelled)
        {
            UILogView.LogError("[Facebook] LoginCallback: " + "User cancelled login");
        }

        if (actionOnLoginDone != null)
        {
            actionOnLoginDone(false);
        }
    }

    /// <summary>
    /// Request for email
    /// </summary>
    public void GetUserInfo()
    {
        try
        {
            // Requests only the email field; OnGetUserInfoDone handles the answer and completes
            // the login callback.
            FB.API("me?fields=email", HttpMethod.GET, OnGetUserInfoDone);
        }
        catch (Exception ex)
        {
            UILogView.LogError("[Facebook] GetUserInfo: " + ex.Message);
        }
    }

    private void OnGetUserInfoDone(IGraphResult result)
    {
        try
        {
            if (result != null && string.IsNullOrEmpty(result.Error))
            {
                // JsonUtility copies matching JSON keys onto UserData's serializable fields; keys
                // it cannot match are ignored.
                userData = JsonUtility.FromJson<UserData>(result.RawResult);
                if (userData != null && !string.IsNullOrEmpty(userData.email))
                {
                    UILogView.Log("[Facebook] OnGetInfoDone: Done: " + userData.email, false);
                    isAdmin = ValidateAdmin(userData);

                    if (actionOnLoginDone != null)
                    {
                        actionOnLoginDone(true);
                    }
                    return;
                }
                else
                {
                    UILogView.LogError("[Facebook] OnGetInfoDone: Error: " + result.RawResult);
                }
            }
            else if (!string.IsNullOrEmpty(result.Error))
            {
                UILogView.LogError("[Facebook] OnGetInfoDone: Error: " + result.Error);
            }
            else
            {
                UILogView.LogError("[Facebook] OnGetInfoDone: Cancelled: " + result.Cancelled);
            }
        }
        catch (Exception ex)
        {
            UILogView.LogError("[Facebook] OnGetInfoDone: Exception: " + ex.Message);
        }

        // Every failure path, including caught exceptions, ends here and reports false.
        if (actionOnLoginDone != null)
        {
            actionOnLoginDone(false);
        }
    }

    public void Share(Action<bool> onShareDone, string url, string title, string description, string urlImage)
    {
        actionOnShareDone = onShareDone;
        // A null or empty image URL is sent as null. A malformed url makes new Uri throw out of
        // Share before the SDK is called.
        FB.ShareLink(new Uri(url), title, description, string.IsNullOrEmpty(urlImage) ? null : new Uri(urlImage), OnShareDone);
    }

    private void OnShareDone(IShareResult result)
    {
        try
        {
            if (result != null && string.IsNullOrEmpty(result.Error))
            {
                UILogView.Log("[Facebook] OnShareDone: Done: " + result.RawResult, false);
                // Success needs no error and a parsed result whose cancelled field is false;
                // JsonUtility leaves a missing cancelled key at false.
                resultData data = JsonUtility.FromJson<resultData>(result.RawResult);
                if (data != null)
                {
                    if (!data.cancelled)
                    {
                        if (actionOnShareDone != null)
                        {
                            actionOnShareDone(true);
                        }
                        return;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(result.Error))
            {
                UILogView.LogError("[Facebook] OnShareDone: Error: " + result.Error);
            }
            else
            {
                UILogView.LogError("[Facebook] OnShareDone: Cancelled: " + result.Cancelled);
            }
        }
        catch (Exception ex)
        {
            UILogView.LogError("[Facebook] OnShareDone: Exception: " + ex.Message);
        }

        if (actionOnShareDone != null)
        {
            actionOnShareDone(false);
        }
    }

    public void Invite(Action<bool> onInviteDone)
    {
        actionOnInviteDone = onInviteDone;
        // The result is judged in OnInviteDone by the same rules as a share.
        FB.Mobile.AppInvite(new Uri("https://fb.me/APP_LINK_ID"), null, OnInviteDone);
    }

    private void OnInviteDone(IAppInviteResult result)
    {
        try
        {
            if (result != null && string.IsNullOrEmpty(result.Error))
            {
                UILogView.Log("[Facebook] OnInviteDone: Done: " + result.RawResult, false);
                resultData data = JsonUtility.FromJson<resultData>(result.RawResult);
                if (data != null)
                {
                    if (!data.cancelled)
                    {
                        if (actionOnInviteDone != null)
                        {
                            actionOnInviteDone(true);
                        }
                        return;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(result.Error))
            {
                UILogView.LogError("[Facebook] OnInviteDone: Error: " + result.Error);
            }
            else
            {
                UILogView.LogError("[Facebook] OnInviteDone: Cancelled: " + result.Cancelled);
            }
        }
        catch (Exception ex)
        {
            UILogView.LogError("[Facebook] OnInviteDone: Exception: " + ex.Message);
        }

        if (actionOnInviteDone != null)
        {
            actionOnInviteDone(false);
        }
    }

    public void Logout()
    {
        // Does nothing unless the SDK is both initialized and logged in. The static accessToken
        // and userData keep their values either way.
        if (FB.IsInitialized && FB.IsLoggedIn)
        {
            FB.LogOut();
        }
    }

    /// <summary>
    /// Validate account is in admin list
    /// </summary>
    /// <param name="userData"></param>
    /// <returns></returns>
    public bool ValidateAdmin(UserData userData)
    {
        // The user is an admin when GameConfig.admin contains their email; missing user data,
        // config or list all give false.
        if (userData != null)
        {
            if (GameUIManager.GameConfig != null)
            {
                if (GameUIManager.GameConfig.admin != null)
                {
                    if (GameUIManager.GameConfig.admin.Contains(userData.email))
                        return true;
                }
            }
        }
        return false;
    }
}
/// <summary>
/// Receives the raw JSON of share and invite results; of these fields only cancelled is checked.
/// </summary>
[Serializable]
public class resultData
{
    public bool posted;
    public bool didComplete;
    public bool cancelled;
    public string callback_id;
}
