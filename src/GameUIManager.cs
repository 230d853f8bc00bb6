/*
 * Drives the game's front end from boot to gameplay. It loads the saved player record, merges
 * remote config and the remote track list into it, pads the track list with id-less entries, and
 * builds one stage per track for the stage list. Choosing a stage downloads its audio and MIDI,
 * hands the notes to the map generator and swaps canvases; any failure rolls back to the stage
 * list with an error toast. State is shared through static fields (UserData, curTrack, curStage,
 * instance), so Awake has to publish instance and DoLoadGameData has to finish before saves,
 * purchases, cloud sync or remote-config getters read UserData.
 */
using Evvezo.CrossPromotion;
using Evvezo.Utils;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using GooglePlayGames.BasicApi.SavedGame;

public partial class GameUIManager : MonoBehaviour
{
    // =================================================================================
    #region USER DATA CONTROLLER
    public Toggle ABToggle;
    public bool easyMode = false;
    [Space(50)]
    public static DateTime lastOpen = DateTime.Now;
    /// <summary>
    /// Hours between the previous save and the latest load. It keeps its earlier value when the
    /// saved updateTime doesn't parse.
    /// </summary>
    public static double lastHoursAgo = 0;
    public static bool isFirstOpen = true;
    /// <summary>
    /// LoadStagesUnlock computes a track's speed as speedMin + level * speedStep, clamped to
    /// [speedMin, speedMax]. With these values level 0 gives 0.12, level 10 gives 0.14, any level
    /// of 30 or more stays at 0.18, and negative levels stay at 0.12.
    /// </summary>
    public static float speedStep = 0.002f;
    public static float speedMin = 0.12f;
    public static float speedMax = 0.18f;
    /// <summary>
    /// A pending stage-list position to scroll to. RefreshCurrentStage consumes any positive value
    /// and resets it to 0. DoLoadGameData sets it to -1 when the last played stage is already
    /// unlocked, and in that case RefreshCurrentStage plays music instead of scrolling.
    /// </summary>
    public static int newTrackUnlock = 0;
    /// <summary>
    /// Baseline that SetUserProperties subtracts from the current star total, so only stars gained
    /// beyond it are reported as collected.
    /// </summary>
    public static int totalStarLastPlay = 0;

    /// <summary>
    /// The single player record every region of this class reads and writes. It is null until
    /// DoLoadGameData assigns it, and SaveUserData sets it back to null on a reset.
    /// </summary>
    public static UserData UserData;

    /// <summary>
    /// The getter dereferences UserData, so it throws a NullReferenceException before a record is
    /// loaded. The setter ignores that case and skips assigning a reference that is already in
    /// place.
    /// </summary>
    public static GameConfig GameConfig
    {
        get { return UserData.gameConfig; }
        set
        {
            if (UserData != null && UserData.gameConfig != value)
            {
                UserData.gameConfig = value;
            }
        }
    }

    // ================================
    private static List<Track> _defaultTrackList;

    /// <summary>
    /// Builds a brand-new list on every read, so callers such as LoadUserData can keep and mutate
    /// the result without affecting later reads. The last entry is an empty Track with no id and
    /// index 0.
    /// </summary>
    private static List<Track> defaultTrackList
    {
        get
        {
            _defaultTrackList = new List<Track>
            {
                new Track
                {
                    index = 0,
                    id = "TheDubstepsfull_Yogame",
                    name = "Dubsteps",
                    source = "TheDubstepsfull_Yogame",
                    note = "TheDubstepsfull_Yogame.mid",
                    isPublished = true
                },

                new Track
                {
                    index = 1,
                    id = "Renegade_Yogame",
                    name = "Renegade",
                    source = "Renegade_Yogame",
                    note = "Renegade_Yogame.mid",
                    isPublished = true
                },

                new Track
                {
                    index = 2,
                    id = "EDM_Atracto_Yogame",
                    name = "EDM Atracto",
                    source = "EDM_Atracto_Yogame",
                    note = "EDM_Atracto_Yogame.mid",
                    isPublished = true
                },

                new Track
                {
                    index = 3,
                    id = "Club_Yogame",
                    name = "Club",
                    source = "Club_Yogame",
                    note = "Club_Yogame.mid",
                    isPublished = true
                },

                new Track
                {
                    index = 4,
                    id = "DubstepTrap_Yogame",
                    name = "Dubstep Trap",
                    source = "DubstepTrap_Yogame",
                    note = "DubstepTrap_Yogame.mid",
                    isPublished = true
                },

                new Track { }
            };

            return _defaultTrackList;
        }
    }

	/// <summary>
	/// Normalises UserData.tracks after a merge. It strips id-less entries with a nonzero index,
	/// recomputes local asset names for tracks that have download URLs, then puts one start pad
	/// (index -1) at the front and one end pad (index 9999) at the back. Id-less entries with index
	/// 0 are left where they are.
	/// </summary>
	static void UpdateTrackList()
    {
        Debug.Log("UpdateTrackList()");

        // ToList materialises the matches first, so removing from UserData.tracks inside the loop
        // doesn't break enumeration of the same list.
        var endPads = UserData.tracks.Where(x => string.IsNullOrEmpty(x.id) && x.index > 0).ToList();
        if (endPads != null)
        {
            foreach (var pad in endPads)
            {
                UserData.tracks.Remove(pad);
            }
        }

        var startPads = UserData.tracks.Where(x => string.IsNullOrEmpty(x.id) && x.index < 0).ToList();
        if (startPads != null)
        {
            foreach (var pad in startPads)
            {
                UserData.tracks.Remove(pad);
            }
        }

        var realTracks = UserData.tracks.Where(x => !string.IsNullOrEmpty(x.id));
        foreach (var track in realTracks)
		{
			if (!string.IsNullOrEmpty(track.urlMidi))
            {
                // Downloaded tracks are renamed after their id, for example an id of "Night Run"
                // gives note "night_run.mid" and source "night_run.mp3". These are the same names
                // GetContent caches under, so playback finds the downloaded files by these keys.
                track.note = GetAssetName<byte[]>(track);
            }

			if (!string.IsNullOrEmpty(track.urlAudio))
            {
                track.source = GetAssetName<AudioClip>(track);
            }
		}

        // The removal loops above have already cleared every id-less entry with a negative index,
        // so this search finds nothing and a new start pad is inserted on each call. The same
        // holds for the end pad below.
        var trackFakeStart = UserData.tracks.FirstOrDefault(x => string.IsNullOrEmpty(x.id) && x.index < 0);
        if (trackFakeStart == null)
            UserData.tracks.Insert(0, new Track
            {
                index = -1
            });

        var trackFakeEnd = UserData.tracks.FirstOrDefault(x => string.IsNullOrEmpty(x.id) && x.index > 0);
        if (trackFakeEnd == null)
            UserData.tracks.Add(new Track
            {
                index = 9999
            });
    }

    /// <summary>
    /// Merges the server track list into UserData.tracks and returns the status it was given
    /// unchanged, so the caller can decide whether to try a fallback path. Nothing is touched
    /// unless the list is non-empty and the status is Completed. Server entries are processed in
    /// index order. A zero speed defaults to 1.35 and a zero smoothCam to 5. Afterwards, any local
    /// track whose id is absent from the server list is removed, including id-less pads unless the
    /// server sends an entry with the same empty id; UpdateTrackList adds pads back later.
    /// </summary>
    static FirebaseStatus CheckContent(List<Track> result, FirebaseStatus status)
    {
        if (result != null && result.Any() && status == FirebaseStatus.Completed)
        {
            // A fresh copy of the built-in list. It restores bundled asset names for tracks the
            // server now serves without a download URL.
            var defaultTracks = defaultTrackList;

            foreach (var item in result.OrderBy(x => x.index))
            {
                if (item.speed == 0)
                {
                    item.speed = 1.35f;
                }

                if (item.smoothCam == 0)
                {
                    item.smoothCam = 5;
                }

                var localTrack = UserData.tracks.FirstOrDefault(x => x.id == item.id);
                if (localTrack != null)
                {
                    if (item.isPublished)
                    {
                        // Published with a download URL: the local copy takes every server field.
                        // When the server's updateTime is newer, the cached files under the old
                        // local names are deleted first, so the next GetContent downloads again
                        // instead of reusing stale files.
                        if (!string.IsNullOrEmpty(item.urlAudio))
                        {
                            // DateTime.Parse throws on a null or unparsable updateTime on either
                            // side.
                            if (DateTime.Parse(localTrack.updateTime) < DateTime.Parse(item.updateTime))
                            {
                                AssetBundlesHelper.instance.Delete(localTrack.note);
                                AssetBundlesHelper.instance.Delete(localTrack.source);
                                localTrack.updateTime = item.updateTime;
                            }
                            localTrack.index = item.index;
                            localTrack.speed = item.speed;
                            localTrack.smoothCam = item.smoothCam;
                            localTrack.isPublished = item.isPublished;

                            localTrack.urlAudio = item.urlAudio;
                            localTrack.urlMidi = item.urlMidi;
                            localTrack.source = item.source;
                            localTrack.note = item.note;
                        }
                        else
                        {
                            // Published without a URL: the server still controls order, speed,
                            // camera smoothing and the published flag. URLs and asset names are
                            // reset from the built-in list when the id is found there, so the
                            // track falls back to its bundled files.
                            localTrack.index = item.index;
                            localTrack.speed = item.speed;
                            localTrack.smoothCam = item.smoothCam;
                            localTrack.isPublished = item.isPublished;

                            var trackDefault = defaultTracks.FirstOrDefault(x => x.id == localTrack.id);
                            if (trackDefault != null)
                            {
                                localTrack.urlAudio = trackDefault.urlAudio;
                                localTrack.urlMidi = trackDefault.urlMidi;
                                localTrack.source = trackDefault.source;
                                localTrack.note = trackDefault.note;
                            }
                        }
                    }
                    else
                    {
                        // Unpublished on the server: the local copy is dropped, except in debug
                        // mode, where it is left unchanged.
                        if (!item.isPublished && !UILogView.isDebugMode)
                        {
                            UserData.tracks.Remove(localTrack);
                        }
                    }
                }
                else
                {
                    // Ids not yet stored locally are added as the server object itself.
                    // Unpublished ones are added only in debug mode.
                    if (item.isPublished)
                    {
                        UserData.tracks.Add(item);
                    }
                    else
                    {
                        if (!item.isPublished && UILogView.isDebugMode)
                        {
                            UserData.tracks.Add(item);
                        }
                    }
                }
            }

            // Remove track out of server
            var removeOutOfServer = UserData.tracks.Where(x => !result.Any(xx => xx.id == x.id)).ToList();
            if (removeOutOfServer != null)
            {
                foreach (var element in removeOutOfServer)
                {
                    UserData.tracks.Remove(element);
                }
            }
        }

        return status;
    }

    /// <summary>
    /// Permanently unlocks a stage when the stage numbered one lower is a real track, that stage's
    /// temporary unlock has passed (0, the unset value, is below any current tick count), and its
    /// rank reaches the remote star threshold. For example, with a threshold of 2, a previous rank
    /// of 3 unlocks this stage and a rank of 1 doesn't. The same object is changed and returned.
    /// </summary>
    public static Stage CheckTrackUnlock(Stage stage)
    {
        if (UserData != null && UserData.stages != null)
        {
            var previousStage = UserData.stages.FirstOrDefault(x => x.numb == stage.numb - 1);
            if (previousStage != null && !string.IsNullOrEmpty(previousStage.id))
            {
                if (previousStage.unlockTemp < DateTime.Now.Ticks && previousStage.rank >= GetRankToUnlockNewStage())
                {
                    stage.unlockTemp = 0;
                    stage.unlock = 1;
                    return stage;
                }
            }
        }
        return stage;
    }

    /// <summary>
    /// Builds a cache file name from the track id: spaces become underscores, then the result is
    /// trimmed and lower-cased, and ".mp3" is added for AudioClip or ".mid" for byte[]. Any other T
    /// gives an empty string. The result doesn't depend on the URL, so a track keeps its cache name
    /// across server updates.
    /// </summary>
    public static string GetAssetName<T>(Track track)
    {
        if (typeof(T) == typeof(AudioClip))
        {
            return (track.id.Replace(" ", "_").Trim() + ".mp3").ToLower();
        }

        if (typeof(T) == typeof(byte[]))
        {
            return (track.id.Replace(" ", "_").Trim() + ".mid").ToLower();
        }

        return string.Empty;
    }

    /// <summary>
    /// Packs the date part of updateTime as Y*10000 + M*100 + D, so month 3, day 5 contributes 305
    /// to the year times 10000. The time of day is dropped, so two updates on the same day produce
    /// the same number. DateTime.Parse throws if updateTime is missing or malformed.
    /// </summary>
    public static int GetAssetVersion(Track track)
    {
        // Fake version (2017-11-01 = 20171101)
        var date = DateTime.Parse(track.updateTime);
        return date.Year * 10000 + date.Month * 100 + date.Day;
    }

    /// <summary>
    /// A coroutine that picks the URL matching T (urlAudio for AudioClip, urlMidi for byte[]) and
    /// hands it, with the id-derived cache name, to the asset helper's download-or-cache routine.
    /// It reports through result as (asset, status). The asset is passed only when it is non-null
    /// and the status is Done; otherwise result gets null with the helper's status. A null track
    /// reports UrlNotFound at once without waiting. Callers yield on it and read their outcome from
    /// the callback.
    /// </summary>
    public IEnumerator GetContent<T>(Track track, Action<object, int> result, bool showDownloadProgress = false, float startProcess = 0f, float endProcess = 1f)
    {
        if (track != null)
        {
            // Event
            if (showDownloadProgress)
            {
                // The progress handler is attached only for the length of this download, so the
                // loading bar moves only while a download the caller asked to watch is running.
                AssetBundlesHelper.OnAssetDownloadProgress += OnAssetDownloadProgress;
            }

            var assetName = GetAssetName<T>(track);
            var version = GetAssetVersion(track);
            var urlAsset = string.Empty;

            if (typeof(T) == typeof(AudioClip))
            {
                urlAsset = track.urlAudio;
            }
            else if (typeof(T) == typeof(byte[]))
            {
                urlAsset = track.urlMidi;
            }

            // Download asset
            yield return AssetBundlesHelper.instance.DoGetContent<T>
            (
                urlAsset,
                assetName,
                (asset, assetStatus) =>
                {
                    if (asset != null && assetStatus == (int)AssetBundleStatus.Done)
                    {
                        result((T)asset, assetStatus);
                    }
                    else
                    {
                        result(null, assetStatus);
                    }
                },
                startProcess,
                endProcess
            );

            // Event
            if (showDownloadProgress)
            {
                AssetBundlesHelper.OnAssetDownloadProgress -= OnAssetDownloadProgress;
            }
        }
        else
        {
            result(null, (int)AssetBundleStatus.UrlNotFound);
        }
    }

    /// <summary>
    /// Maps a step's own progress (0 to 1) into its slice [startProcess, endProcess] of the overall
    /// bar. For example, start 0.2, end 0.8 and process 0.5 give 0.2 + 0.5 * 0.6 = 0.5, shown as
    /// "50". Once the mapped value reaches 1 nothing is updated. At 1% or below, the title is
    /// replaced by the localized "processing, please wait" text.
    /// </summary>
    public void OnAssetDownloadProgress(string title, float process, float startProcess = 0f, float endProcess = 1f)
    {
        var barProgress = startProcess + process * (endProcess - startProcess);
        if (barProgress < 1)
        {
            var percent = (100 * barProgress);
            if (percent > 1)
            {
                textStatus.text = title + " " + percent.ToString("F0") + "%";
            }
            else
            {
                textStatus.text = LocalizationHelper.Key("Processing") + " " + LocalizationHelper.Key("pleaseWait");
            }
            textLoad.text = percent.ToString("F0");
            imageLoad.fillAmount = barProgress;
        }
    }

    /// <summary>
    /// Redraws the selected stage tile, then either scrolls the stage list to a pending newly
    /// unlocked position (one past the stored value) and clears it, or, with nothing pending, plays
    /// the current track's music. The second branch reads curTrack.source, so curTrack has to be
    /// set when nothing is pending.
    /// </summary>
    static void RefreshCurrentStage()
    {
        if (curStageView != null)
            curStageView.FillData(curStage, curTrack, -1);

        if (newTrackUnlock > 0)
        {
            StageListView.instance.uiListView.ScrollTo(newTrackUnlock + 1, true, 0f, null);
            newTrackUnlock = 0;
        }
        else
        {
            UIManager.MusicPlay(curTrack.source, 0f, true);
        }
    }
    #endregion
    // =================================================================================


    // =================================================================================
    #region EDITOR
    public void EditTrack()
    {
        // Opens the track editor for curTrack only after the social login succeeds and the login
        // helper reports admin rights. On success the loading toast is hidden; otherwise an error
        // toast replaces it.
        UIToast.ShowLoading("Checking admin...", 5);
        FacebookHelper.instance.Login(delegate (bool result)
        {
            if (result && FacebookHelper.instance.isAdmin)
            {
                popupTrackEditor.Show(curTrack);
                UIToast.Hide(true);
            }
            else
                UIToast.ShowError("You're NOT admin...");
        });
    }
    #endregion
    // =================================================================================


    // Content Test
    // =================================================================================
    #region CONTENT TEST
    [SerializeField] string firebaseConfig = "config";
    /// <summary>
    /// Remote path for the default content. DoLoadGameData reads it when the primary content path
    /// doesn't complete.
    /// </summary>
    [SerializeField] string firebaseContentDefault = "contents";
    /// <summary>
    /// Primary content path, read unless useContentTest is set. It is empty unless assigned in the
    /// inspector.
    /// </summary>
    [SerializeField] string firebaseContent = string.Empty;
    [SerializeField] string firebaseContentA = "contents_v5";
    [SerializeField] string firebaseContentB = "contents_v6";
    [SerializeField] string firebaseContentTest = "contents_test";
    /// <summary>
    /// When true, DoLoadGameData reads firebaseContentTest instead of firebaseContent.
    /// ChangeToContentTest sets it after confirmation.
    /// </summary>
    public bool useContentTest = false;

    /// <summary>
    /// A debug switch that sets unlock to 1 or 0 on every stage from the toggle, including stages
    /// earned through play, then rebuilds the stage list. Nothing is saved here; the next
    /// SaveUserData stores whatever state it leaves.
    /// </summary>
    public void UnlockAllTracks(Toggle toggle)
    {
        if (toggle.isOn)
        {
            foreach (var item in UserData.stages)
            {
                item.unlock = 1;
            }
        }
        else
        {
            foreach (var item in UserData.stages)
            {
                item.unlock = 0;
            }
        }

        StageListView.ResetView(true);
    }

    /// <summary>
    /// Only switching on asks for confirmation. Confirming stores the flag and reloads content
    /// through ResetGameData(false), keeping player data; cancelling turns the toggle back off.
    /// Switching off changes nothing here, so useContentTest keeps its value.
    /// </summary>
    public void ChangeToContentTest(Toggle toggle)
    {
        if (toggle.isOn)
            popupMesBox.Show
            (
                "Content TEST", "Are you sure to change content TEST?", "Are you sure",
                false,
                () =>
                {
                    useContentTest = toggle.isOn;
                    ResetGameData(false);
                }
                ,
                () =>
                {
                    toggle.isOn = false;
                }
            );
    }
    #endregion
    // =================================================================================


    // =================================================================================
    #region GAME PLAY
    public AssetBundleStatus loadStage = AssetBundleStatus.Done;

    /// <summary>
    /// Runs the load as a coroutine on this MonoBehaviour, so deactivating this object stops it
    /// part-way.
    /// </summary>
    public void LoadStage()
    {
        StartCoroutine(DoLoadStage());
    }

    /// <summary>
    /// Loads the chosen stage in phases, each owning a slice of the progress bar up to
    /// MapRegenaration.startFillAmount: a paced fill to 10%, the audio download to 80%, the MIDI
    /// download to 90%, then map generation. loadStage starts at Done. A failed download stores its
    /// status there, which skips later phases and routes to DoRollBack. A URL without "http" skips
    /// that download.
    /// </summary>
    private IEnumerator DoLoadStage()
    {
        loadStage = AssetBundleStatus.Done;
        // Recorded before any download, so the last played stage points at this stage even if the
        // load then fails.
        UserData.lastPlayStage = curStage.index;

        float maxFillAmount = MapRegenaration.startFillAmount;

        textStatus.text = LocalizationHelper.Key("Processing") + LocalizationHelper.Key("pleaseWait");
        // Adds 0.01 per frame, so with a ceiling of 1 the first 10% takes about 10 frames. Because
        // the current fill is passed as both the progress and the slice start, the shown value
        // stays at or just above the fill.
        while (imageLoad.fillAmount < (maxFillAmount * 0.1f))
        {
            imageLoad.fillAmount += 0.01f;
            OnAssetDownloadProgress(LocalizationHelper.Key("Processing"), process: imageLoad.fillAmount, startProcess: imageLoad.fillAmount, endProcess: maxFillAmount * 0.1f);
            yield return null;
        }

        if (!string.IsNullOrEmpty(curTrack.urlAudio) && curTrack.urlAudio.Contains("http"))
        {
            // Download/Cache Audios
            yield return GetContent<AudioClip>
            (
                curTrack,
                (content, status) =>
                {
                    // Caches the clip under the track's source name so UIManager can play it by
                    // that key. An existing entry under the same key is kept, not replaced.
                    if (content != null && status == (int)AssetBundleStatus.Done)
                    {
                        if (!UIManager.allMusics.ContainsKey(curTrack.source))
                        {
                            UIManager.allMusics.Add(curTrack.source, content as AudioClip);
                        }
                        UIManager.MusicPlay(curTrack.source, 0f, true); // the clip the run starts, as a bundled tile's preview is
                    }
                    else loadStage = (AssetBundleStatus)status;
                },
                showDownloadProgress: true,
                startProcess: imageLoad.fillAmount,
                endProcess: maxFillAmount * 0.8f
            );
        }

        // Runs only when the audio step didn't record a failure.
        if (loadStage == AssetBundleStatus.Done && !string.IsNullOrEmpty(curTrack.urlMidi) && curTrack.urlMidi.Contains("http"))
        {
            // Download/Cache Midis
            yield return GetContent<byte[]>
            (
                curTrack,
                (asset, status) =>
                {
                    if (asset != null && status == (int)AssetBundleStatus.Done)
                    {
                        if (!UIManager.allMidis.ContainsKey(curTrack.note))
                        {
                            UIManager.allMidis.Add(curTrack.note, asset as byte[]);
                        }
                        // Keep size of Midis
                        if (UIManager.allMidis.Count > UIManager.maxMusics)
                        {
                            var midiToEvict = UIManager.allMidis.FirstOrDefault(x => x.Key != curTrack.note);
                            // A default KeyValuePair has a null key, which is how "no other entry
                            // to evict" shows up.
                            if (midiToEvict.Key != null)
                            {
                                UIManager.allMidis.Remove(midiToEvict.Key);
                            }
                        }
                    }
                    else loadStage = (AssetBundleStatus)status;
                },
                showDownloadProgress: true,
                startProcess: imageLoad.fillAmount,
                endProcess: maxFillAmount * 0.9f
            );
        }


        if (loadStage == AssetBundleStatus.Done)
        {
            yield return DoLoadGamePlay(maxFillAmount);
        }
        else
        {
            yield return DoRollBack((int)loadStage);
        }
    }

    /// <summary>
    /// Sets Time.timeScale back to 1, waits a frame, turns patterns off, and asks the player to
    /// generate the map from the track's MIDI name. The coroutine ends as soon as generation
    /// starts; the outcome arrives through callbacks. A false load flag rolls back with AssetNull.
    /// A completion flag of true fades out the loading canvas and shows gameplay; false rolls back
    /// with MapGenarateTimeOut.
    /// </summary>
    private IEnumerator DoLoadGamePlay(float maxFillAmount)
    {
        // Play
        Time.timeScale = 1f;
        yield return null;

        UIManager.usePatterns = false;
        MapRegenaration.instance.player.Generator(
            curTrack.note,
            (isLoaded) =>
            {
                if (!isLoaded)
                {
                    loadStage = AssetBundleStatus.AssetNull;
                    StartCoroutine(DoRollBack((int)loadStage));
                }
            },
            null,
            (onDone) =>
            {
                if (onDone)
                {
                    GoToGame(() =>
                    {
                        textStatus.text = string.Empty;
                        UIToast.Hide(true);

                        // Show gameplay
                        gamePlayCanvas.Show();
                        loadStage = AssetBundleStatus.Done;

                        // ********Rhythm*******
                        RhythmHelper.instance.SetOnActionOnBeat(UIManager.graphicQuality > UIManager.Quality.Low);

                        // AppsFlyer
                        if (GameUIManager.UserData.lastPlayStageId != GameUIManager.curStage.id)
                        {
                            // The level-up attribution event fires only when a different stage
                            // from the last one entered is played. Replaying the same stage
                            // doesn't log it again.
                            GameUIManager.UserData.lastPlayStageId = GameUIManager.curStage.id;
                            AppsFlyerHelper.Log(AppsFlyerHelper.eventId.lvup);
                        }
                    });
                }
                else
                {
                    loadStage = AssetBundleStatus.MapGenarateTimeOut;
                    StartCoroutine(DoRollBack((int)loadStage));
                }
            }
        );
    }

    /// <summary>
    /// Returns from a failed load to the stage list. It animates the loading canvas back onto the
    /// current tile, drains the bar, hides gameplay objects, and picks an error toast by status: no
    /// internet, lost connection (TimeOut or UrlNotFound), disk full, or a generic message that
    /// carries the numeric status. The status line is cleared after 3 seconds.
    /// </summary>
    public IEnumerator DoRollBack(int status)
    {
        StopCoroutine(DoLoadStage());
        RollBackLoadStage(null);

        // At 0.01 per frame, a full bar takes about 100 frames to empty.
        while (imageLoad.fillAmount > 0)
        {
            imageLoad.fillAmount -= 0.01f;
            yield return null;
        }

        textLoad.text = ":(";
        imageLoad.fillAmount = 0;

        // Hide gameplay (for sure)
        gameContent.SetActive(false);
        touchPanel.SetActive(false);

        UIToast.Hide(true);
        string errorTitle = string.Empty;
        string errorDetail = string.Empty;

        if (status == (int)AssetBundleStatus.NoInternet)
        {
            errorTitle = LocalizationHelper.Key("PleaseConnectToTheInternet");
            errorDetail = LocalizationHelper.Key("ToDownloadNecessaryFiles");
            textStatus.text = errorTitle;
        }
        else if (status == (int)AssetBundleStatus.TimeOut || status == (int)AssetBundleStatus.UrlNotFound)
        {
            errorTitle = LocalizationHelper.Key("ConnetionWasLost");
            errorDetail = LocalizationHelper.Key("NoInternetNotice");
            textStatus.text = errorTitle;
        }
        else if (status == (int)AssetBundleStatus.CanNotSaveDiskIsFullOrError)
        {
            errorTitle = "Sorry, we couldn't save content!";
            errorDetail = "May be your phone is NOT enough space!";
            textStatus.text = "Please free up space disk and try again!";
        }
        else
        {
            errorTitle = LocalizationHelper.Key("UnableToLoadGame");
            // Unlisted statuses appear as "#" plus the enum's integer value, so support can tell
            // the failure kind from the message.
            errorDetail = LocalizationHelper.Key("PleaseSendUsThisErrorReportToHelpFix") + " #" + status;
            textStatus.text = errorDetail;
        }

        DOVirtual.DelayedCall(3, () =>
        {
            textStatus.text = string.Empty;
        });

        UIToast.ShowError(errorTitle + "\n" + errorDetail);
    }

    /// <summary>
    /// Moves the loading canvas over 0.3 s to the image child (index 1) of the tile currently in
    /// view while scaling it back to 1, then hides it and shows the stage list before calling
    /// actionOnDone. GetChild throws if that tile has fewer than two children.
    /// </summary>
    private void RollBackLoadStage(Action actionOnDone)
    {
        var currentView = StageListView.instance.uiListView.GetCurrentView<Transform>();
        var imageView = currentView.GetChild(1);

        float moveDuration = 0.3f;
        loadStageCanvas.DOMove(imageView.position, moveDuration, false);
        loadStageCanvas.DOScale(1, moveDuration).OnComplete(() =>
        {
            loadStageCanvas.gameObject.SetActive(false);
            stagesCanvas.Show();

            if (actionOnDone != null)
                actionOnDone();
        });
    }

    /// <summary>
    /// Fades the loading canvas's CanvasGroup from 1 to 0 over 0.2 s, deactivates it, and restores
    /// alpha to 1 so the next load shows it opaque. It then resets the bar, labels it with the
    /// stage number, and continues with actionOnDone.
    /// </summary>
    private void GoToGame(Action actionOnDone)
    {
        var loadCanvasGroup = loadStageCanvas.GetComponent<CanvasGroup>();
        DOVirtual.Float(1, 0, 0.2f, (x) => loadCanvasGroup.alpha = x).OnComplete(() =>
        {
            loadCanvasGroup.gameObject.SetActive(false);
            loadCanvasGroup.alpha = 1;

            textLoad.text = curStage.numb.ToString();
            imageLoad.fillAmount = 0;
            if (actionOnDone != null)
                actionOnDone();
        });
    }
	#endregion
	// =================================================================================


	// =================================================================================
	#region IN GAME
	[Header("Game Canvas")]
	public UIAnimation splashCanvas;
	public UIAnimation stagesCanvas;
	public Transform loadStageCanvas;
	public UIAnimation gamePlayCanvas;
	public UIAnimation menuTop;
	public UIAnimation menuBottom;

	public PopupGameOver popupGameOver;
	public UIAnimation popupSettings;
	public UIAnimation popupAbout;
	public PopupIAP popupIAP;
	public PopupTrackEditor popupTrackEditor;
	public PopupMesBox popupMesBox;

	public Text textResume;
	/// <summary>
	/// Shared status line written by downloads, rollbacks and resets; each step overwrites whatever
	/// text the previous one left.
	/// </summary>
	public Text textStatus;
	public Text textLoad;
	/// <summary>
	/// Its fillAmount is the 0 to 1 progress value that the load, rollback and fake-fill loops read
	/// as well as write.
	/// </summary>
	public Image imageLoad;

	public UISlider latencySlider;

	/// <summary>
	/// Static selection state. The load, save and beat-pulse methods here read these, so they must
	/// describe the stage the player picked before LoadStage runs.
	/// </summary>
	public static StageViewSnap curStageView { get; set; }
	public static CharacterView curCharView { get; set; }
	public static MapView curMapView { get; set; }

	public static Track curTrack { get; set; }
	public static Stage curStage { get; set; }
	[Header("In Game Object")]
	public GameObject gameContent;
	[Header("In Game Object")]
	public GameObject touchPanel;
	public GameObject pauseGroup;
	public GameObject resumeGroup;

	public static GameUIManager instance
	{
		get; set;
	}

	public static PopupMesBox MesBox
	{
		get; set;
	}

	/// <summary>
	/// Unity runs every Awake before any Start, so static callers can reach instance and MesBox
	/// from their Start. The splash is shown, and the screen is kept from sleeping.
	/// </summary>
	private void Awake()
	{
		instance = this;
		MesBox = popupMesBox;

		splashCanvas.gameObject.SetActive(true);
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	[Header("Restore IAP")]
	[SerializeField]
	UIButtonRestore restoreButton;
	[Header("Firebase")]
	[SerializeField]
	private GameObject firebaseHelper;
	[Header("Localization")]
	[SerializeField]
	private GameObject localizationHelper;
	[SerializeField]
	private Image currentLaguageImage;
	[SerializeField]
	private List<Toggle> languagesToggles;
	/// <summary>
	/// Hooks the restore-purchase, language and cross-promotion events, creates the localization
	/// and remote-services helpers from prefabs when none exist, then starts the data load.
	/// Instantiate runs the new object's Awake immediately, so the check that follows sees the new
	/// localization instance if its Awake assigns it.
	/// </summary>
	private void Start()
	{
		gameContent.gameObject.SetActive(false);

		// IAP
		restoreButton.OnRestore += IAP_RestoreDone;
		// loading stage
		loadStage = AssetBundleStatus.Done;

		if (LocalizationHelper.instance == null) Instantiate(localizationHelper);
		if (LocalizationHelper.instance != null)
		{
			foreach (var item in languagesToggles)
			{
				LocalizationHelper.AddToggleToList(item);
			}
			LocalizationHelper.imageCode = currentLaguageImage;
			LocalizationHelper.onSetLocalized += OnSetLocalized;
		}

		if (FirebaseHelper.instance == null) Instantiate(firebaseHelper);

		if (SingletonMono<Evvezo.CrossPromotion.InHouseCrossPromotion>.instance != null)
		{
			Evvezo.CrossPromotion.InHouseCrossPromotion.onLogEvent += OnLogEvent;
		}

		LoadGameData();
	}

	/// <summary>
	/// In Unity the Android back button arrives as KeyCode.Escape, so this one check covers both
	/// the hardware back key and a desktop Escape.
	/// </summary>
	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			GoBack();
		}
	}

	public void LoadGameData()
	{
		StartCoroutine(DoLoadGameData());
	}

	/// <summary>
	/// The boot and reload sequence. It loads the saved record, fetches remote config, fetches the
	/// track list, normalises tracks, rebuilds stages and fills the views, then hides the splash,
	/// shows the stage list, scrolls to the last stage and offers a pending gift or the
	/// cross-promotion. Each remote call is awaited as a coroutine, and its callback writes a
	/// captured local. LoadUserData returns a record in every path, so the body runs.
	/// </summary>
	public IEnumerator DoLoadGameData()
	{
		// Load local data
		UserData = LoadUserData();
		if (UserData != null)
		{
			FirebaseStatus checkContentStatus = FirebaseStatus.Null;

			// A PlayerPrefs test flag that zeroes niceDay on every load while it is set.
			if (PlayerPrefs.GetInt("DebugUserData", 0) == 1)
			{
				UserData.niceDay = 0;
			}

			// Load game config on firebase
			FirebaseStatus checkedGameConfig = FirebaseStatus.Null;
			yield return FirebaseHelper.CheckStatus(null);
			yield return FirebaseHelper.GetGameConfig(
				(result, firebaseStatus) =>
				{
					if (result != null && firebaseStatus == FirebaseStatus.Completed)
					{
						// Only a completed, non-null config replaces the stored one. Otherwise the
						// config saved with the record stays in use.
						UserData.gameConfig = result;
                        GameUIManager.GameConfig.lastCheck = DateTime.Now.ToString();
					}

					checkedGameConfig = firebaseStatus;
				}, firebaseConfig
			);

			// QC internal
			if (PlayerPrefs.GetInt("CheckContent", 0) == 1)
			{
				yield return FirebaseHelper.GetGameContents
				(
					(result, firebaseStatus) =>
					{
						checkContentStatus = CheckContent(result, firebaseStatus);
						if (result != null)
						{
							AnalyticsHelper.ContentVersion(this.firebaseContent);
						}
					}, GameUIManager.UserData.useContentVer.ToString()
				);
			}
			else
			{
				yield return FirebaseHelper.GetGameContents
				(
					(result, firebaseStatus) =>
					{
						checkContentStatus = CheckContent(result, firebaseStatus);
					}, useContentTest ? firebaseContentTest : firebaseContent
				);

				// Any status other than Completed on the primary path, including a completed but
				// empty list, triggers one attempt at the default path.
				if (checkContentStatus != FirebaseStatus.Completed)
				{
					yield return FirebaseHelper.GetGameContents
					(
						(result, firebaseStatus) =>
						{
							CheckContent(result, firebaseStatus);
							if (result != null)
							{
								AnalyticsHelper.ContentVersion(this.firebaseContentDefault);
							}
							// Marked Completed whatever the fallback actually returned.
							checkContentStatus = FirebaseStatus.Completed;
						}, firebaseContentDefault
					);
				}
			}
			
			// Order matters: tracks are padded and renamed before LoadStagesUnlock builds one
			// stage per track, and stages exist before the views fill and before stages is indexed
			// below.
			UpdateTrackList();
			LoadStagesUnlock();
			LifeCountdownHelper.instance.StartUpdate();
			MapListView.instance.FillData(); // the saved theme becomes curMapView, which the stage load builds with
			StageListView.instance.FillData(true); // the tiles show the list just loaded (a reset or a content reload changes it)
			LocalizationHelper.UpdateView();

			// -1 means the last played stage is already unlocked, so no unlock scroll is needed.
			// The stages are indexed by lastPlayStage, which LoadStagesUnlock keeps in range.
			newTrackUnlock = UserData.stages[UserData.lastPlayStage].unlock == 1 ? -1 : UserData.lastPlayStage;

			// Turn off the Splash creen
			splashCanvas.Hide(() =>
			{
				// Load stage
				stagesCanvas.Show(true, null, () =>
				{
					// Scroll to last list stage
					textStatus.text = string.Empty;
					StageListView.instance.uiListView.ScrollTo(UserData.lastPlayStage + 1, true, 0f, () =>
					{
						// Wait to display smoothly
						DOVirtual.DelayedCall(0.25f, () =>
						{
							// Countdown notifier
							if (FirebaseHelper.infinityLifeGift > 0)
							{
								// A remote-notification gift of infinite lives is shown first. Its
								// value is multiplied by 60 before GiftData receives it, while the
								// local path below passes its minutes unscaled. The
								// cross-promotion follows only for players who haven't removed
								// ads.
								AnalyticsHelper.ComeBack("Notification_Firebase_" + FirebaseHelper.infinityLifeGift);
								GiftHelper.ShowGift(new GiftData(GiftType.InfinityLive, 1, FirebaseHelper.infinityLifeGift * 60, "InfinityLive"), 0.25f, null, () =>
								{
									FirebaseHelper.infinityLifeGift = 0;
									GiftHelper.ResetGiftData(false);
								},
								() =>
								{
									if (!GameUIManager.UserData.removedAds) InHouseCrossShow();
								});

							}
							else
							{
								// With no remote gift, local notification data decides. The
								// come-back event is tagged with the notification names or
								// "Organic", and a positive minute count grants that many minutes
								// of infinite lives before any cross-promotion.
								NotifiHelper.CheckNotifiData(
								(minutes, names) =>
								{
									if (!string.IsNullOrEmpty(names))
										AnalyticsHelper.ComeBack("Notification_Local_" + names.Trim());
									else
										AnalyticsHelper.ComeBack("Organic");

									if (minutes > 0)
										GiftHelper.ShowGift(new GiftData(GiftType.InfinityLive, 1, minutes, "InfinityLive"), 0.25f, null, () =>
										{
											GiftHelper.ResetGiftData(false);
										},
										() =>
										{
											if (!GameUIManager.UserData.removedAds) InHouseCrossShow();
										});
									else
									{
										if (!GameUIManager.UserData.removedAds) InHouseCrossShow();
									}
								},
								NotifiHelper.NotifiType.LiveInfinity, true, true, true);
							}

							// Runs right after the gift check starts, not after the gift closes,
							// so the toast is hidden while the gift may still be open.
							UIToast.Hide(true);
							// Setting UserProperties
							SetUserProperties();
						});
					});
				});
			});
		}
	}

	/// <summary>
	/// Refills the stage list after a language change so tile texts use the new language. It passes
	/// false, unlike the true used at boot.
	/// </summary>
	void OnSetLocalized(bool status)
	{
		if (status && StageListView.instance != null)
		{
			StageListView.instance.FillData(false);
		}
	}

	/// <summary>
	/// Beat pulse: scales the current tile's image to the given scale over 0.1 s, then eases back
	/// to 1 over 0.25 s starting after that 0.1 s, and emits one particle. DOKill first stops the
	/// previous pulse, so rapid beats restart the pulse instead of stacking tweens. It does nothing
	/// while the stage list is inactive.
	/// </summary>
	public void ScaleStageView(float scale)
	{
		if (StageListView.instance != null
			&& StageListView.instance.gameObject.activeSelf
			&& curStageView != null
			&& curStageView.imageInSide != null
			&& curStageView.isActiveAndEnabled)
		{
			curStageView.imageInSide.transform.DOKill();
			curStageView.imageInSide.transform.DOScale(scale, 0.1f).SetEase(Ease.InCubic);
			curStageView.imageInSide.transform.DOScale(1, 0.25f).SetDelay(0.1f).SetEase(Ease.OutCubic);
			if (curStageView.particleOnBeat)
			{
				curStageView.particleOnBeat.Emit(1);
			}
		}
	}

	/// <summary>
	/// The same pulse for the selected character and the suggestion model, each only when present
	/// and only while the character list is active.
	/// </summary>
	public void ScaleCharacterView(float scale)
	{
		if (CharacterListView.instance != null && CharacterListView.instance.gameObject.activeSelf)
		{
			if (CharacterListView.currentCharTransform != null)
			{
				CharacterListView.currentCharTransform.DOKill();
				CharacterListView.currentCharTransform.DOScale(scale, 0.1f).SetEase(Ease.InCubic);
				CharacterListView.currentCharTransform.DOScale(1, 0.25f).SetDelay(0.1f).SetEase(Ease.OutCubic);
			}
			if (CharacterListView.suggestTransform != null)
			{
				CharacterListView.suggestTransform.DOKill();
				CharacterListView.suggestTransform.DOScale(scale, 0.1f).SetEase(Ease.InCubic);
				CharacterListView.suggestTransform.DOScale(1, 0.25f).SetDelay(0.1f).SetEase(Ease.OutCubic);
			}
		}
	}
	/// <summary>
	/// The same pulse and particle for the current map theme image, only while that view is active
	/// and enabled.
	/// </summary>
	public void ScaleMapView(float scale)
	{
		if (curMapView != null
			&& curMapView.isActiveAndEnabled
			&& curMapView.mainImage != null)
		{
			curMapView.mainImage.transform.DOKill();
			curMapView.mainImage.transform.DOScale(scale, 0.1f).SetEase(Ease.InCubic);
			curMapView.mainImage.transform.DOScale(1, 0.25f).SetDelay(0.1f).SetEase(Ease.OutCubic);
			if (curMapView.particleOnBeat)
			{
				curMapView.particleOnBeat.Emit(1);
			}
		}
	}

	public static bool isShowed = false;
	public static bool isShowingPromotionCross = false;
	/// <summary>
	/// Shows the cross-promotion unless isShowed is set. Exceptions from the promotion component
	/// are logged instead of escaping into the tween callbacks that call this.
	/// </summary>
	private void InHouseCrossShow()
	{
		if (!isShowed)
		{
			try
			{
				Debug.LogError("InHouseCrossShow");
				Evvezo.CrossPromotion.InHouseCrossPromotion.Instance.ShowAds();
			}
			catch (Exception exception)
			{
				UILogView.LogError("[InHouseCrossShow]: " + exception.Message + "\n" + exception.StackTrace);
			}
		}
	}
	/// <summary>
	/// Parses a cross-promotion analytics string of the form "event;name@value,name@value" and logs
	/// it with zero, one or two string parameters. For example, "open;src@home,slot@2" logs "open"
	/// with src = home and slot = 2. Text after a second ";" and pairs beyond the second are
	/// ignored. A pair missing either part leaves its slot empty, and an empty first slot means the
	/// event is logged with no parameters even if a second pair is valid.
	/// </summary>
	public void OnLogEvent(string eventParam)
	{
		if (!string.IsNullOrEmpty(eventParam))
		{
			// RemoveEmptyEntries skips empty pieces, so ";;open" still yields "open" as the event
			// name.
			string[] parameters = eventParam.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
			if (parameters.Length > 0)
			{
				// Event name is 1st parameter
				var eventName = parameters[0];

				// Another parameters have format: name@value
				var firstName = string.Empty;
				var firstValue = string.Empty;
				var secondName = string.Empty;
				var secondValue = string.Empty;

				if (parameters.Length > 1)
				{
					string[] pairs = parameters[1].Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
					if (pairs.Length > 0)
					{
						string[] firstPair = pairs[0].Split(new string[] { "@" }, StringSplitOptions.RemoveEmptyEntries);
						// "a@b@c" splits into three parts; only the first two become the name and
						// value.
						if (firstPair.Length >= 2)
						{
							if (!string.IsNullOrEmpty(firstPair[0]) && !string.IsNullOrEmpty(firstPair[1]))
							{
								firstName = firstPair[0];
								firstValue = firstPair[1];
							}
						}
					}
					if (pairs.Length > 1)
					{
						string[] secondPair = pairs[1].Split(new string[] { "@" }, StringSplitOptions.RemoveEmptyEntries);
						if (secondPair.Length >= 2)
						{
							if (!string.IsNullOrEmpty(secondPair[0]) && !string.IsNullOrEmpty(secondPair[1]))
							{
								secondName = secondPair[0];
								secondValue = secondPair[1];
							}
						}
					}
				}

				// Check validate event and parameter
				if (!string.IsNullOrEmpty(eventName))
				{
					if (string.IsNullOrEmpty(firstName))
					{
						// OK - Log event
						AnalyticsHelper.LogEvent(eventName);
					}
					else
					{
						if (string.IsNullOrEmpty(secondName))
						{
							// OK - Log event with parameter
							AnalyticsHelper.LogEvent(eventName, new Dictionary<string, object>
									{
										{ firstName, firstValue }
									});
						}
						else
						{
							// OK - Log event with parameter
							AnalyticsHelper.LogEvent(eventName, new Dictionary<string, object>
									{
										{ firstName, firstValue },
										{ secondName, secondValue }
									});
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Opens the rating prompt. The first callback opens the store rating and marks the record
	/// rated, which the next SaveUserData stores; the second shows a thank-you toast.
	/// </summary>
	public void RateMe()
	{
		MesBox.RateMe(() =>
		{
			GameHelper.instance.Rate();
			UserData.isRated = true;
		},
		() =>
		{
			UIToast.ShowNotice(LocalizationHelper.Key("ThankYou"));
		});
	}
	/// <summary>
	/// Handles the back key by dealing with the topmost thing in a fixed priority: cross-promotion
	/// (key ignored), gift box, a notice toast that is animating (wait), message box (wait while
	/// animating, otherwise run its cancel action and hide it), game-over popup, the first popup
	/// that isn't hidden, then navigation and menu animations (wait). With nothing open, it toggles
	/// pause during a run or asks to quit. Each branch returns, so one press does at most one
	/// thing. Exceptions are logged instead of leaving Update.
	/// </summary>
	public void GoBack()
	{
		try
		{
			if ( isShowingPromotionCross && SingletonMono<Evvezo.CrossPromotion.InHouseCrossPromotion>.instance != null)
			{
				return;
			}

			// Check Gift box
			if (GiftHelper.stage == UIAnimation.State.IsShow)
			{
				// clampToClose stops back from dismissing the gift, but the key press is still
				// consumed.
				if (!GiftHelper.clampToClose)
					GiftHelper.HideGift();
				return;
			}
			// Check Toast
			if (UIToast.toastType == ToastType.Notice && UIToast.anim.state == UIAnimation.State.IsAnimation)
			{
				Debug.LogWarning("GoBack: Please wait all toast is hide!!!!!!!!!!");
				return;
			}
			// Check MesBox
			if (MesBox.contentAnim.state == UIAnimation.State.IsAnimation)
			{
				Debug.LogWarning("GoBack: Please wait all MessengerBox is hide!!!!!!!!!!");
				return;
			}
			if (MesBox.contentAnim.state == UIAnimation.State.IsShow)
			{
				if (popupMesBox.cancelAction != null)
					popupMesBox.cancelAction.Invoke();
				MesBox.anim.Hide();
				return;
			}
			// Check Gameover
			if (popupGameOver.anim.state == UIAnimation.State.IsShow)
			{
				// Back on game over works only while its own back button is visible, and it does
				// what that button does.
				if (popupGameOver.buttonBack.gameObject.activeSelf)
				{
					BackFromGamePlay();
					popupGameOver.anim.Hide();
				}
				else
					Debug.LogWarning("GoBack: PopupGameOver can NOT go back!!!!!!!!!!");
				return;
			}
			// Check Popup
			if (UIManager.listPopup.Any(x => x.Value.state != UIAnimation.State.IsHide))
			{
				// When several popups are open, dictionary order decides which one closes.
				var popupCurrent = UIManager.listPopup.FirstOrDefault(x => x.Value.state != UIAnimation.State.IsHide).Value;
				if (popupCurrent != null)
				{
					if (popupCurrent.state == UIAnimation.State.IsAnimation)
					{
						Debug.LogWarning("GoBack: Please wait all popup is hide!!!!!!!!!!");
						return;
					}

					popupCurrent.Hide();
					return;
				}
			}
			// Check animating
			else if (UIManager.listNavigation.Any(x => x.Value.state == UIAnimation.State.IsAnimation))
			{
				Debug.LogWarning("GoBack: Please wait all animations done!!!!!!!!!!");
				return;
			}
			else if (UIManager.listMenu.Any(x => x.Value.state == UIAnimation.State.IsAnimation))
			{
				Debug.LogWarning("GoBack: Please wait all animations done!!!!!!!!!!");
				return;
			}
			// ApplicationQuit
			else
			{
				// During gameplay, back toggles pause only once the run has started; before that
				// the key does nothing. Outside gameplay it asks to quit.
				if (instance.gameContent.activeSelf)
				{
					if (MapRegenaration.instance.player.isStart && !MapRegenaration.instance.player.isPause)
					{
						GamePause();
					}
					else if (MapRegenaration.instance.player.isStart && MapRegenaration.instance.player.isPause)
					{
						GameResume();
					}
				}
				else
				{
					ApplicationQuitShow();
				}
			}
		}
		catch (Exception error)
		{
			UILogView.LogError("[GoBack] " + error.Message);
		}
	}
    public void ApplicationQuitShow()
    {
        // The app quits only if the confirm action of the message box runs.
        MesBox.Show(LocalizationHelper.Key("ExitGame"), LocalizationHelper.Key("ThankYouForPlayingOurGame"), string.Empty, false, () =>
		{
			UIManager.ApplicationQuit();
		});
	}

	/// <summary>
	/// Swaps the pause and resume button groups, re-enables touch input, resumes the player if a
	/// run has started, and shows the gameplay canvas once the top menu has finished hiding.
	/// </summary>
	public void GameResume()
	{
		pauseGroup.SetActive(true);
		resumeGroup.SetActive(false);
		touchPanel.SetActive(true);

		if (MapRegenaration.instance.player.isStart)
			MapRegenaration.instance.player.Resume();
		menuTop.Hide(() =>
		{
			if (gamePlayCanvas.state != UIAnimation.State.IsShow)
				gamePlayCanvas.Show();
		});
	}

	/// <summary>
	/// Writes a run's result into curStage, keeping only best values (rank, perfect, bestScore,
	/// process), and copies them to the record's stage that matches the current track id. It then
	/// either wipes everything (reset) or saves locally. A better rank forces a cloud save even
	/// when saveCloud is false. For example, stored rank 1 and a new rank 3 store 3 and request an
	/// upload. With all defaults it only persists the record.
	/// </summary>
	public static void SaveUserData(bool saveCloud, int score = 0, int perfect = 0, int rank = 0, int process = 0, bool reset = false)
	{
        Debug.Log("SaveUserData()");

		if (UserData != null)
		{
			if (curStage != null && curTrack != null)
			{
				// Save best rank
				if (curStage.rank < rank)
				{
					curStage.rank = rank;
					saveCloud = true;
				}
				// Save perfect
				if (curStage.perfect < perfect)
				{
					curStage.perfect = perfect;
				}
				// Save score
				if(curStage.bestScore < score)
				{
                    curStage.bestScore = score;
				}
				// Save process
				if (curStage.process < process)
				{
					curStage.process = process;
				}
				var stageLocal = UserData.stages.FirstOrDefault(x => x.id == curTrack.id);
				if (stageLocal != null)
				{
					stageLocal.perfect = curStage.perfect;
					stageLocal.process = curStage.process;
					stageLocal.rank = curStage.rank;
					stageLocal.unlockTemp = curStage.unlockTemp;
				}
				// Dereferences curStageView whenever curStage and curTrack are both set.
				curStageView.FillData(curStage, curTrack, -1);
			}

			// Reset user data
			if (reset)
			{
				curTrack = null;
				curStage = null;
				UserData = null;

				// Deleting all PlayerPrefs also drops the saved unlock list and the test flags.
				// DoResetPlayerData passes rank 0 and saveCloud false, so no cloud upload follows
				// a reset.
				PlayerPrefs.DeleteAll();
				PlayerPrefs.SetInt("debugStage", 1);
				// Reset list stage
				StorageHelper.DeleteData("UserData");
			}
			else
			{
				// Unlocked stage ids are also kept in PlayerPrefs as "id1|id2|", with a trailing
				// bar, which LoadStagesUnlock reads back and applies to the stages.
				var unlock = string.Empty;
				foreach (var item in UserData.stages)
				{
					if (item.unlock == 1)
					{
						unlock += (item.id + "|");
					}
				}
				if(curStage != null)
				{
					UserData.lastPlayStage = curStage.index;
				}
				// The stored updateTime becomes lastOpen and feeds lastHoursAgo on the next load.
				UserData.updateTime = DateTime.Now.ToString();
				PlayerPrefs.SetString("StagesUnlock", unlock);
				PlayerPrefs.Save();
				StorageHelper.SaveData("UserData", UserData);
			}

			// Save Cloud if need
			if (saveCloud)
			{
				instance.GPGSave();
			}

		}
	}

	/// <summary>
	/// Returns a record in every case: storage first, then the bundled JSON text asset, then a
	/// record holding only the built-in tracks. Any exception also yields the built-in record. A
	/// record that loads with no tracks is given the built-in list.
	/// </summary>
	UserData LoadUserData()
	{
		UserData user = new UserData();
		try
		{
			user = StorageHelper.LoadData<UserData>("UserData");
			if (user == null)
			{
				TextAsset bundledJson = Resources.Load<TextAsset>("dancing-ballz");
				if (bundledJson != null && !string.IsNullOrEmpty(bundledJson.ToString()))
				{
					user = JsonUtility.FromJson<UserData>(bundledJson.ToString());
					UILogView.Log("Load from Json");
				}
			}

			if (user == null)
			{
				user = new UserData { tracks = defaultTrackList };
				UILogView.Log("Load from Class");
			}

			if (user != null)
			{
				lastOpen = DateTime.Now;
				// When updateTime doesn't parse, TryParse writes DateTime.MinValue to lastOpen and
				// lastHoursAgo keeps its previous value.
				if (DateTime.TryParse(user.updateTime, out lastOpen))
				{
					lastHoursAgo = (DateTime.Now - lastOpen).TotalHours;
				}

				if (user.tracks == null || !user.tracks.Any())
				{
					user.tracks = defaultTrackList;
				}
			}
		}
		catch (System.Exception error)
		{
			user = new UserData { tracks = defaultTrackList };
			Debug.LogError("LoadUserData: " + error.Message);
		}
		return user;
	}

	/// <summary>
	/// Sets the A/B group from the toggle (on gives "B", off gives "A"). The next SaveUserData
	/// stores it, and SetUserProperties reports it.
	/// </summary>
	public void SwitchABToggle()
	{
		if (ABToggle)
		{
			if (ABToggle.isOn)
			{
				UserData.ABtesting = "B";
				if (UILogView.isDebugMode) UIToast.ShowNotice("B testing mode...!", 3f);
			}
			else
			{
				UserData.ABtesting = "A";
				if (UILogView.isDebugMode) UIToast.ShowNotice("A testing mode...!", 3f);
			}
		}
	}

	public static DateTime lastTimeLog = new DateTime();
	/// <summary>
	/// Pushes aggregate player properties at most once per 30 seconds: VIP flag, A/B group, play
	/// time, stages owned, start, pass and end counters, total stars, stars gained beyond
	/// totalStarLastPlay, and how many stages hold 0, 1, 2 and 3 stars. The throttle timestamp
	/// moves forward even when no record is loaded, which delays the next attempt by another 30
	/// seconds.
	/// </summary>
	public static void SetUserProperties()
	{
		try
		{
			if ((DateTime.Now - lastTimeLog).TotalSeconds > 30) // Only for 30s
			{
				if (UserData != null && UserData.stages != null)
				{
					FirebaseHelper.UserSetVip(UserData.vip);
					FirebaseHelper.UserABTesting(UserData.ABtesting);
					FirebaseHelper.UserTotalTimePlay(UserData.totalTimePlay);

					// Owned means permanently unlocked, or with a temporary unlock whose expiry
					// tick hasn't passed yet, such as the 30-minute unlock from UnlockStage.
					var totalSongBuy = UserData.stages.Count(x => x.unlock == 1 || x.unlockTemp >= DateTime.Now.Ticks);
					FirebaseHelper.UserSongBuy(totalSongBuy);

					FirebaseHelper.UserSongStart(UserData.totalStart);
					FirebaseHelper.UserSongPass(UserData.totalPass);
					FirebaseHelper.UserSongEnd(UserData.totalEnd);

					var totalStars = UserData.stages.Sum(x => x.rank);
					FirebaseHelper.UserStarsOwn(totalStars);

					// A negative difference, for example after a cloud merge lowers the total, is
					// not reported.
					var totalStarCollected = UserData.stages.Sum(x => x.rank) - totalStarLastPlay;
					if (totalStarCollected > 0)
						FirebaseHelper.UserStarCollect(totalStarCollected);

					var totalLvl0 = UserData.stages.Count(x => x.rank == 0);
					FirebaseHelper.UserStageStarZero(totalLvl0);

					var totalLvl1 = UserData.stages.Count(x => x.rank == 1);
					FirebaseHelper.UserStageStarOne(totalLvl1);

					var totalLvl2 = UserData.stages.Count(x => x.rank == 2);
					FirebaseHelper.UserStageStarTwo(totalLvl2);

					var totalLvl3 = UserData.stages.Count(x => x.rank == 3);
					FirebaseHelper.UserStageStarThree(totalLvl3);
				}

				lastTimeLog = DateTime.Now;
			}
		}
		catch (Exception error)
		{
			UILogView.LogError("SetUserProperties: " + error.Message);
		}
	}

	/// <summary>
	/// Rebuilds the stages from the tracks in index order. Each track gets a stage matched by both
	/// id and index (created when missing), with numb set to its position, pads included. Real
	/// tracks also get a level and a speed: the level rises by one per real track but drops by 3 at
	/// positions 8, 15, 22 and so on. For example, positions 1 to 7 get levels 0 to 6, position 8
	/// gets 4, and position 9 gets 5, which gives speed 0.12 + 5 * 0.002 = 0.13. This speed
	/// replaces any value CheckContent set.
	/// </summary>
	void LoadStagesUnlock()
	{
		Debug.Log("LoadStagesUnlock()");

		if (UserData != null && UserData.stages != null && UserData.tracks != null)
		{
			int i = 0;
			int level = 0;
			// fill data start
			foreach (var track in UserData.tracks.OrderBy(x => x.index))
			{
				var stage = UserData.stages.FirstOrDefault(x => x.id == track.id && x.index == track.index);
				if (stage != null)
				{
					stage.id = track.id;
					stage.index = track.index;
					stage.numb = i;
				}
				else
				{
					UserData.stages.Add(new Stage
					{
						id = track.id,
						index = track.index,
						numb = i
					});
				}

				if (!string.IsNullOrEmpty(track.id))
				{
					if (i >= 7 && i % 7 == 1)
					{
						level -= 3;
					}
					track.level = level;
					track.speed = Mathf.Clamp(speedMin + track.level * speedStep, speedMin, speedMax);
					level++;
				}

				i++;
			}
			// fill data finish

			// Get stages unlock
			var unlockedIdsText = PlayerPrefs.GetString("StagesUnlock", string.Empty);
			// String.Split returns at least one element for any string, so this block runs even
			// when nothing has been saved.
			string[] unlockedIds = unlockedIdsText.Split(new char[] { '|' });
			if (unlockedIds != null && unlockedIds.Any())
			{
				foreach (var stage in UserData.stages)
				{
					if (unlockedIds.Any(x => x.Trim() == stage.id.Trim()))
					{
						stage.unlock = 1;
					}

					// Check track unlock
					CheckTrackUnlock(stage);
				}
			}

			if (UserData.lastPlayStage >= UserData.tracks.Count)
			{
				// For example, 6 tracks and a saved lastPlayStage of 9 give 5.
				UserData.lastPlayStage = UserData.tracks.Count - 1;
			}
		}
	}

	/// <summary>
	/// Passing true wipes the player record after a confirmation. Passing false reloads content
	/// without a prompt and keeps the record. Both go through DoResetPlayerData.
	/// </summary>
	public void ResetGameData(bool resetPlayerData)
	{
		if (resetPlayerData)
		{
            popupMesBox.Show("Reset Data", "Are you sure to delete your saved record?", "Are you sure",
           false, () =>
           {
               textStatus.text = LocalizationHelper.Key("Processing") + LocalizationHelper.Key("pleaseWait");
               StartCoroutine(DoResetPlayerData(resetPlayerData));
           });
        }
		else
		{
            textStatus.text = LocalizationHelper.Key("Processing") + LocalizationHelper.Key("pleaseWait");
            StartCoroutine(DoResetPlayerData(resetPlayerData));
        }
	}

	/// <summary>
	/// Leaves gameplay if it is shown, resets all UI animations, waits until the splash is fully
	/// shown plus 3 seconds, saves or wipes the record, brings the remote database back online, and
	/// reruns the boot load.
	/// </summary>
	IEnumerator DoResetPlayerData(bool resetPlayerData)
    {
        if (gamePlayCanvas.state == UIAnimation.State.IsShow)
			BackFromGamePlay();

		yield return UIManager.instance.DoResetAllUIAnimation();
		splashCanvas.Show();
		while (splashCanvas.state != UIAnimation.State.IsShow)
		{
			yield return null;
		}
		yield return new WaitForSeconds(3);
		stagesCanvas.gameObject.SetActive(true); menuTop.Show(true); // as at boot: the list (so that its tiles refill) and the top menu wake under the splash
		SaveUserData(false, 0, 0, 0, 0, resetPlayerData);
		FirebaseHelper.DatabaseOnline();
		LoadGameData();
    }

	/// <summary>
	/// True when any of these five popups' GameObjects is active. It ignores animation state and
	/// the UIManager popup list that GoBack uses.
	/// </summary>
	public bool IsPopupShowing()
	{
		return instance.popupGameOver.gameObject.activeSelf
			|| instance.popupIAP.gameObject.activeSelf
			|| instance.popupMesBox.gameObject.activeSelf
			|| instance.popupSettings.gameObject.activeSelf
			|| instance.popupAbout.gameObject.activeSelf;
	}

	public void UnlockStage()
	{
		// Reward for a watched video ad. The expiry is stored in ticks 30 minutes ahead; once that
		// passes, SetUserProperties stops counting the stage as owned, and CheckTrackUnlock treats
		// its predecessor role as expired. The save includes a cloud upload.
		curStage.unlockTemp = DateTime.Now.AddMinutes(30).Ticks;
		SaveUserData(true);
		curStageView.FillData(null, null, -1);

		UIToast.ShowUnlock(LocalizationHelper.Key("ShowVideoAdComplete") + "\n" + LocalizationHelper.Key("Unlocked") + " “" + curTrack.name.Trim() + "”...");
	}

	public void BonusLife()
	{
		// Adds the remote-configured lives per ad, resets the game-over popup's die and reborn
		// counters, and saves with a cloud upload.
		LifeCountdownHelper.AddLife(GetBonusLifeEachAds());
		popupGameOver.ResetDieCount();
		popupGameOver.ResetRebornCount();
		SaveUserData(true);

		UIToast.ShowNotice(LocalizationHelper.Key("ShowVideoAdComplete") + "\n" +LocalizationHelper.Key("Got") + " " + GetBonusLifeEachAds() + " " + LocalizationHelper.Key("lives") + " ...");
	}

	private void OnApplicationQuit()
	{
		// Saves locally and reschedules notifications; no cloud upload happens on quit.
		SaveUserData(false);
		SetNotification("onQuit");
	}

	private void OnApplicationPause(bool pause)
	{
		// Forwards the pause state to the ad SDK. Going to the background pauses a started run,
		// saves locally and reschedules notifications; returning rechecks the life countdown.
		if (IronSource.Agent != null)
        {
			IronSource.Agent.onApplicationPause(pause);
		}

		if (pause)
		{
			if (MapRegenaration.instance != null && MapRegenaration.instance.player != null)
			{
				if (MapRegenaration.instance.player.isStart)
				{
					GamePause();
				}
			}
			SaveUserData(false);
			SetNotification("onPause");
		}
		else
		{
			if (LifeCountdownHelper.instance)
				LifeCountdownHelper.instance.Check();
		}
	}

	private void SetNotification(string onAction)
	{
		// Cancels every scheduled notification and schedules them again from current state: the
		// reminder, the gift, and a lives-full alert timed by secondsToMaxLife. The action name is
		// only logged.
		NotifiHelper.CancelAll();
        NotifiHelper.SetReminder();
		GiftHelper.SetNotifiGift();
        NotifiHelper.SetLivesIsFull(LifeCountdownHelper.secondsToMaxLife);
        UILogView.Log("Notifer " + onAction);
	}
	#endregion
	// =================================================================================
	#region IAP

	public void IAP_PurchaseLife()
	{
		// Grants the remote-configured life pack, resets the game-over counters, counts the
		// purchase, saves locally only, and reports it to analytics and attribution.
		LifeCountdownHelper.AddLife(GetBonusLifePurchase());
		popupGameOver.ResetDieCount();
		popupGameOver.ResetRebornCount();
		UserData.iapSuccess++;
		SaveUserData(false);
		UIToast.ShowNotice(LocalizationHelper.Key("ThankYouForPurchasing") + "\n" + LocalizationHelper.Key("Got") + " " + GetBonusLifePurchase() + " " + LocalizationHelper.Key("lives") + " ...");
		AppsFlyerHelper.Log(AppsFlyerHelper.eventId.iap_50_lives);
		FirebaseHelper.UserIAPSuccess(UserData.iapSuccess);
	}

	public void IAP_InfiniteLife()
	{
		// Passes lifeInfinityInHour multiplied by 60, so a value of 24 gives 1440.
		LifeCountdownHelper.InfiniteLife(GameConfig.lifeInfinityInHour * 60);
		popupGameOver.ResetDieCount();
		popupGameOver.ResetRebornCount();
		UserData.iapSuccess++;
		SaveUserData(false);
		UIToast.ShowNotice(LocalizationHelper.Key("ThankYouForPurchasing") + "\n" + LocalizationHelper.Key("Got") + " " + GetHoursInfinityLife() + " " + LocalizationHelper.Key("HoursToInfiniteLives") + " ...");
		AppsFlyerHelper.Log(AppsFlyerHelper.eventId.iap_24_hours);
		FirebaseHelper.UserIAPSuccess(UserData.iapSuccess);
	}

	public void IAP_RemoveAds()
	{
		// The counter, thanks and events run only on the first grant, so a repeated callback isn't
		// counted twice. The flag and cloud save apply every time, and the button hides after 0.5
		// seconds.
		if (!UserData.removedAds)
		{
			UserData.iapSuccess++;
			UIToast.ShowNotice(LocalizationHelper.Key("ThankYouForPurchasing"));
			AppsFlyerHelper.Log(AppsFlyerHelper.eventId.iap_removead);
			FirebaseHelper.UserIAPSuccess(UserData.iapSuccess);
		}

		UserData.removedAds = true;
		SaveUserData(true);

		DOVirtual.DelayedCall(0.5f, () => {
			popupIAP.buttonRemoveAds.SetActive(false);
		});
	}

	public void IAP_VIP(string productId)
	{
		// As with remove-ads, the counting and events happen only on the first VIP grant.
		if (!UserData.vip)
		{
			UserData.iapSuccess++;
			UIToast.ShowNotice(LocalizationHelper.Key("ThankYouForPurchasing"));
			// Any product id containing "vip_discount" reports the discount event instead of the
			// regular VIP event.
			if (productId.Contains("vip_discount"))
			{
				AppsFlyerHelper.Log(AppsFlyerHelper.eventId.iap_vip_discount_75);
			}
			else
			{
				AppsFlyerHelper.Log(AppsFlyerHelper.eventId.iap_vip);
			}
			FirebaseHelper.UserIAPSuccess(UserData.iapSuccess);
		}

		// VIP also removes ads, adds 9999 hours in seconds (35,996,400) to both currentLife and
		// the infinite-life countdown, and clears the life countdown.
		UserData.vip = true;
		UserData.removedAds = true;
		UserData.currentLife += (int)System.TimeSpan.FromHours(9999).TotalSeconds;
		UserData.currentLifeCountDown = 0;
		UserData.infinityLifeCountDown += (long)System.TimeSpan.FromHours(9999).TotalSeconds;
		SaveUserData(true);

		DOVirtual.DelayedCall(0.5f, () => {
			popupIAP.buttonRemoveAds.SetActive(false);
			popupIAP.buttonVip.SetActive(false);
			popupIAP.buttonVipDisCount.SetActive(false);
			popupIAP.isVip.SetActive(true);
			UILogView.Log("IAP_VIP: " + productId);
			AnalyticsHelper.IAP(productId, "success");
		});
	}

	public void IAP_Click(string productId)
	{
		// Only logs and reports to analytics; no player data changes.
		UILogView.Log("IAP_Click: " + productId);
		AnalyticsHelper.IAP(productId, "click");
	}
	public void IAP_Failed(string productId)
	{
		UILogView.Log("IAP_Failed: " + productId);
		AnalyticsHelper.IAP(productId, "failed");
	}

	public void IAP_RestoreDone(string productId)
	{
		// Re-grants restored purchases by product id: the remove-ads id sets that flag, and either
		// VIP id sets VIP, removes ads and extends the infinite-life countdown, without touching
		// currentLife as IAP_VIP does. A cloud save happens only when a known id matched; unknown
		// ids still save locally.
		var saveCloud = false;
		if (productId == "com.evvezo.db.remove_ads")
		{
			saveCloud = true;
			UserData.removedAds = true;
			popupIAP.buttonRemoveAds.SetActive(false);
			UILogView.Log("RestoreDone: " + productId);
			UIToast.ShowNotice(LocalizationHelper.Key("TransactionsRestoredCompleted"));
		}

		if (productId == "com.evvezo.db.vip" || productId == "com.evvezo.db.vip_discount")
		{
			saveCloud = true;
			UserData.vip = true;
			UserData.removedAds = true;
			UserData.infinityLifeCountDown += (long)System.TimeSpan.FromHours(9999).TotalSeconds;
			popupIAP.buttonVip.SetActive(false);
			popupIAP.buttonRemoveAds.SetActive(false);
			UILogView.Log("RestoreDone: " + productId);
			UIToast.ShowNotice(LocalizationHelper.Key("TransactionsRestoredCompleted"));
		}

		SaveUserData(saveCloud);
	}
	#endregion
	// =================================================================================
	#region Remote Config
	public static int GetMapOffsetAppear()
    {
        // All the getters below read through GameConfig, so they throw before DoLoadGameData has
        // loaded a record.
        return GameConfig.mapOffsetAppear;
    }

    public static int GetRankToUnlockNewStage()
	{
		return GameConfig.starToUnlockNewStage;
	}
    public static int GetBonusLifeEachAds()
    {
        return GameConfig.lifeEachWatchAds;
	}
    public static int GetBonusLifePurchase()
    {
        return GameConfig.lifeEachPurchase;
	}
    public static int GetHoursInfinityLife()
    {
        return GameConfig.lifeInfinityInHour;
	}
    public static int GetMaxLife()
    {
        return GameConfig.lifeMax;
	}
    public static int GetTimePerLife()
    {
        return GameConfig.lifeBySeconds;
	}
	public static float GetMinSavePoint()
	{

		// With at least two recorded checkpoints, the first one's progress is the minimum save
		// point; otherwise the remote default is used.
		if (MapRegenaration.instance.realCheckpointProcess.Count >= 2)
		{
			return MapRegenaration.instance.realCheckpointProcess[0];
		}
		return GameConfig.pointSaveDafault;
	}
	public static int GetMaxSavePoint()
	{
		// A fixed bound, not read from remote config.
		return 100;
	}
    public static int GetMaxDieCountToRate()
    {
        return GameConfig.countDieToRate;
	}
    public static int GetMaxDieCountToShowAds()
    {
        return GameConfig.countDieToShowAds;
	}
    public static int GetMaxRebornCountToShowAds()
    {
        return GameConfig.countRebornToShowAds;
	}
    public static float GetUnlockNewStage()
    {
        // Looks up the progress threshold for the number of stars needed to unlock, with stars
        // counted from 1 and clamped into the array. A value of 2 reads pointStar[1], 0 or less
        // reads pointStar[0], and anything past the end reads the last entry. An empty pointStar
        // array throws.
        int index = Mathf.Clamp(GameConfig.starToUnlockNewStage - 1, 0, GameConfig.pointStar.Length - 1);
        return GameConfig.pointStar[index];
    }
    public static int GetBonusByRange(float range)
    {
		// Scans from the last entry to the first and returns the score of the first entry whose
		// range is at least the value, or 0 if none matches. For example, with [{0.3, 50}, {0.1,
		// 100}], a value of 0.05 gives 100, 0.2 gives 50, and 0.5 gives 0.
		for (int i = GameConfig.pointBonus.Length - 1; i >= 0; i--)
		{
			if (range <= GameConfig.pointBonus[i].range)
			{
				return GameConfig.pointBonus[i].score;
			}
		}
		return 0;
	}
	public static float GetTimeLevelPerStarPoint(double progress)
	{
		// Missing or empty remote values are replaced with defaults written into the live config,
		// so every later call sees them too.
		if (GameConfig.minTimePerNoteLevel == null || GameConfig.minTimePerNoteLevel.Length == 0)
			GameConfig.minTimePerNoteLevel = new int[] { 50, 85, 100 }; // minHeight between notes
		// Returns the entry for the first star threshold the progress is still below. With
		// pointStar [0.3, 0.6, 0.9], progress 0.5 returns index 1 (85 with the defaults), and
		// progress at or past every threshold returns 100.
		for (int i = 0; i < GameConfig.pointStar.Length; i++ )
		{
			if (progress < GameConfig.pointStar[i])
				return GameConfig.minTimePerNoteLevel[i];
		}
		return 100;
	}
	#endregion
	// =================================================================================
	#region Google Play Game Service
	public void GPGCheck(Button button)
	{
		// When signed in, this signs out. Otherwise it disables the button, marks the helper busy
		// so GPGSave and GPGLoad stay idle, and loads the cloud record. On a successful load,
		// cloud purchase flags are merged in. The whole cloud record replaces local progress only
		// when its totalPerfect is higher; otherwise the local record is uploaded. Every path
		// clears busy and re-enables the button.
		if (GooglePlayGamesHelper.IsAuthenticated())
		{
			GooglePlayGamesHelper.instance.SignOut();
		}
		else
		{
			button.interactable = false;
			UIToast.ShowLoading(LocalizationHelper.Key("LoadingPleaseWait"));
			GooglePlayGamesHelper.isBusy = true;
			GooglePlayGamesHelper.instance.LoadGameData<PlayerOnCloud>((loadStatus, cloudData) =>
			{
				if (loadStatus == (int)SavedGameRequestStatus.Success && cloudData == null) cloudData = new PlayerOnCloud(); // no cloud save yet: the local data is uploaded
				if (loadStatus == (int)SavedGameRequestStatus.Success && cloudData != null)
				{
					UILogView.Log("[GooglePlayGamesHelper]: LOAD from Cloud Perfect: " + cloudData.totalPerfect + "/"+ UserData.totalPerfect);
					
					if (cloudData.removedAds)
					{
						UserData.removedAds = true;
					}
					if (cloudData.vip)
					{
						UserData.vip = true;
					}

					// For example, 120 perfects in the cloud against 80 locally takes the cloud
					// record. A tie keeps local and uploads it.
					if (cloudData.totalPerfect > UserData.totalPerfect)
					{
						UserData = ConvertToClient(cloudData);
						if (StageListView.instance != null)
						{
							StageListView.instance.FillData(false);
						}
						UIToast.Hide(true);
						button.interactable = true;
						GooglePlayGamesHelper.isBusy = false;
						UILogView.Log("[GooglePlayGamesHelper]: LOAD from Cloud and SAVE to Client");
					}
					else
					{
						GooglePlayGamesHelper.instance.SaveGameData<PlayerOnCloud>((saveStatus) =>
						{
							UIToast.Hide(true);
							button.interactable = true;
							GooglePlayGamesHelper.isBusy = false;
							UILogView.Log("[GooglePlayGamesHelper]: LOAD from Client and SAVE to Cloud");
						}, ConvertToCloud(UserData));
					}
				}
				else
				{
					UIToast.ShowNotice(LocalizationHelper.Key("UnableToLoadGame"));
					button.interactable = true;
					GooglePlayGamesHelper.isBusy = false;
				}
			});
		}
	}
	public void GPGLeaderBoardPerfectShow()
	{
		// Submits the current total perfect count, then opens that leaderboard once the submit
		// callback fires.
		GooglePlayGamesHelper.instance.LeaderboardAddScore((onDone) =>
		{
			GooglePlayGamesHelper.instance.LeaderboardUIShow("LEADERBOARD_PERFECT_ID");
		}, "LEADERBOARD_PERFECT_ID", UserData.totalPerfect);
	}

	public void GPGAchievementsShow()
	{
		GooglePlayGamesHelper.instance.AchievementsShow();
	}

	public void GPGAchievement()
	{
		// Reports achievement steps as current totals: unlocked stages minus one (sent for two
		// achievements), stages with three stars, total stars, and total plays. Each is sent only
		// when positive and only while signed in. The callbacks ignore the outcome.
		if (GooglePlayGamesHelper.IsAuthenticated())
		{
			// Achivement: Sing a song
			var singASongSteps = (UserData.stages.Count(x => x.unlock == 1) - 1);
			if (singASongSteps > 0)
			{
				GooglePlayGamesHelper.instance.AchievementIncrementing(
                    (onDone) =>
                    {

                    }, "ACHIEVEMENT_SING_A_SONG_ID", singASongSteps);
			}

			// Achivement: Start a song
			var startASongSteps = (UserData.stages.Count(x => x.unlock == 1) - 1);
			if (startASongSteps > 0)
			{
				GooglePlayGamesHelper.instance.AchievementIncrementing(
					(onDone) =>
                    {

                    }, "ACHIEVEMENT_START_A_SONG_ID", startASongSteps);
			}

			// Achivement: Collect Star
			var threeStarStages = UserData.stages.Count(x => x.rank == 3);
			if (threeStarStages > 0)
			{
				GooglePlayGamesHelper.instance.AchievementIncrementing(
					(onDone) =>
                    {

                    }, "ACHIEVEMENT_THREE_STARS_ID", threeStarStages);
			}

			// Achivement: Collect Star
			var totalStars = UserData.stages.Sum(x => x.rank);
			if (totalStars > 0)
			{
				GooglePlayGamesHelper.instance.AchievementIncrementing(
					(onDone) =>
                    {

                    }, "ACHIEVEMENT_COLLECT_STARS_ID", totalStars);
			}

			// Achivement: Dieba Dashing
			if (UserData.stages.Sum(x => x.totalPlay) > 0)
			{
				GooglePlayGamesHelper.instance.AchievementIncrementing(
					(onDone) =>
                    {

                    }, "ACHIEVEMENT_TOTAL_PLAY_ID", (int)UserData.stages.Sum(x => x.totalPlay));
			}
		}
	}

	public void GPGSave()
	{
		// Uploads a snapshot of the record unless signed out or a cloud load is in progress
		// (isBusy). The save result is ignored.
		if (GooglePlayGamesHelper.IsAuthenticated() && (!GooglePlayGamesHelper.isBusy))
		{
			GooglePlayGamesHelper.instance.SaveGameData<PlayerOnCloud>((saveStatus) =>
			{

			}, ConvertToCloud(UserData));
		}
	}
	public void GPGLoad()
	{
		// Takes the cloud record only when it has more permanently unlocked stages, for example 12
		// in the cloud against 10 locally; a tie keeps local. busy is cleared only when the load
		// callback fires, whatever the outcome.
		if (GooglePlayGamesHelper.IsAuthenticated() && (!GooglePlayGamesHelper.isBusy))
		{
			GooglePlayGamesHelper.isBusy = true;
			GooglePlayGamesHelper.instance.LoadGameData<PlayerOnCloud>((loadStatus, cloudData) =>
			{
				if (loadStatus == (int)SavedGameRequestStatus.Success && cloudData != null)
				{
					var cloudUnlock = cloudData.stages.Count(x => x.unlock == 1);
					var localUnlock = UserData.stages.Count(x => x.unlock == 1);
					if (cloudUnlock > localUnlock)
					{
						UserData = ConvertToClient(cloudData);
					}
				}
				GooglePlayGamesHelper.isBusy = false;
			});
		}
	}

	/// <summary>
	/// Merges into the existing UserData object and returns that same object instead of building a
	/// new one. Identity and settings are overwritten, purchase flags can only turn on, unlock and
	/// temporary-unlock values are taken from the cloud as they are, and per-stage stats keep the
	/// higher of the two. Cloud stages with no local stage of the same id are skipped.
	/// </summary>
	UserData ConvertToClient(PlayerOnCloud cloud)
	{
		UserData.id = cloud.id;
		UserData.email = cloud.email;
		UserData.name = cloud.email;
		UserData.lastPlayStage = cloud.lastPlayStage;
		UserData.isRated = cloud.isRated;
		UserData.currentChar = cloud.currentChar;
		UserData.totalCoin = cloud.totalCoin;
		UserData.totalPerfect = cloud.totalPerfect;

		if (cloud.removedAds)
		{
			UserData.removedAds = cloud.removedAds;
		}
		if (cloud.vip)
		{
			UserData.vip = cloud.vip;

			// added to fix bug: Game remove vip doesn't work well (from v1.1.1)
			UserData.removedAds = true;
			UserData.infinityLifeCountDown += (long)System.TimeSpan.FromHours(9999).TotalSeconds;
		}

		foreach (var item in cloud.stages)
		{
			var stage = UserData.stages.FirstOrDefault(x => x.id == item.id);
			if (stage != null)
			{
				stage.unlock = item.unlock;
				stage.unlockTemp = item.unlockTemp;
				if (stage.rank < item.rank)
					stage.rank = item.rank;
				if (stage.totalPlay < item.totalPlay)
					stage.totalPlay = item.totalPlay;
				if (stage.totalTime < item.totalTime)
					stage.totalTime = item.totalTime;
				if (stage.process < item.process)
					stage.process = item.process;
				if (stage.perfect < item.perfect)
					stage.perfect = item.perfect;
				if (stage.bestScore < item.bestScore)
					stage.bestScore = item.bestScore;
			}
		}
		return UserData;
	}
	PlayerOnCloud ConvertToCloud(UserData user)
	{
		// Only these fields are uploaded. Counters such as totalStart, totalPass, totalEnd and
		// iapSuccess stay on the device.
		return new PlayerOnCloud
		{
			id = user.id,
			email = user.email,
			name = user.email,
			removedAds = user.removedAds,
			vip = user.vip,
			updateTime = user.updateTime,
			stages = user.stages,
			lastPlayStage = user.lastPlayStage,
			isRated = user.isRated,
			currentChar = user.currentChar,
			totalCoin = user.totalCoin,
			totalPerfect = user.totalPerfect
		};
	}

	public void LocalizationUpdateView()
	{
		// An instance method, so UI events wired in the inspector can trigger the static
		// localization refresh.
		LocalizationHelper.UpdateView();
	}
	#endregion

}
