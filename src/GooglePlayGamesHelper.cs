using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public partial class GooglePlayGamesHelper : MonoBehaviour
{
    public static bool isInitialized;
    public static bool isBusy;
    public static GooglePlayGamesHelper instance;
    public bool initializeAtStart = true;
    public string saveName;
    public Toggle authenticatedToggle;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        if (initializeAtStart)
            Initialize();
    }

    public static bool IsAuthenticated()
    {
#if UNITY_ANDROID
        return isInitialized && Social.localUser != null ? Social.localUser.authenticated : false;    
#else
        return false;
#endif
    }

    public void AuthenticatedCheck()
    {
#if UNITY_ANDROID
        if (Social.localUser != null && Social.localUser.authenticated != authenticatedToggle.isOn)
            authenticatedToggle.isOn = Social.localUser.authenticated;
#endif
    }

    public void SignIn()
    {
#if UNITY_ANDROID
        SignIn(null);
#endif
    }

    public void SignIn(Action<bool> actionOnDone)
    {
#if UNITY_ANDROID
        if (isInitialized)
        {
            try
            {
                Initialize();
                if (!Social.localUser.authenticated)
                {
                    Social.localUser.Authenticate((bool success) =>
                    {
                        if (success)
                        {
                            try
                            {
                                ((PlayGamesPlatform)Social.Active).SetGravityForPopups(Gravity.TOP);
                            }
                            catch (Exception ex)
                            {
                                UILogView.LogError("[GPGHelper] Authenticate: " + ex.Message);
                            }
                        }
                        authenticatedToggle.isOn = Social.localUser.authenticated;
                        UILogView.Log("[GPGHelper] Authenticate: " + success);
                        PlayerPrefs.SetInt("authenticated", success ? 1 : 0);
                        PlayerPrefs.Save();

                        if (actionOnDone != null)
                            actionOnDone(success);
                    });
                }
                else
                {
                    authenticatedToggle.isOn = Social.localUser.authenticated;
                    UILogView.Log("[GPGHelper] Authenticate: " + Social.localUser.authenticated);
                    PlayerPrefs.SetInt("authenticated", Social.localUser.authenticated ? 1 : 0);
                    PlayerPrefs.Save();

                    if (actionOnDone != null)
                        actionOnDone(Social.localUser.authenticated);
                }
            }
            catch (Exception ex)
            {
                authenticatedToggle.isOn = Social.localUser.authenticated;
                UILogView.LogError("[GPGHelper] Authenticate: " + ex.Message);
                PlayerPrefs.SetInt("authenticated", Social.localUser.authenticated ? 1 : 0);
                PlayerPrefs.Save();

                if (actionOnDone != null)
                    actionOnDone(Social.localUser.authenticated);
            }
        }
#endif
    }

    public void SignOut()
    {
#if UNITY_ANDROID
        if (isInitialized)
        {
            try
            {
                PlayGamesPlatform.Instance.SignOut();
                authenticatedToggle.isOn = Social.localUser.authenticated;
                UILogView.Log("[GPGHelper] SignOut");
            }
            catch (Exception ex)
            {
                UILogView.LogError("[GPGHelper] SignOut: " + ex.Message);
            }
        }
#endif
    }

    public void GetStats()
    {
#if UNITY_ANDROID
        SignIn(OnStats);
#endif
    }

    static void OnStats(bool isSignedIn)
    {
        UILogView.Log("[GPGHelper] GetStats ");
        ((PlayGamesLocalUser)Social.localUser).GetStats((CommonStatusCodes status, PlayerStats stats) =>
            {
                UILogView.Log("[GPGHelper] GetStats " + status);
            });
    }

    #region Leaderboard
    public void LeaderboardAddScore(Action<bool> actionOnDone, string id, long score, bool requireSignIn = false)
    {
#if UNITY_ANDROID
        if (isInitialized)
        {
            UILogView.Log("[GPGHelper] LeaderboardAddScore: " + id + " score: " + score);
            try
            {
                if (Social.localUser.authenticated)
                {
                    Social.ReportScore(score, id, (bool success) =>
                        {
                            if (actionOnDone != null)
                                actionOnDone(success);
                            UILogView.Log("[GPGHelper] LeaderboardAddScore: " + success);
                        });
                }
                else if (requireSignIn)
                {
                    SignIn((bool isSignedIn) =>
                        {
                            if (isSignedIn)
                            {
                                Social.ReportScore(score, id, (bool success) =>
                                    {
                                        if (actionOnDone != null)
                                            actionOnDone(success);
                                        UILogView.Log("[GPGHelper] LeaderboardAddScore: " + success);
                                    });
                            }
                            else if (actionOnDone != null)
                                actionOnDone(false);
                        });
                }
            }
            catch (Exception ex)
            {
                if (actionOnDone != null)
                    actionOnDone(false);
                UILogView.Log("[GPGHelper] LeaderboardAddScore: " + ex.Message);
            }
        }
#endif
    }

    public void LeaderboardUIShow(string id)
    {
#if UNITY_ANDROID
        SignIn((bool isSigned) =>
            {
                if (isSigned)
                {
                    try
                    {
                        PlayGamesPlatform.Instance.ShowLeaderboardUI(id, (UIStatus status) =>
                            {
                                UILogView.Log("[GPGHelper] LeaderboardUIShow: " + status);
                            });
                    }
                    catch (Exception ex)
                    {
                        UILogView.LogError("[GPGHelper] LeaderboardUIShow: " + ex);
                    }
                }
            });
#endif
    }

    public void LeaderBoardShowData(string id)
    {
#if UNITY_ANDROID
        var lb = PlayGamesPlatform.Instance.GetLeaderboard(id);
        SignIn((isSignedIn) =>
            {
                UILogView.Log("[GPGHelper] LeaderBoardShowData: " + isSignedIn);
                if (isSignedIn)
                {
                    LeaderBoardLoadUsersAndDisplay(lb);
                }
            });
#endif
    }

    void LeaderBoardLoadUsersAndDisplay(ILeaderboard lb)
    {
        UILogView.Log("[GPGHelper]: LeaderBoardLoadUsersAndDisplay: Count: " + lb.scores.Count());
        List<string> belongIdList = new List<string>();
        foreach (IScore score in lb.scores)
            belongIdList.Add(score.userID);
        Social.LoadUsers(belongIdList.ToArray(), (IUserProfile[] users) =>
            {
                string msg = "LeaderBoardLoadUsersAndDisplay : " + lb.title + " count = " + lb.scores.Length;
                foreach (IScore score in lb.scores)
                {
                    IUserProfile user = users.FirstOrDefault(x => x.id == score.userID);
                    if (user != null)
                        msg += "\n" + score.formattedValue + " by " + (user != null ? user.userName : "**Unk_" + score.userID + "**");
                }
                UILogView.Log("[GPGHelper] " + msg);
            });
    }

    #endregion

    #region Achievements

    public void AchievementIncrementing(Action<bool> actionOnDone, string id, int step, bool requireSignIn = false)
    {
#if UNITY_ANDROID
        if (isInitialized)
        {
            UILogView.Log("[GPGHelper] AchievementIncrementing: " + id + " step: " + step);
            try
            {
                if (Social.localUser.authenticated)
                {
                    Achievement achie = PlayGamesPlatform.Instance.GetAchievement(id);
                    if (achie != null && !achie.IsUnlocked)
                    {
                        if (achie.IsIncremental)
                        {
                            PlayGamesPlatform.Instance.IncrementAchievement(id, step, (bool success) =>
                                {
                                    UILogView.Log("[GPGHelper] AchievementIncrementing: " + achie.Name + " " + success);
                                    if (actionOnDone != null)
                                        actionOnDone(success);
                                });
                        }
                        else
                        {
                            PlayGamesPlatform.Instance.UnlockAchievement(id, (bool success) =>
                                {
                                    UILogView.Log("[GPGHelper] AchievementIncrementing: " + achie.Name + " " + success);
                                    if (actionOnDone != null)
                                        actionOnDone(success);
                                });
                        }
                    }
                    else if (actionOnDone != null)
                        actionOnDone(achie != null);
                }
                else if (requireSignIn)
                {
                    SignIn((bool isSignedIn) =>
                        {
                            if (isSignedIn)
                            {
                                AchievementIncrementing(actionOnDone, id, step);
                            }
                            else if (actionOnDone != null)
                                actionOnDone(false);
                        });
                }
            }
            catch (Exception ex)
            {
                UILogView.Log("[GPGHelper] AchievementIncrementing: " + ex.Message);
                if (actionOnDone != null)
                    actionOnDone(false);
            }
        }
#endif
    }

    public void AchievementsShow()
    {
#if UNITY_ANDROID
        SignIn(OnAchievementsShow);
#endif
    }

    static void OnAchievementsShow(bool isSignedIn)
    {
        if (isSignedIn)
            Social.ShowAchievementsUI();
    }

    #endregion

    #region GameSaved

    public void SaveGameData<T>(Action<int> actionOnDone, object data) where T : class
    {
#if UNITY_ANDROID
        if (isInitialized)
        {
            SignIn((isSignedIn) =>
                {
                    if (isSignedIn)
                        SaveCloud<T>(actionOnDone, data);
                    else
                        actionOnDone((int)SavedGameRequestStatus.AuthenticationError);
                });
        }
#endif
    }

    public void LoadGameData<T>(Action<int, T> actionOnDone) where T : class
    {
#if UNITY_ANDROID
        if (isInitialized)
        {
            SignIn((isSignedIn) =>
                {
                    if (isSignedIn)
                        LoadCloud<T>(actionOnDone);
                    else
                        actionOnDone((int)SavedGameRequestStatus.AuthenticationError, null);
                });
        }
#endif
    }

    void SaveCloud<T>(Action<int> actionOnDone, object data) where T : class
    {
        UILogView.Log("[GPGHelper] SaveCloud");
        try
        {
            ((PlayGamesPlatform)Social.Active).SavedGame.OpenWithManualConflictResolution(saveName, DataSource.ReadCacheOrNetwork, true, ResolveConflict, (SavedGameRequestStatus status, ISavedGameMetadata metadata) =>
                {
                    OnSavedGameOpened<T>(actionOnDone, data, status, metadata);
                });
        }
        catch (Exception ex)
        {
            actionOnDone((int)SavedGameRequestStatus.InternalError);
            UILogView.LogError("[GPGHelper] SaveCloud: " + ex);
        }
    }

    void LoadCloud<T>(Action<int, T> actionOnDone) where T : class
    {
        UILogView.Log("[GPGHelper] LoadCloud");
        try
        {
            ((PlayGamesPlatform)Social.Active).SavedGame.OpenWithManualConflictResolution(saveName, DataSource.ReadCacheOrNetwork, true, ResolveConflict, (SavedGameRequestStatus status, ISavedGameMetadata metadata) =>
                {
                    OnLoadedGameOpened<T>(actionOnDone, status, metadata);
                });
        }
        catch (Exception ex)
        {
            actionOnDone((int)SavedGameRequestStatus.InternalError, null);
            UILogView.LogError("[GPGHelper] LoadCloud: " + ex);
        }
    }

    void ResolveConflict(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData, ISavedGameMetadata unmerged, byte[] unmergedData)
    {
        if (originalData == null)
        {
            resolver.ChooseMetadata(unmerged);
        }
        else if (unmergedData == null)
        {
            resolver.ChooseMetadata(original);
        }
        else
        {
            UILogView.Log("[GPGHelper] SaveCloud ResolveConflict" +
            "\n original LastModifiedTimestamp: " + original.LastModifiedTimestamp +
            "\n unmergedData LastModifiedTimestamp: " + unmerged.LastModifiedTimestamp);

            if (original.LastModifiedTimestamp > unmerged.LastModifiedTimestamp)
            {
                resolver.ChooseMetadata(original);
            }
            else if (unmerged.LastModifiedTimestamp > original.LastModifiedTimestamp)
            {
                resolver.ChooseMetadata(unmerged);
            }
            else
            {
                resolver.ChooseMetadata(original);
            }
        }
    }

    void OnSavedGameOpened<T>(Action<int> actionOnDone, object data, SavedGameRequestStatus status, ISavedGameMetadata game) where T : class
    {
        UILogView.Log("[GPGHelper] OnSavedGameOpened " + status);
        if (status == SavedGameRequestStatus.Success)
        {
            OnSaveGameDone<T>(actionOnDone, data, game);
        }
        else
        {
            actionOnDone((int)status);
        }
    }

    void OnLoadedGameOpened<T>(Action<int, T> actionOnDone, SavedGameRequestStatus status, ISavedGameMetadata game) where T : class
    {
        UILogView.Log("[GPGHelper] OnLoadedGameOpened " + status);
        if (status == SavedGameRequestStatus.Success)
        {
            OnLoadGameDone<T>(actionOnDone, game);
        }
        else
        {
            actionOnDone((int)status, null);
        }
    }

    void OnSaveGameDone<T>(Action<int> actionOnDone, object data, ISavedGameMetadata game) where T : class
    {
        UILogView.Log("[GPGHelper] OnSaveGameDone");
        if (data != null && game != null)
        {
            byte[] savedData = System.Text.Encoding.UTF8.GetBytes(ToString<T>(data));
            SavedGameMetadataUpdate updatedMetadata = new SavedGameMetadataUpdate.Builder().Build();
            ((PlayGamesPlatform)Social.Active).SavedGame.CommitUpdate(game, updatedMetadata, savedData, (SavedGameRequestStatus status, ISavedGameMetadata metaData) =>
                {
                    UILogView.Log("[GPGHelper] OnSaveGameDone Read: " + status + "   " + metaData.LastModifiedTimestamp);
                    if (actionOnDone != null)
                        actionOnDone((int)status);
                });
        }
        else if (actionOnDone != null)
            actionOnDone(-1);
    }

    void OnLoadGameDone<T>(Action<int, T> actionOnDone, ISavedGameMetadata game) where T : class
    {
        UILogView.Log("[GPGHelper] OnLoadGameDone");
        ((PlayGamesPlatform)Social.Active).SavedGame.ReadBinaryData(game, (SavedGameRequestStatus status, byte[] savedData) =>
            {
                UILogView.Log("[GPGHelper] OnLoadGameDone Read: " + status + " Length: " + savedData.Length + " LastModified: " + game.LastModifiedTimestamp);
                if (status == SavedGameRequestStatus.Success && savedData.Length > 0)
                {
                    string data = System.Text.Encoding.UTF8.GetString(savedData);
                    actionOnDone((int)status, (T)ToObject<T>(data));
                }
                else
                {
                    actionOnDone((int)status, null);
                }
            });
    }
    #endregion

    public void DeleteGameData(Action<int> actionOnDone)
    {
#if UNITY_ANDROID
        if (isInitialized)
        {
            ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
            savedGameClient.OpenWithAutomaticConflictResolution(saveName, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLastKnownGood,
                (SavedGameRequestStatus status, ISavedGameMetadata game) =>
                    {
                        DeleteSavedGame(actionOnDone, status, game);
                    });
        }
#endif
    }

    void DeleteSavedGame(Action<int> actionOnDone, SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            PlayGamesPlatform.Instance.SavedGame.Delete(game);
        }
        UILogView.Log("[GPGHelper] DeleteSavedGame " + status);
        if (actionOnDone != null)
            actionOnDone((int)status);
    }

    string ToString<T>(object data) where T : class
    {
        if (data != null)
        {
            try
            {
                return JsonUtility.ToJson((T)data);
            }
            catch (Exception ex)
            {
                UILogView.LogError("[GPGHelper] ToString: " + ex.Message + "\n" + ex.StackTrace);
                return null;
            }
        }
        return null;
    }

    object ToObject<T>(string data) where T : class
    {
        try
        {
            return JsonUtility.FromJson<T>(data);
        }
        catch (Exception ex)
        {
            UILogView.LogError("[GPGHelper] ToObject: " + ex.Message + "\n" + ex.StackTrace);
            return null;
        }
    }
}
