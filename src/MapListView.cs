/*
 * Refreshes every map entry and shows a notice when more maps are unlocked than the count saved in
 * PlayerPrefs. FillData first lets each MapView set its own lock state, and only then does
 * CheckNewUnlock count the unlocked maps. Seclect reads the toggled entry and stores its list
 * index as the current map.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MapListView : MonoBehaviour
{
    public GameObject notice;
    public List<MapView> mapViewList;

    public static MapListView instance;
    int mapsUnlock = 1;

    void Awake()
    {
        instance = this;
        // Defaults to 0 when the key has never been saved.
        mapsUnlock = PlayerPrefs.GetInt("mapsUnlock", 0);
    }

    public void FillData()
    {
        foreach (var item in mapViewList)
        {
            item.FillData();
        }
        CheckNewUnlock();
    }

    public void CheckNewUnlock()
    {
        // The first unlocked map is left out of the count. For example, 3 unlocked maps give 2; if
        // the stored value was 1, the notice shows and 2 is saved.
        int unlockedCount = mapViewList.Count(x => x.data.isUnlocked) - 1;
        ShowNotice(mapsUnlock < unlockedCount);
        mapsUnlock = unlockedCount;
        PlayerPrefs.SetInt("mapsUnlock", mapsUnlock);
        PlayerPrefs.Save();
    }

    public void Seclect()
    {
        MapView mapView = mapViewList.FirstOrDefault(x => x.mapToggle.isOn == true);
        // Requiring interactable skips entries that MapView.FillData marked as locked.
        if (mapView && mapView.mapToggle.isOn && mapView.mapToggle.interactable)
        {
            // The list index stored here is what MapView.FillData compares against to turn the
            // toggle back on.
            GameUIManager.UserData.currentMap = instance.mapViewList.IndexOf(mapView);
            GameUIManager.curMapView = mapView;
            if (mapView.isActiveAndEnabled)
            {
                UIManager.PlaySound("sfx_eyepop");
                AnalyticsHelper.MapClick(mapView.data.id);
            }
        }
    }

    public void ShowNotice(bool show)
    {
        notice.gameObject.SetActive(show);
    }
}
