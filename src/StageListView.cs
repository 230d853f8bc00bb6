/*
 * Builds and refreshes a vertical scroller of StageViewSnap items, one for each track that has a
 * matching stage, and publishes the item the scroller has settled on. FillData creates missing
 * items, refreshes existing ones and links each item's line to the next. The static ResetView
 * empties the list through the instance set in Awake and can refill it. GetCurrentStage copies the
 * focused item into GameUIManager's current stage, track and view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI.Extensions;


public class StageListView : MonoBehaviour
{
    public UIVerticalScroller uiListView;

    public Sprite[] rankStage;
    public Sprite[] statusStage;

    /// <summary>
    /// Items are stored in creation order, which the line linking relies on. After a reset, this is
    /// ascending track index.
    /// </summary>
    List<StageViewSnap> listView = new List<StageViewSnap>();

    public static StageListView instance;
    public void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// A track is listed only when a stage has both its id and its index. A new item gets the
    /// current list count as its position, so the third item created gets 2; existing items are
    /// refreshed with -1.
    /// </summary>
    public void FillData(bool reset, Action<bool> actionOnDone = null)
    {
        if (reset)
        {
            ResetView(false);
        }

        if (GameUIManager.UserData != null && GameUIManager.UserData.stages != null && GameUIManager.UserData.tracks != null)
        {
            foreach (var track in GameUIManager.UserData.tracks.OrderBy(x => x.index))
            {
                try
                {
                    var stage = GameUIManager.UserData.stages.FirstOrDefault(x => x.id == track.id && x.index == track.index);
                    if (stage != null)
                    {
                        var item = listView.FirstOrDefault(x => x.stage.id == track.id && x.track.index == track.index);
                        if (item == null)
                        {
                            item = uiListView.GetUIView<StageViewSnap>(uiListView.GetDetailView());
                            item.FillData(stage, track, (listView.Count));
                            listView.Add(item);

                            uiListView.AddChild(item.gameObject, isCached: true);
                        }
                        else
                        {
                            item.FillData(stage, track, -1);
                        }
                    }
                }
                catch(Exception e)
                {
                    UILogView.LogError("[StageListView] UpdateLayout: " + e.Message);
                }
            }

            //Draw the line between the tracks
            for (int i = 0; i < listView.Count - 1; i++)
            {
                listView[i].line.pointFrom = listView[i].imageInSide.rectTransform;
                listView[i].line.pointTo = listView[i + 1].imageInSide.rectTransform;
            }
        }

        // actionOnDone receives true even when user data is missing and nothing was built.
        if (actionOnDone != null)
        {
            actionOnDone(true);
        }
    }

    /// <summary>
    /// Does nothing when no instance has woken. With fillData set, it rebuilds through FillData
    /// without a second reset.
    /// </summary>
    public static void ResetView(bool fillData)
    {
        if (instance != null)
        {
            foreach (var item in instance.listView)
            {
                Destroy(item);
            }

            instance.listView.Clear();
            instance.uiListView.RemoveAllChildren(true);

            if(fillData)
            {
                instance.FillData(reset: false);
            }
        }
    }

    /// <summary>
    /// Skipped while the scroller is still moving. The focused item is published when there is no
    /// current track, when music is not playing, or when the music belongs to a different track.
    /// Landing again on the track whose music is playing changes nothing.
    /// </summary>
    public void GetCurrentStage()
    {
        if (!uiListView.isChanging)
        {
            var snap = uiListView.GetCurrentView<StageViewSnap>();
            if (snap != null)
            {
                if (GameUIManager.curTrack == null || (UIManager.instance.musicAudioSource.isPlaying == false || (UIManager.instance.musicAudioSource.isPlaying == true && GameUIManager.curTrack != null && GameUIManager.curTrack.id != snap.track.id)))
                {
                    // The stage returned by CheckTrackUnlock replaces the one on the item before
                    // it becomes curStage.
                    snap.stage = GameUIManager.CheckTrackUnlock(snap.stage);

                    GameUIManager.instance.imageLoad.fillAmount = 0;

                    GameUIManager.curStage = snap.stage;
                    GameUIManager.curTrack = snap.track;
                    GameUIManager.curStageView = snap;

                    GameUIManager.curStageView.FillData(snap.stage, snap.track, -1);

                    // The speed slider is set only when MapRegenaration has one.
                    if(MapRegenaration.instance.speedSlider != null)
                    {
                        MapRegenaration.instance.speedSlider.SetValueScaled(snap.track.speed);
                    }

                    GameUIManager.instance.textStatus.text = string.Empty;

                    snap.SetFocus();
                }
            }
        }
    }
}
