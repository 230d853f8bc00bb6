/// <summary>
/// Adds synced play state to PlayerBase: lives and their countdowns, last stage, chosen character
/// and map, coin and perfect totals, play time, and AB text that starts empty instead of null.
/// </summary>
[System.Serializable]
public class PlayerOnCloud : PlayerBase
{
    public int currentLife;

    public int currentLifeCountDown;

    public long infinityLifeCountDown;

    public int lastPlayStage;

    public string lastPlayStageId;

    public bool isRated;

    public int currentChar;

    public int currentMap;

    public int totalCoin;

    public long totalPerfect;

    public long totalTimePlay;

    public string ABtesting = string.Empty;
}
