/*
 * Controls the character selection list: it holds the CharacterView items, works out each one's
 * star threshold and index, and tracks how many characters are unlocked. Awake collects the player
 * objects and trails of active views into static lists; FillData then merges saved CharacterData
 * by id, sets thresholds, refreshes each view and registers new entries in the user data. Other
 * code reads the chosen character through charaterIndex, and payments go through OnPay, which
 * unlocks the current view once its paid progress reaches its cost. Static fields share the
 * current selection and unlock count with CharacterView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CharacterListView : MonoBehaviour
{
    [SerializeField]
    GameObject notice;

    [Header("Info unlock")]
    [SerializeField]
    GameObject infoGroup;
    [SerializeField]
    Text infoStatus;
    [SerializeField]
    Text infoVideo;
    [SerializeField]
    AdIronSourceVideoRewardHelper videoAds;

    /// <summary>
    /// Multiplier applied to the growing star sum in FillData; a larger value makes later
    /// characters need more stars.
    /// </summary>
    [SerializeField]
    float discount = 0.61f;

    public List<CharacterView> characterViewList;
    /// <summary>
    /// Built in Awake from active views that have a player, in list order; charaterIndex is clamped
    /// to its bounds.
    /// </summary>
    public static List<GameObject> playerList;
    public static List<PlayerTrail> trailList;

    public static Transform currentCharTransform;
    public static Transform suggestTransform;

    public static CharacterListView instance;

    private void Awake()
    {
        instance = this;

        playerList = new List<GameObject>();
        trailList = new List<PlayerTrail>();
        for (int i = 0; i < characterViewList.Count; i++)
        {
            CharacterView c = characterViewList[i];
            // Inactive views and views without a player are left out, so positions here can differ
            // from positions in characterViewList.
            if (c.gameObject.activeSelf && c.player != null)
            {
                playerList.Add(c.player);
                if (c.playerTrail)
                    trailList.Add(c.playerTrail);
            }
        }

        // Restores the unlocked count seen last time, so CheckNewUnlock can tell whether more
        // characters have been unlocked since.
        chasUnlock = PlayerPrefs.GetInt("chasUnlock", 0);
    }

    public void FillData()
    {
        int totalStar = 0;
        int activeCount = 0;
        if (GameUIManager.UserData != null && GameUIManager.UserData.chars != null && GameUIManager.UserData.chars.Any())
        {
            foreach (CharacterView view in characterViewList)
            {
                // Saved data replaces a view's inspector data only when the ids match; saved ids
                // with no view are ignored.
                CharacterData data = GameUIManager.UserData.chars.FirstOrDefault(x => x.id == view.data.id);
                if (data != null)
                {
                    view.data = data;
                }
            }
        }
        else
            GameUIManager.UserData.chars = new List<CharacterData>();

        foreach (CharacterView view in characterViewList)
        {
            view.notice.SetActive(false);
            // The star threshold grows with position. For active views k=0,1,2,3 the sum
            // activeCount+totalStar is 0,1,3,6, so with discount 0.61 the thresholds are 0,0,1,3.
            view.data.unlockFree = Mathf.FloorToInt((activeCount + totalStar) * discount);
            // The first active view gets -1; the index >= 0 filters in CheckNewUnlock and
            // charaterIndex and index > 0 in SuggestChar keep it out of counting, random picks and
            // suggestions.
            view.data.index = activeCount - 1;
            // unlockFree and index must be set before this call, because view.FillData decides the
            // unlock state and the selected toggle from them.
            view.FillData();

            // Views not yet in the saved list are added by reference, so later changes to
            // view.data also change the saved data.
            if (GameUIManager.UserData.chars.Any(x => x.id == view.data.id) == false)
                GameUIManager.UserData.chars.Add(view.data);

            if (view.gameObject.activeSelf)
            {
                totalStar += activeCount;
                activeCount++;
            }

        }

        CheckNewUnlock();
        UpdateInfo();

    }

    public void CheckNewUnlock()
    {
        if (GameUIManager.UserData != null && GameUIManager.UserData.chars != null)
        {
            // Only characters with index >= 0 count, which leaves out the first active view.
            int unlockCount = GameUIManager.UserData.chars.Count(x => x.index >= 0 && x.isUnlocked);

            // The notice shows only when the count rose since the last call; the new count is
            // saved either way, so each rise shows it once.
            ShowNotice(chasUnlock < unlockCount);

            chasUnlock = unlockCount;
            PlayerPrefs.SetInt("chasUnlock", chasUnlock);
            PlayerPrefs.Save();
        }
    }

    public void SuggestChar()
    {
        List<CharacterView> lockedViews = characterViewList.Where(x => x.data.index > 0 && x.data.isUnlocked == false).ToList();
        // Suggests only while more than two locked characters with index above 0 remain, picking
        // one at random.
        if (lockedViews != null && lockedViews.Count > 2)
        {
            int index = UnityEngine.Random.Range(0, lockedViews.Count);
            lockedViews[index].notice.SetActive(true);
            suggestTransform = lockedViews[index].notice.transform;
        }
    }

    /// <summary>
    /// Starts at 1 but Awake overwrites it from PlayerPrefs with a default of 0.
    /// </summary>
    public static int chasUnlock = 1;

    public void ShowNotice(bool show)
    {
        notice.SetActive(show);
    }

    public static int charaterIndex
    {
        get
        {
            // A negative currentChar means random: pick among unlocked characters and take the
            // picked one's data index, as a chosen character's currentChar is.
            int index = 0;
            if (GameUIManager.UserData.currentChar >= 0)
            {
                index = GameUIManager.UserData.currentChar;
            }
            else
            {
                try
                {
                    // Random.Range with ints excludes the upper bound, so with chasUnlock 3 the
                    // pick is 0, 1 or 2. If the unlocked list is shorter than the pick, indexing
                    // throws and the catch falls back to 0.
                    int indexRnd = UnityEngine.Random.Range(0, chasUnlock);
                    List<CharacterData> unlockedChars = GameUIManager.UserData.chars.Where(x => x.index >= 0 && x.isUnlocked).ToList();
                    index = unlockedChars[indexRnd].index;
                }
                catch (Exception e)
                {
                    Debug.LogError("CharaterIndex: " + e.Message);
                    index = 0;
                }
            }

            // Clamped into the player list; with four players, 7 becomes 3 and -1 becomes 0.
            return Mathf.Clamp(index, 0, playerList.Count - 1);
        }
    }


    /// <summary>
    /// Adds paid progress to the selected view; e.g. unlockCost 2 and costUnlock 3 with value 1
    /// reaches 3 and unlocks it.
    /// </summary>
    public void OnPay(int value)
    {
        if (GameUIManager.curCharView == null)
        {
            // Falls back to the first view when nothing has been selected yet.
            GameUIManager.curCharView = characterViewList.FirstOrDefault();
        }

        if (GameUIManager.curCharView != null)
        {
            GameUIManager.curCharView.data.unlockCost += value;
            if (GameUIManager.curCharView.data.unlockCost >= GameUIManager.curCharView.data.costUnlock)
            {
                GameUIManager.curCharView.data.isUnlocked = true;
                GameUIManager.curCharView.FillData();
                // Saving and a new suggestion happen only on the payment that unlocks; smaller
                // payments just refresh the info text.
                GameUIManager.SaveUserData(false);
                SuggestChar();
                UpdateInfo();
            }
            else
            {
                UpdateInfo();
            }
        }
    }

    /// <summary>
    /// Static but reads through instance, so a CharacterListView must have run Awake first.
    /// </summary>
    public static void UpdateInfo()
    {
        if (GameUIManager.curCharView != null)
        {
            if (GameUIManager.curCharView.data.isUnlocked)
            {
                instance.infoGroup.SetActive(false);
            }
            else
            {
                int totalStar = GameUIManager.UserData.stages.Sum(x => x.rank);
                instance.infoStatus.text = LocalizationHelper.Key("Collect") + " <color=#FFCC00>" + totalStar + "/" + GameUIManager.curCharView.data.unlockFree + "*</color> ";
                // Remaining payments are costUnlock minus unlockCost, e.g. 3 - 1 shows 2 left.
                instance.infoVideo.text = "<size=18>" + LocalizationHelper.Key("WatchVideo").ToLower() + "</size>" +
                    "\n<color=#FFCC00>" + (GameUIManager.curCharView.data.costUnlock - GameUIManager.curCharView.data.unlockCost) + "</color> " + LocalizationHelper.Key("left").ToLower();
                instance.infoGroup.SetActive(true);
            }
        }
    }
}
