using GooglePlayGames;
using GooglePlayGames.BasicApi;

public partial class GooglePlayGamesHelper
{
    /// <summary>
    /// Makes Play Games, with saved games, the active social platform; later calls do nothing.
    /// </summary>
    public static void Initialize()
    {
#if UNITY_ANDROID
        if (isInitialized)
            return;
        PlayGamesPlatform.InitializeInstance(new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build());
        PlayGamesPlatform.Activate();
        isInitialized = true;
#endif
    }
}
