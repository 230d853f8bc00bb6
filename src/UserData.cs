/*
 * Full local player state: the cloud fields plus the current GameConfig, the track and character
 * lists, and counters for starts, passes, ends, purchases and ad views.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class UserData : PlayerOnCloud
{
    public GameConfig gameConfig;

    public List<Track> tracks;

    public List<CharacterData> chars;

    /// <summary>
    /// Set to DateTime.Now.Ticks, local time in 100-nanosecond units, when the object is created.
    /// </summary>
    public long firstTimeOpen = DateTime.Now.Ticks;

    public int totalStart;

    public int totalPass;

    public int totalEnd;

    public int iapSuccess;

    public int adsBannerImpression;

    public int adsBannerClick;

    public int adsIntersititialImpression;

    public int adsIntersititialClick;

    public int adsRewardedImpression;

    public int adsRewardedClick;

    public int niceDay;

    public int useContentVer;

    public UserData()
    {
        gameConfig = new GameConfig();
        stages = new List<Stage>();
        tracks = new List<Track>();
        if (chars == null)
        {
            chars = new List<CharacterData>();
        }
        // Must come after the gameConfig assignment, because a new player starts with
        // gameConfig.lifeMax lives, which is 15 by default.
        currentLife = gameConfig.lifeMax;
        currentChar = 0;
        currentMap = 0;
    }
}
