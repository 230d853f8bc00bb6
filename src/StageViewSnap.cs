/*
 * A list tile for one stage and its track. FillData stores any arguments passed, then redraws:
 * index parity picks the left or right label pair. An empty track id marks a placeholder tile
 * whose look depends on track.index: a rating tile at -1, a get-more tile at 9999 for early
 * stages, otherwise a to-be-continued tile. Playable tracks are drawn locked or unlocked. Click
 * scrolls the list or calls CheckStageToPlay, which records the current stage, track and view in
 * GameUIManager statics and then starts loading, asks to unlock, or handles the placeholder tiles.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using System;
using System.Linq;

public class StageViewSnap : MonoBehaviour
{
  /// <summary>
  /// Position in the list. Its parity picks the label side, and Click compares it with the list's
  /// current index.
  /// </summary>
  public int index;
  public Text titleTextLeft;
  public Text statusTextLeft;
  public Text titleTextRight;
  public Text statusTextRight;
  public Text numbText;
  public Text isLockedIcon;
  public Image imageRank;
  public Image imageBackground;
  public Image imageInSide;
  public ParticleSystem particleOnBeat;
  public LineRectScript line;
  public Button button;
  public Stage stage;
  public Track track;
  
  /// <summary>
  /// Arguments left at their defaults keep the stored values, so FillData() redraws the current
  /// data. Returns false only when an exception is caught and logged; an inactive tile or a missing
  /// stage or track returns true without drawing.
  /// </summary>
  public bool FillData(Stage _stage = null, Track _track = null, int _index = -1)
  {
    try
    {
      if ((gameObject != null) && (gameObject.activeInHierarchy))
      {
        if (_stage != null)
        {
          this.stage = _stage;
        }
        if (_track != null)
        {
          this.track = _track;
        }
        if (_index != -1)
        {
          this.index = _index;
        }
        if ((this.stage != null) && (this.track != null))
        {
          // Stages numbered at or below unlockDefault are marked permanently unlocked on the
          // shared stage object itself, not just for this draw.
          if (this.stage.numb <= GameUIManager.GameConfig.unlockDefault)
          {
            this.stage.unlock = 1;
          }
          // unlockTemp is a tick count compared with the current time, so a temporary unlock holds
          // while it is at or after now; an unlockTemp of 0 never counts.
          bool unlockNow = this.stage.unlock == 1 || this.stage.unlockTemp >= DateTime.Now.Ticks;
          string content = LocalizationHelper.Key("Loading");
          // All four labels are turned on first, and the parity branch then hides one side.
          titleTextLeft.gameObject.SetActive(true);
          statusTextLeft.gameObject.SetActive(true);
          titleTextRight.gameObject.SetActive(true);
          statusTextRight.gameObject.SetActive(true);
          // Even indexes use the left labels and odd ones the right, e.g. index 3 shows
          // titleTextRight.
          if (index % 2 == 0)
          {
            titleTextLeft.gameObject.SetActive(true);
            statusTextLeft.gameObject.SetActive(true);
            titleTextRight.gameObject.SetActive(false);
            statusTextRight.gameObject.SetActive(false);
            // Names under 5 characters get three spaces on the inner side of the label, so "Hi"
            // shows as "   Hi"; track.name itself is left as it is.
            if (this.track.name.Length < 5)
            {
              this.titleTextLeft.text = "   " + this.track.name;
            }
          }
          else
          {
            titleTextLeft.gameObject.SetActive(false);
            statusTextLeft.gameObject.SetActive(false);
            titleTextRight.gameObject.SetActive(true);
            statusTextRight.gameObject.SetActive(true);
            // The mirror case: padding goes after the name, so "Hi" shows as "Hi   ".
            if (this.track.name.Length < 5)
            {
              this.titleTextRight.text = this.track.name + "   ";
            }
          }
          // An empty id marks a placeholder tile rather than a playable track, and track.index
          // chooses which placeholder is drawn.
          if (string.IsNullOrEmpty(this.track.id))
          {
            this.imageBackground.sprite = StageListView.instance.statusStage[0];
            this.imageInSide.color = new Color32(0, 0, 0, 150);
            // rankStage is indexed by stage.rank, so a rank outside that array throws, and the
            // catch logs it and returns false.
            this.imageRank.sprite = StageListView.instance.rankStage[this.stage.rank];
            this.imageRank.color = new Color32(255, 200, 0, 255);
            this.imageRank.gameObject.SetActive(false);
            this.isLockedIcon.text = "\uE006";
            this.isLockedIcon.color = new Color32(255, 200, 0, 255);
            this.isLockedIcon.gameObject.SetActive(true);
            this.numbText.text = this.stage.numb.ToString();
            this.numbText.gameObject.SetActive(false);
            // Rating tile: white icon on a gold inner image, with every label blanked to a single
            // space.
            if (this.track.index == -1)
            {
              this.imageInSide.color = new Color32(255, 200, 0, 255);
              this.isLockedIcon.text = "\uE00A";
              this.isLockedIcon.color = new Color32(255, 255, 255, 255);
              this.titleTextLeft.text = " ";
              this.statusTextLeft.text = " ";
              this.titleTextRight.text = " ";
              this.statusTextRight.text = " ";
            }
            else if (this.track.index == 9999 && this.stage.numb <= 10)
            {
              this.isLockedIcon.text = "\uE109";
              // The tile stays active, so that it can be tapped and later FillData calls redraw it.
              this.gameObject.active = true;
              this.isLockedIcon.color = new Color32(255, 200, 0, 255);
              this.titleTextLeft.text = LocalizationHelper.Key("getMore");
              this.statusTextLeft.text = LocalizationHelper.Key("LoveIt");
              this.titleTextRight.text = LocalizationHelper.Key("getMore");
              this.statusTextRight.text = LocalizationHelper.Key("LoveIt");
            }
            else
            {
              // Any other placeholder is drawn as a to-be-continued tile with its status labels
              // hidden.
              this.isLockedIcon.text = "\uE006";
              this.isLockedIcon.color = new Color32(255, 200, 0, 255);
              this.titleTextLeft.text = LocalizationHelper.Key("toBeContinue");
              this.statusTextLeft.gameObject.SetActive(false);
              this.titleTextRight.text = LocalizationHelper.Key("toBeContinue");
              this.statusTextRight.gameObject.SetActive(false);
            }

          }
          else
          {
            if (!unlockNow)
            {
              // Locked look: dark overlay, lock glyph, rank and number hidden, and no status text.
              this.imageBackground.sprite = StageListView.instance.statusStage[0];
              this.imageInSide.color = new Color32(0, 0, 0, 150);
              this.imageRank.sprite = StageListView.instance.rankStage[this.stage.rank];
              this.imageRank.gameObject.SetActive(false);
              this.isLockedIcon.text = "\uE1F6";
              this.isLockedIcon.gameObject.SetActive(true);
              this.numbText.text = this.stage.numb.ToString();
              this.numbText.gameObject.SetActive(false);
              this.statusTextLeft.gameObject.SetActive(false);
              this.statusTextRight.gameObject.SetActive(false);
            }
            else
            {
              // Unlocked look: the second status sprite, rank and number shown, and status text
              // built from stage.perfect, e.g. 85 gives "85% " followed by the localized
              // "perfect".
              this.imageBackground.sprite = StageListView.instance.statusStage[1];
              this.imageInSide.color = new Color32(255, 255, 255, 255);
              this.imageRank.sprite = StageListView.instance.rankStage[this.stage.rank];
              this.imageRank.gameObject.SetActive(true);
              this.isLockedIcon.text = "\uE1F7";
              this.isLockedIcon.gameObject.SetActive(false);
              this.numbText.text = this.stage.numb.ToString();
              this.numbText.gameObject.SetActive(true);
              content = this.stage.perfect + "% " + LocalizationHelper.Key("perfect");
              this.statusTextLeft.text = content;
              this.statusTextRight.text = content;
            }
            // Unlike the placeholder branch, names of five or more characters are also written
            // here, so the title always reflects the track.
            if (index % 2 == 0)
            {
              if (this.track.name.Length < 5)
              {
                this.titleTextLeft.text = "   " + this.track.name;
              }
              else
              {
                this.titleTextLeft.text = this.track.name;
              }
            }
            else
            {
              if (this.track.name.Length < 5)
              {
                this.titleTextRight.text = this.track.name + "   ";
              }
              else
              {
                this.titleTextRight.text = this.track.name;
              }
            }
          }
        }
      }
    }
    catch (Exception e)
    {
      UILogView.LogError("[StageView] FillData: " + e.Message);
      return false;
    }
    return true;
  }

  /// <summary>
  /// Only tiles whose track.index is 0 or more take focus, so the -1 rating tile never becomes
  /// current. The preview only plays when the list is not changing, the stages canvas is shown and
  /// no stage load is being checked; CheckStageToPlay sets that Checking state when it starts a
  /// load.
  /// </summary>
  public void SetFocus()
  {
    if ((button && this.track.index >= 0))
    {
      button.Select();
      GameUIManager.curStageView = this;
      GameUIManager.curStage = stage;
      GameUIManager.curTrack = track;
      if (!StageListView.instance.uiListView.isChanging && GameUIManager.instance.stagesCanvas.state == UIAnimation.State.IsShow && GameUIManager.instance.loadStage != AssetBundleStatus.Checking)
      {
        UIManager.MusicPlay(GameUIManager.curTrack.source, 0.0f, true, 0.05f);
      }
    }
  }
  
  /// <summary>
  /// Tapping a tile that is not the list's current one only scrolls to it; a second tap on the
  /// now-current tile tries to play it.
  /// </summary>
  public void Click()
  {
    if(index != StageListView.instance.uiListView.currentIndex)
    {
      UIManager.instance.playMusicIsChecking = false;
      StageListView.instance.uiListView.ScrollTo(index);
    }
    else 
    {
      CheckStageToPlay();
    }
  }
  
  public void CheckStageToPlay()
  {
    // Tracks with an id are handled here and always return; tiles with an empty id fall through to
    // the placeholder handling below.
    if (!string.IsNullOrEmpty(track.id))
    {
      GameUIManager.curStageView = this;
      GameUIManager.curTrack = track;
      GameUIManager.curStage = stage;
      // An expired temporary unlock is reset to 0; this reset also runs for permanently unlocked
      // stages.
      if((GameUIManager.curStage.unlockTemp <= System.DateTime.Now.Ticks) || GameUIManager.curStage.unlock == 1)
      {
        GameUIManager.curStage.unlockTemp = 0;
      } 
      // With no lives left, a notice shows and nothing else happens, not even the unlock prompt or
      // the log.
      if (GameUIManager.UserData.currentLife <= 0)
      {
        UIToast.ShowNotice("体力不足！", 3);
        return;
      }
      // Playable when unlocked permanently or while a temporary unlock is still in the future.
      if (GameUIManager.curStage.unlock == 1 || GameUIManager.curStage.unlockTemp > System.DateTime.Now.Ticks)
      {
        // A load starts only while imageLoad's fillAmount is 0.
        if (GameUIManager.instance.imageLoad.fillAmount == 0)
        {
          UIToast.ShowLoading();
          // Setting Checking here also stops SetFocus from starting preview music during the load.
          GameUIManager.instance.loadStage = AssetBundleStatus.Checking;
          
          // Missing tuning gets defaults written back onto the track itself: speed 0.135,
          // smoothCam 5, and zoomCam {8, 7.5, 8.5, 9}.
          if(GameUIManager.curTrack.speed == 0)
          {
            GameUIManager.curTrack.speed = 0.135f;
          }
          if(GameUIManager.curTrack.smoothCam <= 0)
          {
            GameUIManager.curTrack.smoothCam = 5;
          }
          if(GameUIManager.curTrack.zoomCam == null)
          {
            GameUIManager.curTrack.zoomCam = new float[] { 8, 7.5f, 8.5f, 9 };
          }
          
          // The local copies are clamped further without touching the track: a stored speed of 0.1
          // stays 0.1 on the track but runs as 0.125, and a stored smoothCam of 0 would run as 1.
          int smoothCam = Mathf.Max(GameUIManager.curTrack.smoothCam, 1);
          float speed = Mathf.Max(GameUIManager.curTrack.speed, 0.125f);
          // In debug mode with a slider present, the slider value replaces speed entirely,
          // bypassing the 0.125 floor.
          if(MapRegenaration.instance.speedSlider != null && UILogView.isDebugMode)
          {
            speed = MapRegenaration.instance.speedSlider.GetValueScaled();
          }
          
          // With no current map view, Init receives an empty map id.
          string idMap = string.Empty;
          if(GameUIManager.curMapView)
          {
            idMap = GameUIManager.curMapView.data.id;
          }          
          MapRegenaration.instance.Init(idMap, speed, smoothCam);
          
          GameUIManager.curStage = stage;
          GameUIManager.curTrack = track;
          GameUIManager.curStageView = this;
          
          GameUIManager.instance.imageLoad.fillAmount = 0;
          
          // The load canvas starts at the second child of the centered view, so that view needs at
          // least two children.
          Transform currentView = StageListView.instance.uiListView.GetCurrentView<Transform>();
          GameUIManager.instance.loadStageCanvas.position = currentView.GetChild(1).position;
          GameUIManager.instance.loadStageCanvas.SetScale(1);
          GameUIManager.instance.loadStageCanvas.gameObject.SetActive(true);
          
          // After stagesCanvas finishes hiding, the load canvas moves to the origin and scales to
          // 1.35 over 0.3, and LoadStage runs only when the scale tween completes.
          float time = 0.3f;
          GameUIManager.instance.stagesCanvas.Hide(delegate()
          {
            GameUIManager.instance.loadStageCanvas.DOMove(Vector3.zero, time);
            GameUIManager.instance.loadStageCanvas.DOScale(1.35f, time).OnComplete(delegate
            {
              GameUIManager.instance.LoadStage();
            });
          });
        }
        
      }
      else if (GameUIManager.curStage.index >= 0)
      {
        // A locked stage opens the unlock box only when its index is 0 or more; otherwise the tap
        // only logs.
        GameUIManager.MesBox.Unlock();
      }
      // Logged for every playable-track tap that passes the life check, whether or not it was
      // unlocked.
      UILogView.Log("[StageView] " + GameUIManager.curTrack.name.Trim() + "\n" +
               "speed: " +  GameUIManager.curTrack.speed  + " camera: " 
               + GameUIManager.curTrack.smoothCam  + "\n" +
               "perfect: " + GameUIManager.curStage.perfect + " process: " + GameUIManager.curStage.process + "\n" +
               "rank: " + GameUIManager.curStage.rank + " unlock: " + GameUIManager.curStage.unlock + " unlockTemp: " + GameUIManager.curStage.unlockTemp);
      return;
    }
    // The get-more tile needs a connection, an available Firebase and a successful init before the
    // game data is reset. A failed check or init hides the loading toast.
    if (string.IsNullOrEmpty(track.id) && track.index == 9999 && stage.numb <= 10)
    {
      // The GetMore analytics event is logged only when user data and its track list exist; the
      // rest of the flow runs either way.
      if(GameUIManager.UserData != null && GameUIManager.UserData.tracks != null)
      {
        AnalyticsHelper.LogUser("GetMore");
      }
      if (ConnectionHelper.IsConnected)
      {
        UIToast.ShowLoading(LocalizationHelper.Key("LoadingPleaseWait"));
        
        FirebaseHelper.CheckAndFixDependencies(delegate(FirebaseStatus status)
        {
          if (status == FirebaseStatus.Available)
          {
            FirebaseHelper.Initialize(delegate(FirebaseStatus statusInit)
            {
              if(statusInit == FirebaseStatus.Initialized)
              {
                GameUIManager.instance.ResetGameData(false);
              }
              else
              {
                UIToast.Hide();
              }
            });
          }
          else if (UIToast.toastType == ToastType.Loading)
          {
            UIToast.Hide(); // a failed dependency check may have put up its own warning instead
          }
        });
      }
      else
      {
        // Offline, an error toast shows and no Firebase call is made.
        UIToast.ShowError(LocalizationHelper.Key("Oops") + "\n" + LocalizationHelper.Key("NoInternetNotice"));
      }
      return;
    }
    else if (track.index == -1)
    {
      // With at least three stages ranked 2 or higher the rating flow opens directly, e.g. ranks
      // {2, 3, 1, 2} give three; otherwise a thank-you notice shows.
      if(GameUIManager.UserData.stages.Count(x => x.rank >= 2) >= 3)
      {
        GameHelper.instance.Rate();
      }
      else
      {
        UIToast.ShowNotice(LocalizationHelper.Key("ThankYou"));
      }
    }
    else
    {
      // Any other placeholder asks for a review; the callback given to MesBox.Show calls Rate and
      // then sets isRated.
      GameUIManager.MesBox.Show(LocalizationHelper.Key("LoveIt"), LocalizationHelper.Key("PleaseFeelFreeToRateAndWriteYourReview"), LocalizationHelper.Key("ThankYou"), false, delegate()
      {
        GameHelper.instance.Rate();
        GameUIManager.UserData.isRated = true;
      });
    }
  }
  
}
