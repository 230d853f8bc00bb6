/*
 * Moves the player avatar along a rhythm track, where each accepted touch (or, in autoplay, each
 * due time) consumes the next PlayerState from MapRegenaration, scores a perfect bonus from the
 * distance to that point, starts jumps and effects, and may shift the camera. Each frame, Update
 * translates the player along a direction blended from the current segment's fixed angle toward
 * the next point. Meanwhile a coroutine probes the map collider under the player to detect falling
 * off the road or landing on the end map. Die turns elapsed song time into capped progress, fades
 * the music with DOTween and opens the game-over popup after delays. EnableTouch must run before a
 * run: it spawns the character, places it at the map for savePointAtStar and restores the counters
 * saved at the last star point, after which the first touch calls StartGameAfterMusic to align the
 * start with the latency setting.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public partial class PlayerController : MonoBehaviour
{
    /// <summary>
    /// When true, Update fires actions on its own as each point comes due, and a touch only starts
    /// the run.
    /// </summary>
    public bool isAutoPlay = false;

    [HideInInspector]
    public ZenCharacter character;
    [HideInInspector]
    public bool isStart = false;
    [HideInInspector]
    public bool isCanTouch = false;
    [HideInInspector]
    public bool isHighScore = false;
    [HideInInspector]
    public bool isPause = false;
    [HideInInspector]
    public bool isCompleted = false;

    /// <summary>
    /// Seconds given to the death animation and to the music fade from full pitch and volume down
    /// to zero in Die.
    /// </summary>
    public float timeDelayDie = 0.65f;
    [HideInInspector]
    public string[] perfectMesList;

    [HideInInspector]
    public bool moveEfxOnlyPerfect = true;
    /// <summary>
    /// Offset from the player at which the active light is kept; EnableTouch and every
    /// MovementUpdate reposition the light here.
    /// </summary>
    public Vector3 dynLightPoint = new Vector3(7.5f, 10, 0);
    [Header ("Light Settings")]
    public DynamicLight2D.DynamicLight dynLightGradient;
    public DynamicLight2D.DynamicLight dynLightNoGradient;
    /// <summary>
    /// Chosen by CheckLightSupport; it must be set before EnableTouch or MovementUpdate run, since
    /// both move it.
    /// </summary>
    [HideInInspector]
    public DynamicLight2D.DynamicLight dynLight;
    public bool isSupportLightEffect = true;

    [HideInInspector]
    public int characterIndex = 0;
    /// <summary>
    /// Static, so shared by every controller; filled from CharacterListView on the first enable
    /// that finds a non-empty list, and pooled only then.
    /// </summary>
    public static System.Collections.Generic.List<GameObject> allCharacters;
    public static System.Collections.Generic.List<PlayerTrail> allTrails;
    [Header ("Character Settings")]
    [HideInInspector]
    public float speed = 1f;
    /// <summary>
    /// Before 20% progress, a touch farther than this from the next point is dropped unless that
    /// point is a star.
    /// </summary>
    float minDistanceForTouch = 4f;
    public bool isShowToastPerfect = true;

    float delayEfxSpawn = 0.025f;
    float delayMoveObjSpawn = 0.05f;
    /// <summary>
    /// currAction is the segment being travelled, starting where the player actually was at the
    /// touch; nextAction is the upcoming target from MapRegenaration; lastAction only keeps the
    /// jump flag that Die reads.
    /// </summary>
    [HideInInspector]
    public PlayerState lastAction;
    [HideInInspector]
    public PlayerState currAction;
    [HideInInspector]
    public PlayerState nextAction;
    /// <summary>
    /// Star count recorded at death; EnableTouch respawns at the map returned for this star unless
    /// it is called with a reset.
    /// </summary>
    [HideInInspector]
    public int savePointAtStar = 0;
    [HideInInspector]
    public int mapCount = 0;
    /// <summary>
    /// The Saving counterparts are snapshots taken at each star point and restored by EnableTouch
    /// on respawn.
    /// </summary>
    int perfectCount = 0, perfectCountSaving = 0;
    [HideInInspector]
    public bool waitForPause = false;

    /// <summary>
    /// Star points passed this run; reaching the end map sets it to 3.
    /// </summary>
    int star = 0;
    int scoreSaving = 0;
    int checkRaycastCount = 0;
    int actionCount = 0, actionCountSaving = 0;
    /// <summary>
    /// Song time in seconds, starting from the spawn map's atTime; totalTime is the MIDI duration
    /// set in EnableTouch.
    /// </summary>
    float elapsedTime = 0, totalTime = 0;
    /// <summary>
    /// Both are percentages in 0–100: process is song progress, perfectRate is perfect touches per
    /// counted action.
    /// </summary>
    float process = 0, perfectRate = 0;
    /// <summary>
    /// Autoplay trigger: set to 0.2 when a point is due, then counted down, so an action fires only
    /// in a frame where it was just set.
    /// </summary>
    float delayAuto = 0;

    System.Collections.Generic.List<PlayerTrail> currTrails;
    Coroutine checkingAliveCoroutine;
    Vector3 currentVelocity = Vector3.zero;
    MapChild lastMapChild;
    bool waitForDie = false;

    float anglePerfect = 0f;
    float angleReal = 0f;
    /// <summary>
    /// Seconds since the last accepted touch, growing until it reaches timeToCorrentRoad; their
    /// ratio blends the steering in MovementUpdate.
    /// </summary>
    public float elapsedToCorrectRoad = 0f;
    public float timeToCorrentRoad = 1f;
    /// <summary>
    /// Higher values make camera changes likelier and lower the zoom floor in the camera block of
    /// PlayerActionInTouch.
    /// </summary>
    public int smoothCameraLevel = 1;

    int currentScore = 0;
    /// <summary>
    /// Multiplier for perfectRanks: with 5 the combo thresholds are 5, 10, 25, 50, 100 and 250.
    /// </summary>
    public int perfectRank = 5;
    private int currentPerfectRank;
    float[] perfectRanks = new float[6] { 1, 2, 5, 10, 20, 50 };

    /// <summary>
    /// Highest perfect message index reached since the last reset.
    /// </summary>
    public int maxPerfectRanksInGame = 0;
    int currentRank = 0;

    /// <summary>
    /// Creates the states before OnEnable or EnableTouch use them, and clears any perfect toast
    /// left on screen.
    /// </summary>
    private void Awake()
    {
        currAction = new PlayerState();
        lastAction = new PlayerState();

        currTrails = new System.Collections.Generic.List<PlayerTrail>();

        PerfectToast.Show(string.Empty, 0f);
    }

    private void OnEnable()
    {
        // Pools are built once per static list: a later enable finds allCharacters filled and
        // skips this, so each character gets one pooled instance and each trail ten.
        if (allCharacters == null || !allCharacters.Any())
        {
            if (CharacterListView.playerList != null && CharacterListView.playerList.Any())
            {
                allCharacters = CharacterListView.playerList;
                for (int i = 0; i < allCharacters.Count; i++)
                {
                    allCharacters[i].CreatePool(1);
                }
                allTrails = CharacterListView.trailList;
                for (int i = 0; i < allTrails.Count; i++)
                {
                    allTrails[i].CreatePool(10);
                }
            }
        }
        perfectMesList = new string[5] {
            LocalizationHelper.Key ("perfectMesList_0"),
            LocalizationHelper.Key ("perfectMesList_1"),
            LocalizationHelper.Key ("perfectMesList_2"),
            LocalizationHelper.Key ("perfectMesList_3"),
            LocalizationHelper.Key ("perfectMesList_4"),
        };
    }

    private void OnDisable()
    {
        // Stops the off-road probe so it cannot call Die while the component is disabled.
        if (checkingAliveCoroutine != null)
        {
            StopCoroutine(checkingAliveCoroutine);
        }
    }

    /// <summary>
    /// Returns any previous character to its pool before spawning the one selected in
    /// CharacterListView as a child of this object.
    /// </summary>
    void InitCharacter()
    {
        if (character != null)
        {
            character.gameObject.Recycle();
        }
        characterIndex = CharacterListView.charaterIndex;
        character = allCharacters[characterIndex].Spawn().GetComponent<ZenCharacter>();
        character.transform.SetParent(transform);
        CheckParticleCollision();

        // The animation speed is the inverse of one jump's duration: jumpDistance plus 0.5 covered
        // at speed·60 units per second. For example, jumpDistance 2.5 and speed 1 give 3/60 = 0.05
        // s and an animation speed of 20.
        float distance = MidiUtils.jumpDistance + 0.5f;
        float time = distance / (speed * 60f);

        character.SetAnimationSpeed(1 / time);
        character.Idle();
    }

    void Update()
    {
        // Runs while playing and not paused, and also during the short waitForDie window after Die
        // so the player keeps sliding.
        if ((isStart && !isPause) || waitForDie)
        {
            if (isAutoPlay)
            {
                // An action is due from 0.02 s before its atTime; each firing advances nextAction,
                // so the following point is usually not yet due and delayAuto drops below 0.2
                // again.
                if (nextAction != null && (elapsedTime - nextAction.atTime > -0.02f))
                {
                    delayAuto = 0.2f;
                }
                if (delayAuto >= 0.2f)
                {
                    PlayerActionInTouch();
                }
                delayAuto -= Time.deltaTime;
            }

            MovementUpdate();
        }
    }

    public void TouchHandle()
    {
        // With the parent inactive, the touch panel is switched off and the touch ignored.
        if (!transform.parent.gameObject.activeSelf)
        {
            GameUIManager.instance.touchPanel.SetActive(false);
            return;
        }

        if (isAutoPlay)
        {
            if (!isStart)
            {
                StartCoroutine(StartGameAfterMusic());
            }
            return;
        }
        PlayerActionInTouch();
    }

    private void PlayerActionInTouch()
    {
        // Touches are ignored while the map is loading, when touch is disabled, or when paused;
        // the first accepted one starts the run instead of acting.
        if (MapRegenaration.instance.isLoading || !isCanTouch || isPause)
        {
            return;
        }
        if (!isStart)
        {
            StartCoroutine(StartGameAfterMusic());
            return;
        }

        // The first 0.2 s of song time ignore touches.
        if (elapsedTime > 0.2f && nextAction != null)
        {
            // Only jump points, or points whose map type is ordered at or after VERTICAL in
            // MapType, react to a touch; others leave every state unchanged.
            if (nextAction.mapType >= MapType.VERTICAL || nextAction.isJump)
            {
                elapsedToCorrectRoad = 0f;
                Vector3 pos = nextAction.point;
                float distance = (pos - transform.position).magnitude;

                // Early leniency: before 20% progress a touch far from the target is dropped
                // silently, but a star point is taken at any distance.
                if (process < 20f && distance > minDistanceForTouch && !nextAction.isStar)
                {
                    return;
                }
                // The bonus comes from the distance between the player and the ideal point; a
                // bonus of 1 takes the perfect branch below.
                int perfect = GameUIManager.GetBonusByRange(distance);
                GameUIManager.UserData.totalPerfect += perfect;
                perfectCount += perfect;
                {
                    // The new segment takes the target's type and flags but begins at the player's
                    // current position, so drift is carried forward rather than snapped away.
                    currAction.mapType = nextAction.mapType;
                    currAction.isJump = nextAction.isJump;
                    currAction.isStar = nextAction.isStar;
                    currAction.point = transform.position;
                    currAction.isEggs = nextAction.isEggs;

                    lastAction.isJump = currAction.isJump;
                }

                if (currAction.isJump)
                {
                    Jump();
                }

                // A star point snapshots the counters for respawn; the star count only rises when
                // the point is no more than 1 unit below the player.
                if (currAction.isStar)
                {
                    MapRegenaration.SpawnStarEfx(delayEfxSpawn, pos);

                    perfectCountSaving = perfectCount;
                    actionCountSaving = actionCount;
                    scoreSaving = currentScore;
                    if (pos.y - transform.position.y > -1f)
                    {
                        MapRegenaration.SpawnObjMoveEfx(delayEfxSpawn, star);
                        this.star++;
                    }
                }
                else if (perfect == 1)
                {
                    // The particle burst grows with the session's perfect count, two extra
                    // particles per perfect.
                    if (MapRegenaration.instance.particleStar)
                    {
                        MapRegenaration.instance.particleStar.Emit(MapRegenaration.instance.particleStarEmit + perfectCount * 2);
                    }
                    MapRegenaration.SpawnEfxOnMoving(delayEfxSpawn, pos, true);
                    MapRegenaration.SpawnObjMoveEfx(delayEfxSpawn);
                }
                else
                {
                    // Non-perfect touches get the plain effect; the moving object only appears for
                    // touches within 1 unit and only when moveEfxOnlyPerfect is off.
                    MapRegenaration.SpawnEfxOnMoving(delayEfxSpawn, pos, false);
                    if (distance < 1f && !moveEfxOnlyPerfect)
                    {
                        MapRegenaration.SpawnObjMoveEfx(delayMoveObjSpawn);
                    }
                }
                BGColorHelper.instance.GoToNextColor(currAction.isJump);

                // Progress and perfect rate are refreshed half a second later; that call also
                // counts one action.
                DelayedCall(0.5f, () =>
                {
                    CheckPerfect();
                });
                SetPerfectRank(perfect);
                {
                    // This local progressStep is a 0–7 bucket of song progress, unlike the
                    // percentage field process. For example, elapsed 30 s of a 60 s song gives floor(3.5)
                    // = 3.
                    float progressStep = Mathf.FloorToInt(elapsedTime * 7f / totalTime);

                    // randomRoll is drawn from [0, 20 − progressStep). For smoothCameraLevel 1:
                    // level2 3.5, angleLevel 1, minZoom 3.8; for level 2: level2 3, angleLevel 2,
                    // minZoom 3.0.
                    var randomRoll = Random.Range(0f, 20f - progressStep);
                    var level2 = (8 - smoothCameraLevel) * 0.5f;
                    var angleLevel = smoothCameraLevel == 1 ? 1f : 2f;
                    var minZoom = (5 - smoothCameraLevel) * 0.8f + 0.6f;

                    // progressStep is a whole number, so this holds from step 2, i.e. once elapsed
                    // time reaches 2/7 of the song.
                    if (progressStep >= 1.75f)
                    {
                        // In easy mode the odds grow with the track level, otherwise with
                        // smoothCameraLevel. The tilt is ±45° at random, doubled to ±90° past step
                        // level2 when angleLevel is 2.
                        var additionSpeed = GameUIManager.instance.easyMode ? 0.075f * (GameUIManager.curTrack.level - 1) : 0.6f * smoothCameraLevel;
                        var angle = 45f * (Random.Range(0, 2) == 0 ? -1 : 1) * (progressStep <= level2 ? 1f : angleLevel);
                        // The chance rises with progress: at step 4 with additionSpeed 0.6, a roll
                        // in [0, 16) at or below 4.6 changes the camera, about 29% of the time.
                        if (randomRoll <= progressStep + additionSpeed)
                        {
                            // Zoom goes from 6 − 1.5·progressStep, clamped between minZoom and 4. At
                            // progressStep 2 that is 3, which is raised to minZoom when minZoom is
                            // higher.
                            CameraFollow.instance.Change(Mathf.Clamp(6f - progressStep * 1.5f, minZoom, 4f), angle);
                        }
                    }
                }

                // Consumes the next point; with none left the player faces the end map instead.
                nextAction = MapRegenaration.GetNextAction();

                var head = Vector3.zero;
                if (nextAction != null)
                {
                    head = nextAction.point - currAction.point;
                    mapCount = nextAction.index;
                }
                else
                {
                    var endMap = MapRegenaration.instance.GetEnd();
                    if (endMap != null)
                    {
                        head = (endMap.transform.position - currAction.point).normalized;
                    }
                }
                // Subtracting 90° makes a straight-up heading (0, 1) give a facing angle of 0.
                var facingAngle = Mathf.Atan2(head.y, head.x) * Mathf.Rad2Deg - 90f;
                character.SetDirector(facingAngle);
            }
        }
    }

    System.Collections.IEnumerator StartGameAfterMusic()
    {
        // Needs a life; touch stays off while waiting, and the music is started at elapsedTime so
        // a respawn resumes from the checkpoint's song position.
        if (!CheckCanPlay())
        {
            yield break;
        }
        isCanTouch = false;
        var latency = GameUIManager.instance.latencySlider.GetValueScaled();

        if (UIManager.instance.musicToggle.isOn)
        {
            UIManager.instance.musicAudioSource.volume = UIManager.instance.musicVolume.value;
        }
        UIManager.instance.musicAudioSource.time = elapsedTime;
        UIManager.instance.musicAudioSource.loop = false;
        var wait0dot1s = new WaitForSeconds(0.1f);

        character.Move();
        // Negative latency starts the game at once and delays the music until elapsedTime reaches
        // −latency, checked every 0.1 s.
        if (latency < 0)
        {
            isStart = true;
            isCanTouch = true;
            StartGame();

            while (elapsedTime + latency < 0)
            {
                yield return wait0dot1s;
            }

            UIManager.instance.musicAudioSource.pitch = 1f;
            UIManager.instance.musicAudioSource.Play();
        }
        else
        {
            // Otherwise the music leads and the game starts once audio time reaches elapsedTime +
            // latency. For example, at elapsedTime 0 with latency 0.15 the check passes after two
            // 0.1 s waits, about 0.2 s in. If playback stops while waiting, the start is abandoned
            // and touch is re-enabled.
            UIManager.instance.musicAudioSource.pitch = 1f;
            UIManager.instance.musicAudioSource.Play();
            while (UIManager.instance.musicAudioSource.time < elapsedTime + latency)
            {
                if (!UIManager.instance.musicAudioSource.isPlaying)
                {
                    isStart = false;
                    isCanTouch = true;
                    yield break;
                }
                yield return wait0dot1s;
            }

            if (UIManager.instance.musicAudioSource.isPlaying)
            {
                isStart = true;
                isCanTouch = true;
                StartGame();
            }
        }
    }

    void StartGame()
    {
        // Records the play, spends a life, hides the top menu, spawns a fresh trail and starts the
        // off-road probe.
        AnalyticsHelper.LevelProcess("Start");
        PerfectToast.Show(string.Empty, 0f);
        GameUIManager.instance.textStatus.text = string.Empty;
        GameUIManager.curStage.totalPlay++;
        GameUIManager.curStage.totalTime += elapsedTime;

        GameUIManager.UserData.totalStart++;
        LifeCountdownHelper.ReduceLife();

        GameUIManager.instance.menuTop.Hide();

        checkRaycastCount = 0;
        SpawnTrail();
        isPause = false;
        isCompleted = false;
        waitForDie = false;
        checkingAliveCoroutine = StartCoroutine(CheckRaycastWhileMovement());
        elapsedToCorrectRoad = 0f;
        // A non-positive correctRoadRate in the config is replaced with 20 and kept there.
        if (GameUIManager.GameConfig.correctRoadRate <= 0)
        {
            GameUIManager.GameConfig.correctRoadRate = 20;
        }

        // Steering correction time grows with speed and stars passed: rate 20 with speed 1 gives
        // 20 s at star 0 and 40 s after one star.
        timeToCorrentRoad = GameUIManager.GameConfig.correctRoadRate * speed * (star + 1);
        if (timeToCorrentRoad <= 0f)
        {
            timeToCorrentRoad = 1f;
        }
    }

    void Die()
    {
        // Progress is capped at 99 unless the track is complete, then kept just under each
        // checkpoint not yet earned. For example, with checkpoints at 33 and 66, dying at 50% with
        // no star reports 32, and at 70% with one star reports 65.
        process = Mathf.Clamp(elapsedTime * 100f / totalTime, 0f, 100f);
        if (!isCompleted && process >= 100f)
        {
            process = 99f;
        }
        if (this.star <= 0 && process >= MapRegenaration.instance.realCheckpointProcess[0])
        {
            process = MapRegenaration.instance.realCheckpointProcess[0] - 1;
        }
        if (this.star <= 1 && process >= MapRegenaration.instance.realCheckpointProcess[1])
        {
            process = MapRegenaration.instance.realCheckpointProcess[1] - 1;
        }
        var star = this.star;
        savePointAtStar = star;
        // Once a star is earned, the reported progress is at least that star's configured point.
        var reportedProcess = star <= 0 ? process : Mathf.Max(GameUIManager.GameConfig.pointStar[star - 1], process);
        // Counts the death as one more action, which lowers perfectRate.
        CheckPerfect();

        UIToast.ShowLoading(string.Empty, 5f);
        PerfectToast.Show(string.Empty, 0f);
        // When the character's death animation finishes, screen and camera shake and every live
        // trail is removed.
        character.Die(isCompleted, timeDelayDie, () =>
        {
            GameUIManager.instance.gamePlayCanvas.transform.DOShakePosition(1.5f, 1.5f);
            CameraFollow.instance.transform.DOShakePosition(1f, 1f);

            foreach (var trail in currTrails)
            {
                trail.Kill ();
            }
            currTrails.Clear();
        });
        GameUIManager.instance.touchPanel.SetActive (false);

        // After a non-jump segment the player keeps moving for 0.05 s through waitForDie, then
        // both states are replaced with defaults.
        if (!lastAction.isJump)
        {
            waitForDie = true;
            DOVirtual.DelayedCall(0.05f, () =>
            {
                waitForDie = false;
                currAction = new PlayerState();
                lastAction = new PlayerState();
            });
        }
        // The tween value s runs from 1 to 0 over timeDelayDie and scales pitch and volume
        // together while music is on; at 0 the music stops and the popup follows 1.5 s later.
        DOVirtual.Float(1f, 0f, timeDelayDie, (s) =>
        {
            if (UIManager.instance.musicToggle.isOn)
            {
                UIManager.instance.musicAudioSource.pitch = s;
                UIManager.instance.musicAudioSource.volume = s * UIManager.instance.musicVolume.value;
            }
            if (s <= 0)
            {
                UIManager.instance.musicAudioSource.pitch = 1f;
                UIManager.instance.musicAudioSource.Stop();
                UIToast.Hide ();
                DOVirtual.DelayedCall(1.5f, () =>
                {   
                    GameUIManager.instance.gamePlayCanvas.transform.localPosition = Vector3.zero;
                    GameUIManager.instance.menuTop.Show();

                    // Analytics branch on the star count captured at death: 3 records a finish, 2
                    // a pass, and fewer log a hardness bucket by play count when the stage rank is
                    // below 2.
                    if (star == 3)
                    {
                        if (GameUIManager.curStage.rank != 3)
                        {
                            GameUIManager.curStage.totalPlayEnd++;
                            if (GameUIManager.curStage.rank < 2)
                            {
                                AnalyticsHelper.FirstUnlock(3);
                            }
                        }
                        else if (GameUIManager.curStage.rank == 3)
                        {
                            AnalyticsHelper.MostPopulatedTrack("Finish");
                        }

                        GameUIManager.UserData.totalEnd++;
                        AnalyticsHelper.LevelProcess("Finish");
                    }
                    else if (star == 2)
                    {
                        if (GameUIManager.curStage.rank < 2)
                        {
                            GameUIManager.curStage.totalPlayPass++;
                            AnalyticsHelper.FirstUnlock(2);
                        }
                        GameUIManager.UserData.totalPass++;
                        AnalyticsHelper.LevelProcess("Finish");
                    }
                    else
                    {
                        if (GameUIManager.curStage.rank < 2)
                        {
                            if (GameUIManager.curStage.totalPlay > 30)
                            {
                                AnalyticsHelper.MostHardTrack(30);
                            }
                            else if (GameUIManager.curStage.totalPlay > 20)
                            {
                                AnalyticsHelper.MostHardTrack(20);
                            }
                            else if (GameUIManager.curStage.totalPlay > 10)
                            {
                                AnalyticsHelper.MostHardTrack(10);
                            } else if (GameUIManager.curStage.totalPlay > 5)
                            {
                                AnalyticsHelper.MostHardTrack(5);
                            } else
                            {
                                AnalyticsHelper.MostHardTrack(0);
                            }
                        }
                    }

                    FirebaseHelper.UserPlayTime(Mathf.FloorToInt(this.elapsedTime));

                    GameUIManager.UserData.totalTimePlay += Mathf.FloorToInt(this.elapsedTime);
                    GameUIManager.instance.popupGameOver.totalPlayTime += this.elapsedTime;
                    // The popup's perfect figure is perfectRate scaled by reported progress: 80%
                    // perfect at 50% progress shows 40.
                    GameUIManager.instance.popupGameOver.Show(currentScore, (int)(perfectRate * reportedProcess / 100f), star, (int)reportedProcess);
                });
            }
        });

        // These flags clear immediately, before any of the delayed callbacks run.
        isStart = false;
        isCanTouch = false;
        isHighScore = false;
        if (checkingAliveCoroutine != null)
        {
            StopCoroutine(checkingAliveCoroutine);
        }
    }

    public void Pause()
    {
        // Clears the pending-pause flag that Jump's landing callback checks.
        waitForPause = false;
        isPause = true;
        UIManager.instance.musicAudioSource.Pause();
        PerfectToast.Show(string.Empty, 0f);
        character.Idle();
    }

    public void Resume()
    {
        isPause = false;
        UIManager.instance.musicAudioSource.UnPause();
        character.Move();
    }

    public void EnableTouch(bool isReset)
    {
        // Prepares a run: isReset wipes saved progress and the combo so the player spawns at the
        // first map; otherwise the saved star decides the spawn map.
        GameUIManager.instance.touchPanel.SetActive (true);

        if (isReset)
        {
            savePointAtStar = 0;
            perfectCount = 0;
            actionCount = 0;
            perfectCountSaving = 0;
            actionCountSaving = 0;
            scoreSaving = 0;
            star = 0;
            SetPerfectRank (-1);
        }

		InitCharacter();
		currentVelocity = Vector2.up;
        lastMapChild = null;
        isCanTouch = true;
        isStart = false;
        isPause = false;
        waitForPause = false;
        MapRegenaration.instance.completedEfx.gameObject.SetActive (false);
        character.StartGame();
        // The spawn map gives the position and the song time; mapCount points one past its index.
        var spawnMap = MapRegenaration.instance.GetMapAtStar(savePointAtStar, out var spawnMapIndex);
        transform.position = spawnMap.transform.position;
        mapCount = spawnMapIndex + 1;
        elapsedTime = spawnMap.playerState.atTime;
        MapRegenaration.instance.Reset(spawnMapIndex);

        // At the first map the current segment is forced to UP; at a checkpoint the first action
        // returned supplies the segment's type and jump flag and the second becomes the target.
        if (spawnMapIndex == 0)
        {
            currAction.mapType = MapType.UP;
            nextAction = MapRegenaration.GetNextAction();
        }
        else
        {
            var checkpointAction = MapRegenaration.GetNextAction();
            currAction.mapType = checkpointAction.mapType;
            currAction.isJump = checkpointAction.isJump;
            nextAction = MapRegenaration.GetNextAction();
        }
        currAction.point = transform.position;

        dynLight.transform.position = transform.position + dynLightPoint;

        {
            CameraFollow.instance.SetRotate(-1, 1);
        }

        CameraFollow.instance.SetZoom(0.5f, true);

        // Trails from the previous run are removed.
        foreach (var trail in currTrails)
        {
            trail.Kill ();
        }
        currTrails.Clear();

        checkRaycastCount = 0;
        totalTime = (float)MapRegenaration.instance.midiFile.Duration;
        // Refreshes the slider for the spawn position; the action count it bumps is overwritten
        // just below.
        CheckPerfect();

        // At the first map the time and stars are zeroed; at a checkpoint the move effect for the
        // last star is replayed.
        if (spawnMapIndex == 0)
        {
            perfectCountSaving = 0;
            actionCountSaving = 0;
            elapsedTime = 0f;
            star = 0;
        }
        else
        {
            MapRegenaration.SpawnObjMoveEfx(0.001f, star - 1);
        }
        // Counters come back from the snapshot taken at the last star point, or zero after a
        // reset.
        perfectCount = perfectCountSaving;
        actionCount = actionCountSaving;
        currentScore = scoreSaving;

        if (nextAction != null)
        {
            var head = nextAction.point - currAction.point;
            var facingAngle = Mathf.Atan2(head.y, head.x) * Mathf.Rad2Deg - 90f;
            character.SetDirector(facingAngle);
        }
        else
        {
            character.SetDirector(0);
        }
    }

    void MovementUpdate()
    {
        // Up is the fallback velocity each frame.
        currentVelocity = Vector2.up;
        // A missing target, or one at the origin, heads the player toward the cached end map, or
        // along the segment's own direction if there is no end map.
        if (nextAction == null || nextAction.point == Vector3.zero)
        {
            if (lastMapChild == null)
            {
                lastMapChild = MapRegenaration.instance.GetEnd();
            }
            if (lastMapChild != null)
            {
                currentVelocity = (lastMapChild.transform.position - currAction.point).normalized;
            }
            else
            {
                currentVelocity = currAction.GetVelocity();
            }
        }
        else
        {
            var direct = (nextAction.point - currAction.point).normalized;
        
             // Autoplay moves straight at the target.
             if (isAutoPlay)
             {
                currentVelocity = direct;
            }
            else
            {
                
                // anglePerfect is the target's atan2 angle in whole degrees, shifted by at most
                // one 90° step toward the segment angle from GetRotate.
                anglePerfect = Mathf.Round(Mathf.Atan2(direct.y, direct.x) * Mathf.Rad2Deg);
                angleReal = currAction.GetRotate();
                if (anglePerfect > angleReal + 45)
                {
                    anglePerfect -= 90;
                }
                if (anglePerfect < angleReal - 45)
                {
                    anglePerfect += 90;
                }

                // The blend rises from 0 toward 1 as elapsedToCorrectRoad approaches
                // timeToCorrentRoad, and Lerp clamps it. Its end value reflects anglePerfect about
                // angleReal, as the (−cos, sin) velocity form needs: on an UP segment (90) with
                // the target at 80°, it reaches 100°, giving (0.17, 0.98), which points at 80°.
                var correctionBlend = elapsedToCorrectRoad / (timeToCorrentRoad);
                var angleMoving = Mathf.Lerp(angleReal, angleReal * 2f - anglePerfect, correctionBlend);

                currentVelocity.Set(-Mathf.Cos(angleMoving * Mathf.Deg2Rad), Mathf.Sin(angleMoving * Mathf.Deg2Rad), 0f);
            }
        }

        // Song time uses deltaTime while movement uses smoothDeltaTime, so the two can drift
        // slightly apart.
        elapsedTime += Time.deltaTime;

        if (isCompleted)
        {
            currentVelocity = Vector3.zero;
        }

        // Speed is in units per 1/60 s, so speed 1 covers 60 units per second.
        transform.Translate(currentVelocity * speed * 60f * Time.smoothDeltaTime);

        dynLight.transform.position = transform.position + dynLightPoint;

        if (elapsedToCorrectRoad < timeToCorrentRoad)
        {
            elapsedToCorrectRoad += Time.smoothDeltaTime;
        }
    }

    System.Collections.IEnumerator CheckRaycastWhileMovement()
    {
        // Probes the map collider under the player every 0.05 s for as long as the run lasts.
        bool onRoad = false;
        var delta = Vector3.zero;
        var raycastPos = Vector3.zero;

        int mapLayer = LayerMask.GetMask("Map Layer");
        string mapTag = "map";
        string jumpTag = "jump";
        string startTag = "start map";

        var wait0dot05s = new WaitForSeconds(0.05f);
        while (true)
        {
            // No probing while airborne.
            if (character.isJumping)
            {
                yield return wait0dot05s;
            }
            else
            {
                onRoad = false;
                // During a jump segment the probe point leads the player by a tenth of the segment
                // velocity.
                delta = currAction.isJump ? currAction.GetVelocity() * 0.1f : Vector3.zero;
                raycastPos = transform.position + delta;
                var hit = Physics2D.Raycast(raycastPos, Vector3.zero, Mathf.Infinity, mapLayer);

                if (hit.collider != null)
                {
                    if (hit.collider.CompareTag(mapTag) || hit.collider.CompareTag(jumpTag))
                    {
                        onRoad = true;
                        yield return wait0dot05s;
                    }
                    else if (hit.collider.CompareTag(startTag))
                    {
                        onRoad = true;
                        var hitPos = hit.transform.position;
                        var playerY = transform.position.y;
                        if (hitPos.y - playerY < 0.25f && elapsedTime > 5f)
                        {
                            MapRegenaration.instance.completedEfx.gameObject.SetActive (true);
                            MapRegenaration.SpawnStarEfx(0, hitPos);
                            MapRegenaration.SpawnObjMoveEfx(0, 2);

                            star = 3;
                            isCompleted = true;
                            Die();
                            CameraFollow.instance.SetZoom(1, true);
                            yield break;
                        }
                        else
                        {
                            yield return null;
                        }
                    }
                }

                // Off the road with localScale.x at most 1 kills the player; a larger scale only
                // waits and retries.
                if (transform.localScale.x <= 1f && !onRoad)
                {
                    Die();
                    yield break;
                }
                else if (!onRoad)
                {
                    yield return wait0dot05s;
                }
            }
        }
    }

    void CheckPerfect()
    {
        // Every call counts an action: 3 perfects over 4 actions give a perfectRate of 75.
        actionCount++;
        process = Mathf.Clamp(elapsedTime * 100f / totalTime, 0f, 100f);
        if (!isCompleted && process >= 100f)
        {
            process = 99f;
        }
        perfectRate = Mathf.Clamp(perfectCount * 100f / actionCount, 0f, 100f);

        MapRegenaration.instance.checkPointSlider.SetValue(process);
    }

    public bool CheckCanPlay()
    {
        // A run needs at least one life; otherwise a notice is shown.
        if (GameUIManager.UserData.currentLife > 0)
        {
            return true;
        }
        UIToast.ShowNotice("体力不足");
        return false;
    }

    public void CheckAutoPlay(Toggle toggle)
    {
        isAutoPlay = toggle.isOn;
        if (isAutoPlay)
        {
            UIToast.ShowNotice("Auto play is turn ON");
        }
        else
        {
            UIToast.ShowNotice("Auto play is turn OFF");
        }
    }

    public void CheckLightSupport()
    {
        // Chooses between the gradient and plain light from the GPU name, activates only the
        // chosen one and hands it to BGColorHelper.
        string gpuName = SystemInfo.graphicsDeviceName.ToLower();

        int adrenoModel = 9999;

        if (gpuName.Contains("powervr") || gpuName.Contains("apple a4") || gpuName.Contains("apple a5") || gpuName.Contains("apple a6") || gpuName.Contains("apple a7"))
        {
            dynLight = dynLightNoGradient;
            isSupportLightEffect = false;
        }
        else if (gpuName.Contains("adreno") && gpuName.Split(' ') != null &&  int.TryParse(gpuName.Split(' ').LastOrDefault(), out adrenoModel) && adrenoModel <= 330)
        {
            dynLight = dynLightNoGradient;
            isSupportLightEffect = false;
        }
        else
        {
            dynLight = dynLightGradient;
            isSupportLightEffect = true;
        }

        UILogView.Log(gpuName + " " + isSupportLightEffect, false);

        dynLightGradient.gameObject.SetActive(isSupportLightEffect);
        dynLightNoGradient.gameObject.SetActive(!isSupportLightEffect);
        BGColorHelper.instance.targetLight = dynLight;
    }

    public void CheckParticleCollision()
    {
        // Particle collision is on only above Low graphics quality.
        character.SetMoveParticleCollisionEnable(UIManager.graphicQuality > UIManager.Quality.Low);
    }
    
	void Jump()
	{
        // Jump time uses the same formula as InitCharacter's animation speed. Current trails end
        // at takeoff; on landing the segment stops being a jump, a new trail starts, and a pause
        // requested mid-jump is carried out.
        var distance = MidiUtils.jumpDistance + 0.5f;
        var time = distance / (speed * 60f);
        character.Jump(time, () =>
        {
            currAction.isJump = false;
            SpawnTrail();

            if (waitForPause)
            {
                GameUIManager.instance.GamePause ();
            }
        });

        for (var i = 0; i < currTrails.Count; i++)
        {
            currTrails[i].Kill (false);
        }
    }

    void SpawnTrail()
    {
        // Trail prefabs are indexed by character, so a character without one runs without a trail
        // and an error is logged.
        if (allTrails.Count <= 0 || characterIndex > allTrails.Count - 1)
        {
            UILogView.LogError("There isn't any trail prefab");
            return;
        }
        var trail = allTrails[characterIndex].Spawn<PlayerTrail>(transform);

        // Clears points left from the pooled trail's previous use.
        trail.trail.Clear();
        currTrails.Add(trail);
    }

    public void ToggleOnToastPerfect(Toggle toggle)
    {
        isShowToastPerfect = toggle.isOn;
    }

    void DelayedCall(float delay, System.Action action)
    {
        // Runs as a coroutine on this component, so deactivating the GameObject drops pending
        // calls; a non-positive delay runs the action right away.
        StartCoroutine(DoActionAfterDelay(delay, action));
    }

    System.Collections.IEnumerator DoActionAfterDelay(float delay, System.Action action)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        action();
    }

    public void SetPerfectRank (int perfect = 0)
    {
        // -1 resets score and combo for a new run.
        if (perfect == -1)
        {
            currentScore = 0;
            currentPerfectRank = 0;
            currentRank = 0;
            maxPerfectRanksInGame = 0;
            return;
        }
        // Score gains the bonus plus one: 2 for a perfect of 1, 1 for a miss. A zero bonus breaks
        // the combo; a positive one shows PERFECT, with xN once the combo passes 1.
        currentScore += perfect + 1;
        currentPerfectRank += perfect;
        if (perfect == 0)
        {
            currentRank = 0;
            currentPerfectRank = 0;
        }
        else if (perfect > 0)
        {
            if (currentPerfectRank > 1)
            {
                PerfectToast.Show(LocalizationHelper.Key("perfectMes").ToUpper () + "x" + currentPerfectRank, 1.5f);
            }
            else
            {
                PerfectToast.Show(LocalizationHelper.Key("perfectMes").ToUpper (), 1.5f);
            }
        }

        // Finds, from the current rank up, the first threshold the combo is still below; the
        // message one index lower is shown only when the rank changes. With perfectRank 5, a combo
        // of 5 stops at threshold 10 (rank 1, message 0) and 10 at 25 (rank 2, message 1); at 250
        // or more nothing changes.
        for (var i = currentRank; i < perfectRanks.Length; i++)
        {
            var threshold = perfectRank * perfectRanks[i];
            if (currentPerfectRank < threshold)
            {
                if (i == 0)
                {
                    currentRank = 0;
                }
                else
                {
                    var index = Mathf.Min((i - 1), 5);

                    if (maxPerfectRanksInGame < index)
                    {
                        maxPerfectRanksInGame = index;
                    }
                    string text = LocalizationHelper.Key ("perfectMesList_" + index).ToUpper ();
                    if (currentRank != i)
                    {
                        PerfectToast.Show(text, 1.5f);
                    }
                    currentRank = i;
                }
                break;
            }
        }
    }
}

/// <summary>
/// One map point: its direction type, jump and star flags, position, due time and index. A default
/// point sits at the origin, which MovementUpdate treats as having no target.
/// </summary>
[System.Serializable]
public class PlayerState
{
    public MapType mapType;
    public bool isJump;
    public Vector3 point;
    public float atTime;
    public bool isStar;
    public bool isSmall;
    public bool isEggs;
    public int index;

    public PlayerState()
    {
        this.mapType = MapType.NORMAL;
        this.isJump = false;
        this.isStar = false;
        this.isSmall = false;
        this.atTime = 0;
        this.isEggs = false;
        this.index = 0;
    }

    public Vector3 GetVelocity()
    {
        return GetVelocity ((int)mapType);
    }

    public float GetRotate()
    {
        return GetRotate((int)mapType);
    }

    /// <summary>
    /// Angles follow GetVelocity's (−cos, sin) form: UP 90 gives (0, 1), RIGHT 180 gives (1, 0),
    /// LEFT 0 gives (−1, 0), LEFTUP 45 points up-left. Any other type returns the −1 marker.
    /// </summary>
    public static float GetRotate(int map)
    {
        float angle = 0f;
        switch ((MapType)map)
        {
            case MapType.UP:
                angle = 90f;
                break;
            case MapType.RIGHT:
                angle = 180f;
                break;
            case MapType.LEFT:
                angle = 0f;
                break;
            case MapType.DOWN:
                angle = -90f;
                break;
            case MapType.LEFTUP:
                angle = 45f;
                break;
            case MapType.RIGHTUP:
                angle = 135f;
                break;
            default:
                angle = -1f;
                break;
        }
        return angle;
    }

    public static Vector3 GetVelocity(int map)
    {
        float angle = GetRotate(map);
        float x = 0f, y = 0f;

        // The −1 marker yields a zero velocity.
        if (angle != -1f)
        {
            x = -Mathf.Cos(angle * Mathf.Deg2Rad);
            y = Mathf.Sin(angle * Mathf.Deg2Rad);
        }

        return new Vector3(x, y);
    }
}
