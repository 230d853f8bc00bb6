/*
 * Tracks an egg-collecting event across stages, where each stage id can yield one egg. The
 * collected ids are saved as a pipe-separated string in PlayerPrefs. Their count selects the next
 * progress threshold, and after the last threshold progress becomes 1000.
 */
using System.Linq;
using UnityEngine;

public class EggsEventHelper : MonoBehaviour
{
    private static readonly string EATER_STAGE = "EATER_STAGE";

    private static EggsEventHelper instance;

    public int[] eggsProgress = { 25, 40, 55, 70, 85, 100 };

    public int currentProgressIndex = 0;

    public string eggsStage = string.Empty;

    public string EVENT_CONTENT = "EASTER";
    
    public static string GetEventContent(int index)
    {
        // The index is clamped to the string, e.g. index 10 with "EASTER" returns "R".
        var i = Mathf.Clamp(index, 0, instance.EVENT_CONTENT.Length - 1);
        return instance.EVENT_CONTENT[i] + string.Empty;
    }

    private int currentProgress;

    public static int CurrentProgress { get { return instance.currentProgress; } }

    public static bool IsStageValid(string currStageId)
    {
        // True unless the id already appears in the saved stage string.
        return instance.currentProgress <= 1000 && !instance.eggsStage.Contains(currStageId);
    }

    public static int TakeEgg(string currStageId)
    {
        // Returns the egg index from before the increment, e.g. taking the sixth egg returns 5 and
        // sets progress to 1000.
        var i = instance.currentProgressIndex;
        instance.eggsStage += currStageId + "|";
        instance.currentProgressIndex++;
        if (instance.currentProgressIndex >= instance.eggsProgress.Length)
            instance.currentProgress = 1000;
        else
            instance.currentProgress = instance.eggsProgress[instance.currentProgressIndex];

        PlayerPrefs.SetString(EATER_STAGE, instance.eggsStage);
        PlayerPrefs.Save();
        return i;
    }

    public static void Reset()
    {
        instance.eggsStage = string.Empty;
        instance.currentProgressIndex = 0;
        instance.currentProgress = instance.eggsProgress[instance.currentProgressIndex];
        // DeleteAll clears every PlayerPrefs key, not only this event's.
        PlayerPrefs.DeleteAll();
    }

    // Use this for initialization
    void Awake()
    {
        instance = this;
        eggsStage = PlayerPrefs.GetString(EATER_STAGE, string.Empty);
        var stageIds = eggsStage.Split('|');
        if (string.IsNullOrEmpty(eggsStage ) )
            currentProgressIndex = 0;
        else
        currentProgressIndex = stageIds.Count(x => !string.IsNullOrEmpty(x));
        if (instance.currentProgressIndex >= instance.eggsProgress.Length)
            instance.currentProgress = 1000;
        else
            instance.currentProgress = instance.eggsProgress[instance.currentProgressIndex];
    }
}
