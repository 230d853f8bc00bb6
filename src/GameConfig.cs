/*
 * Holds the game's tunable settings, which GetGameConfig reads from the database as JSON and
 * UserData keeps. The constructor fills in defaults for a config that was never fetched. Several
 * of the tables are three-element int arrays, and pointBonus holds PointBonus entries.
 */
using System.Collections.Generic;

[System.Serializable]
public class GameConfig
{
    public string appIdAndroid;

    public string lastCheck;

    public string contentUpdateTime;

    public int checkPerHour;

    public int countDieToRate;

    public int countDieToShowAds;

    public int countRebornToShowAds;

    public int discountInHours;

    public int discountEndDayOfWeek;

    public int pointSaveDafault;

    public int[] pointSave;

    public int[] pointStar;

    public int[] coinOnStar;

    public int[] cameraBehaviour;

    public float minPlayerSpeed;

    public int[] minTimePerNoteLevel;

    public PointBonus[] pointBonus;

    public int lifeMax;

    public int lifeBySeconds;

    public int lifeEachWatchAds;

    public int lifeEachPurchase;

    public int lifeInfinityInHour;

    public int starToUnlockNewStage;

    public int unlockDefault;

    public bool showRemoveAdsButton;

    public bool showVIPButton;

    public int mapOffsetAppear;

    public int correctRoadRate;

    public int[] smallRoadRatePerStar;

    public float minDistanceForSmallRoad;

    public int[] jumpRatePerStar;

    /// <summary>
    /// Not set by the constructor, so admin stays null until data assigns it; discountEndDayOfWeek,
    /// showRemoveAdsButton and showVIPButton likewise keep 0 and false.
    /// </summary>
    public List<string> admin;

    /// <summary>
    /// These are the defaults of a fresh config; the UserData constructor reads lifeMax from here,
    /// so a new player starts with 15 lives.
    /// </summary>
    public GameConfig()
    {
        appIdAndroid = string.Empty;
        lastCheck = "0";
        contentUpdateTime = "0";
        checkPerHour = 12;
        countDieToRate = 20;
        countDieToShowAds = 1;
        countRebornToShowAds = 1;
        discountInHours = 48;
        pointSaveDafault = 30;
        pointSave = new int[3] { 0, 30, 60 };
        pointStar = new int[3] { 30, 60, 100 };
        coinOnStar = new int[3] { 10, 30, 50 };
        cameraBehaviour = new int[3] { 0, 1, 2 };
        minPlayerSpeed = 0.1f;
        minTimePerNoteLevel = new int[3] { 50, 85, 100 };
        // Starts with one PointBonus holding that class's defaults: type 3, score 1 and range
        // 0.35.
        pointBonus = new PointBonus[1]
        {
            new PointBonus()
        };
        lifeMax = 15;
        lifeBySeconds = 120;
        lifeEachWatchAds = 15;
        lifeEachPurchase = 50;
        lifeInfinityInHour = 24;
        starToUnlockNewStage = 2;
        unlockDefault = 1;
        mapOffsetAppear = 20;
        correctRoadRate = 20;
        smallRoadRatePerStar = new int[3] { 10, 6, 3 };
        minDistanceForSmallRoad = 3f;
        jumpRatePerStar = new int[3] { 1, 1, 1 };
    }
}
