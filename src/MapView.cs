/*
 * Refreshes one map entry. Its toggle turns on when the saved current map index matches its place
 * in the list. It is locked or unlocked by comparing the total of all stage ranks with the map's
 * unlock threshold. An entry with an empty id is always locked and shows coming-soon text. The
 * isUnlocked value written here is what MapListView later counts.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MapView : MonoBehaviour
{
    //Game data
    public MapData data;

    public Toggle mapToggle;
    public Image mainImage;
    public ParticleSystem particleOnBeat;
    public Text description;

    public void FillData()
    {
        // Depends on MapListView.instance having been set in its Awake.
        mapToggle.isOn = GameUIManager.UserData.currentMap == MapListView.instance.mapViewList.IndexOf(this);
        if (mapToggle.isOn)
        {
            GameUIManager.curMapView = this;
        }

        if (!string.IsNullOrEmpty(data.id))
        {
            // Sums the ranks (stars) across all stages; for example, ranks 3, 2 and 0 give 5.
            int currentStar = GameUIManager.UserData.stages.Sum(x => x.rank);
            if (currentStar < data.valueToUnlock)
            {
                data.isUnlocked = false;
                // A non-interactable toggle is ignored by MapListView.Seclect.
                mapToggle.interactable = data.isUnlocked;

                // With 5 stars and a threshold of 10, the middle line reads "5/10*".
                description.text = LocalizationHelper.Key("Collect").ToLower()
                    + "\n<color=#FFCC00>" + currentStar + "/" + data.valueToUnlock + "*</color>\n"
                    + LocalizationHelper.Key("toUnlockIt").ToLower();
            }
            else
            {
                data.isUnlocked = true;
                mapToggle.interactable = data.isUnlocked;
                description.text = string.Empty;
            }
        }
        else
        {
            data.isUnlocked = false;
            mapToggle.interactable = data.isUnlocked;
            description.text = LocalizationHelper.Key("base_ComingSoon").ToLower();
        }
    }
}
