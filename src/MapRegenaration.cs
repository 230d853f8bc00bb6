/*
 * Builds a playable road from a MIDI file and keeps it in step with the player. Regenarate parses
 * the stored MIDI bytes on a worker thread into one PlayerState step list per note track. Loading
 * polls for that result, then DoRegenarate lays out the first list in frame batches, spawning
 * pooled road, corner, jump and decoration objects and queueing each action step. The player takes
 * steps through GetNextAction, Reset rebuilds the queue and star checkpoints, and LateUpdate or
 * the DoUpdateRoad coroutine re-runs pieces around the player's mapCount. Init must run before
 * loading so that currentMap and its pools exist.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using MidiCS;
using MidiCS.Events;
using System;

/// <summary>
/// Groups the prefabs and colour palettes of one map theme; Init picks an entry by name and builds
/// its object pools.
/// </summary>
[Serializable]
public class MapPrefab
{
    public string name;
    public MapChild childPrefab;
    public MapCorner cornerPrefab;
    public MapJumpBorder jumpPrefab;
    public TrashChild[] trashObjPrefabs;
    public Color[] bgColors;
    public Color[] lightColors;
    public CircleEfx normalEfxPrefab;
    public CircleEfx perfectEfxPrefab;
    /// <summary>
    /// Set by Init once this theme's pools exist, so returning to a loaded theme skips CreatePool;
    /// hidden from the Inspector.
    /// </summary>
    [HideInInspector]
    public bool isLoaded = false;
}

public class MapRegenaration : MonoBehaviour
{
    public static MapRegenaration instance;
    public MidiFile midiFile;

    public MapPrefab[] mapPrefabs;
    [Header("Effect Settings")]
    public CircleEfx starEfxPrefab;
    public ObjectMoveEfx objMoveEfxPrefab;
    public ParticleSystem completedEfx;
    public ParticleSystem particleStar;

    [Header("CheckPoints")]
    public List<Image> checkPoints;
    public ProcessSliderHelper checkPointSlider;
    public Color defaultCheckpointColor, doneCheckpointColor;

    [Space(10)]
    public PlayerController player;
    public UISlider speedSlider;

    /// <summary>
    /// One step list per MIDI track that has note-on events, filled on the worker thread; only
    /// mapCodes[0] is laid out. It is emptied by ClearAll, not by Regenarate, so Init should run
    /// before each load.
    /// </summary>
    public List<List<PlayerState>> mapCodes = new List<List<PlayerState>>();
    /// <summary>
    /// Action steps (mapType VERTICAL or higher) in play order; filled during layout, rebuilt by
    /// Reset and consumed by GetNextAction.
    /// </summary>
    public Queue<PlayerState> playerActionQueue;

    /// <summary>
    /// Road length used by GetMapAtProcess; divided by 60 * player.speed it gives the minimum time
    /// gap after a respawn step.
    /// </summary>
    public int scaleCanBeReborn = 3;
    public int particleStarEmit = 6;

    [HideInInspector]
    public bool isLoading = false, onTrash = true;
    private bool onLight = true;
    /// <summary>
    /// Chooses the road-update path: true starts DoUpdateRoad after layout, false lets LateUpdate
    /// do the same work each frame.
    /// </summary>
    private bool onCoroutine = true;

    private List<MapChild> allMaps;
    private List<TrashChild> allTrashes;

    /// <summary>
    /// Worker thread that parses the MIDI data; both road-update paths wait while it is set, and
    /// Loading sets it back to null once a result arrives.
    /// </summary>
    private Thread genThread;

    private MapPrefab currentMap;

    /// <summary>
    /// Running world position of the last action piece; each new action piece goes at this plus
    /// velocity times the gap length.
    /// </summary>
    private Vector3 currPosGen;

    /// <summary>
    /// Last action step placed; its time and direction are where the next gap starts.
    /// </summary>
    private PlayerState lastCode;
    [HideInInspector]
    public int totalActions;
    [HideInInspector]
    public int trashCount;

    /// <summary>
    /// Index in allMaps just ahead of the player (mapCount + 1); the refreshed window of pieces is
    /// built around it.
    /// </summary>
    private int mapChildIndex = 0;
    /// <summary>
    /// Star thresholds as percentages of song duration, filled by Reset: two measured star points
    /// plus 100, or 30, 60, 100 otherwise.
    /// </summary>
    public List<float> realCheckpointProcess;

    private float elapsedTime = 0f;
    /// <summary>
    /// Last player.mapCount seen; pieces are only re-run when this changes.
    /// </summary>
    private int preCount = 0;

    /// <summary>
    /// Loading-bar fill when layout starts; layout fills the remaining 0.1 in proportion to steps
    /// placed.
    /// </summary>
    public static float startFillAmount = 0.9f;

    /// <summary>
    /// Spawns the current theme's perfect or normal hit effect at nextPoint after the delay,
    /// through a coroutine on the instance; currentMap must already be set by Init.
    /// </summary>
    public static void SpawnEfxOnMoving(float delayEfxSpawn, Vector3 nextPoint, bool isPerfect)
    {
        if (isPerfect)
        {
            instance.DelayedCall(delayEfxSpawn, () =>
            {
                instance.currentMap.perfectEfxPrefab.Spawn().Run(nextPoint);
            });
        }
        else
        {
            instance.DelayedCall(delayEfxSpawn, () =>
            {
                instance.currentMap.normalEfxPrefab.Spawn().Run(nextPoint);
            });
        }
    }

    public static void SpawnStarEfx(float delayEfxSpawn, Vector3 nextPoint)
    {
        instance.DelayedCall(delayEfxSpawn, () =>
        {
            instance.starEfxPrefab.Spawn().Run(nextPoint);
        });
    }

    /// <summary>
    /// Flies a star or circle effect toward the checkpoint slider handle, whose position is read
    /// now rather than when the delay ends. A non-negative starCount picks the star, which on
    /// arrival colours that checkpoint as done.
    /// </summary>
    public static void SpawnObjMoveEfx(float delayEfxSpawn, int starCount = -1)
    {
        var worldPos = instance.checkPointSlider.sliderHandle.position;
        var objMoveDir = ObjectMoveEfx.RandomDir();
        var objMoveBegin = Vector3.zero;
        if (starCount >= 0)
        {
            instance.DelayedCall(delayEfxSpawn, () =>
            {
                instance.objMoveEfxPrefab.Spawn().Run(ObjectMoveType.STAR, objMoveBegin, worldPos, 0f, 0, objMoveDir, () =>
                {
                    instance.ChangeColorCheckpoint(starCount);
                });
            });
        }
        else
        {
            instance.DelayedCall(delayEfxSpawn, () =>
            {
                instance.objMoveEfxPrefab.Spawn().Run(ObjectMoveType.CIRCLE, objMoveBegin, worldPos, 0f, 0, objMoveDir, null);

            });
        }
    }

    /// <summary>
    /// Returns the next queued action step, or null when the queue is empty; DoRegenarate uses it
    /// for the player's first action.
    /// </summary>
    public static PlayerState GetNextAction()
    {
        if (instance.playerActionQueue.Any())
        {
            return instance.playerActionQueue.Dequeue();
        }
        return null;
    }

    private void DelayedCall(float delay, Action action)
    {
        StartCoroutine(DoActionAfterDelay(delay, action));
    }

    /// <summary>
    /// A delay of zero or less runs the action on the frame the coroutine starts, without yielding.
    /// </summary>
    IEnumerator DoActionAfterDelay(float delay, Action action)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        action();
    }


    /// <summary>
    /// Sets instance first so the static helpers work, and hides the player until a road exists.
    /// Star and move effects are pooled here because every theme shares them.
    /// </summary>
    void Awake()
    {
        Application.targetFrameRate = 60;
        instance = this;
        playerActionQueue = new Queue<PlayerState>();
        player.gameObject.SetActive(false);

        allMaps = new List<MapChild>();
        allTrashes = new List<TrashChild>();

        starEfxPrefab.CreatePool(5);
        objMoveEfxPrefab.CreatePool(15);
    }

    /// <summary>
    /// Applies player settings, recycles the current road, then selects the theme whose name equals
    /// mapId, falling back to the first entry.
    /// </summary>
    public void Init(string mapId, float playerSpeed, int smoothCameraLevel)
    {
        player.speed = playerSpeed;
        player.smoothCameraLevel = smoothCameraLevel;

        CameraFollow.instance.Init();

        ClearAll();

        MapPrefab newMap = mapPrefabs.FirstOrDefault(x => x.name.Equals(mapId));
        if (newMap == null)
        {
            newMap = mapPrefabs[0];
        }
        // On a theme switch every pooled object of the old theme is destroyed, and the new theme
        // is marked unloaded so its pools are built below.
        if (currentMap != null && !currentMap.name.Equals(newMap.name))
        {
            var pooledMaps = currentMap.childPrefab.GetPooled();
            var allCorner = currentMap.cornerPrefab.GetPooled();
            var allJump = currentMap.jumpPrefab.GetPooled();
            var pooledNormalEfx = currentMap.normalEfxPrefab.GetPooled();
            var pooledPerfectEfx = currentMap.perfectEfxPrefab.GetPooled();

            foreach (var item in pooledMaps)
            {
                // Detaching first removes the object from this hierarchy at once, since Destroy
                // only takes effect at the end of the frame.
                item.transform.parent = null;
                Destroy(item.gameObject);
            }
            foreach (var item in allCorner)
            {
                item.transform.parent = null;
                Destroy(item.gameObject);
            }
            foreach (var item in allJump)
            {
                item.transform.parent = null;
                Destroy(item.gameObject);
            }
            foreach (var item in pooledNormalEfx)
            {
                item.transform.parent = null;
                Destroy(item.gameObject);
            }
            foreach (var item in pooledPerfectEfx)
            {
                item.transform.parent = null;
                Destroy(item.gameObject);
            }
            for (int i = 0; i < currentMap.trashObjPrefabs.Length; i++)
            {
                var allTrash = currentMap.trashObjPrefabs[i].GetPooled();
                foreach (var item in allTrash)
                {
                    item.transform.parent = null;
                    Destroy(item.gameObject);
                }
            }
            newMap.isLoaded = false;

        }
        currentMap = newMap;
        BGColorHelper.Init(currentMap.bgColors, currentMap.lightColors);
        if (!currentMap.isLoaded)
        {
            // Initial pool sizes: 200 road pieces, 50 corners, 50 jump borders, 50 of each
            // decoration type and 10 of each hit effect.
            currentMap.childPrefab.CreatePool(200);
            currentMap.cornerPrefab.CreatePool(50);
            currentMap.jumpPrefab.CreatePool(50);
            currentMap.normalEfxPrefab.CreatePool(10);
            currentMap.perfectEfxPrefab.CreatePool(10);
            for (int i = 0; i < currentMap.trashObjPrefabs.Length; i++)
            {
                currentMap.trashObjPrefabs[i].CreatePool(50);
            }
            currentMap.isLoaded = true;
        }
    }

    /// <summary>
    /// Stopping by name matches the string-based StartCoroutine used for DoUpdateRoad; isLoading
    /// also halts LateUpdate refreshes until a new layout finishes.
    /// </summary>
    void OnDisable()
    {
        StopCoroutine("DoUpdateRoad");
        isLoading = true;
    }

    void OnEnable()
    {
    }

    /// <summary>
    /// Per-frame alternative to DoUpdateRoad when onCoroutine is false. Example: mapCount 20 and
    /// offset 3 give mapChildIndex 21, re-run pieces 3 to 30, with true as the first argument for
    /// 14 to 30.
    /// </summary>
    private void LateUpdate()
    {
        if (!onCoroutine && genThread == null && !isLoading)
        {
            var offset = GameUIManager.GetMapOffsetAppear();
            if (preCount != player.mapCount)
            {
                preCount = player.mapCount;
                mapChildIndex = player.mapCount + 1;
                for (int i = mapChildIndex - offset - 15; i < mapChildIndex + offset + 7; i++)
                {
                    if (i >= 0 && i < allMaps.Count)
                    {
                        allMaps[i].Run(i > mapChildIndex - offset - 5, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts parsing, polls each frame until the worker reports, then lays out the road.
    /// loadResult is written from the worker thread: 0 pending, 1 success, -1 failure.
    /// </summary>
    public IEnumerator Loading(string fileName, Action<bool> actionOnDone)
    {
        int loadResult = 0;
        Regenarate(fileName, (bool succeeded) =>
        {
            if (succeeded)
            {
                loadResult = 1;
            }
            else
            {
                loadResult = -1;
            }
        });
        while (loadResult == 0)
        {
            yield return null;
        }
        if (loadResult == 1)
        {
            // Cleared before layout because DoUpdateRoad and LateUpdate skip work while a thread
            // reference is held.
            genThread = null;
            yield return DoRegenarate(actionOnDone);
        }
        else
        {
            actionOnDone(false);
        }

    }

    /// <summary>
    /// Reports false at once for a name missing from UIManager.allMidis or for empty bytes;
    /// otherwise parsing runs on a new thread and actionOnDone is called from that thread, which is
    /// why Loading's callback only stores an int.
    /// </summary>
    public void Regenarate(string fileName, Action<bool> actionOnDone)
    {
        if (string.IsNullOrEmpty(fileName) || UIManager.allMidis == null || !UIManager.allMidis.ContainsKey(fileName))
        {
            UILogView.LogError($"Midi '{fileName}' is not exist in midi dictionary");
            actionOnDone(false);
            return;
        }

        byte[] bytes = UIManager.allMidis[fileName];
        if (bytes.Length == 0)
        {
            UILogView.LogError($"Midi '{fileName}' bytes length 0");
            actionOnDone(false);
            return;
        }

        player.CheckLightSupport();
        player.dynLight.gameObject.SetActive(onLight);

        genThread = null;
        genThread = new Thread(() =>
        {
            try
            {
                // A non-positive configured minimum speed is replaced by 0.1 before step
                // conversion.
                float minPlayerSpeed = GameUIManager.GameConfig.minPlayerSpeed;
                if (minPlayerSpeed <= 0)
                {
                    minPlayerSpeed = 0.1f;
                }
                this.midiFile = MidiFile.FromBytes(bytes);
                if (this.midiFile != null)
                {
                    // Only tracks with at least one NoteOnEvent become step lists, each converted
                    // with the player's current speed.
                    List<MidiTrack> noteTracks = this.midiFile.Tracks.Where(t => t.Messages.Any(x => x is NoteOnEvent)).ToList();
                    if (noteTracks != null)
                    {
                        foreach (var track in noteTracks)
                        {
                            List<PlayerState> steps = MidiUtils.midiToStepsCode(track, player.speed, minPlayerSpeed);
                            if (steps != null)
                            {
                                this.mapCodes.Add(steps);
                            }
                        }
                        // Success needs at least one non-null step list. The thread then aborts
                        // itself; the ThreadAbortException skips the rest of the body and is
                        // excluded by the catch filter, so no second callback follows.
                        if (this.mapCodes != null && this.mapCodes.Any())
                        {
                            actionOnDone(true);
                            Thread.CurrentThread.Abort();
                            genThread = null;
                        }
                    }
                }

                // Reached when parsing gave no notes or no steps, and reports failure the same
                // way.
                if (genThread != null)
                {
                    actionOnDone(false);
                    Thread.CurrentThread.Abort();
                    genThread = null;
                }
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                // A file the parser or the step builder cannot take fails the load.
                UILogView.LogError(e.Message + " at " + e.StackTrace);
                actionOnDone(false);
            }
        });
        genThread.Start();
    }

    /// <summary>
    /// On success it rebuilds the player's light, forces a garbage collection, gives the player its
    /// first action and shows it with touch on and the camera zoomed; the caller's callback then
    /// receives the same result.
    /// </summary>
    IEnumerator DoRegenarate(Action<bool> actionOnDone)
    {
        yield return DoRegenarate(player.speed, (bool succeeded) =>
        {
            if (succeeded)
            {
                player.dynLight.Rebuild(true);
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
                player.nextAction = GetNextAction();
                player.gameObject.SetActive(true);
                player.EnableTouch(true);
                CameraFollow.instance.SetZoom(.5f, true);
            }

            actionOnDone(succeeded);
        });
    }

    /// <summary>
    /// Clears the queue and starts from an UP step at time 0, which sets the direction of the first
    /// gap.
    /// </summary>
    IEnumerator DoRegenarate(float speed, Action<bool> actionOnDone)
    {
        playerActionQueue.Clear();
        lastCode = new PlayerState
        {
            atTime = 0,
            mapType = MapType.UP
        };
        yield return DoRegenateMapAtLevel(0, Vector3.zero, speed, actionOnDone);
    }

    /// <summary>
    /// Places each step in order and yields a frame after every 20th step to update the loading
    /// bar. GenarateMapAtIndex reads mapCodes[0] whatever the level is.
    /// </summary>
    IEnumerator DoRegenateMapAtLevel(int level, Vector3 pos, float speed, Action<bool> actionOnDone)
    {
        trashCount = 0;
        int count = mapCodes[level].Count;
        for (int i = 0; i < count; i++)
        {
            if (i % 20 == 19)
            {
                // With 200 steps, i = 19 gives 0.9 + 19 * 0.1 / 200 = 0.9095; the text shows 90.95
                // - 0.6 rounded, which is 90.
                var amout = startFillAmount + i * (1 - startFillAmount) / count;
                var percent = amout * 100 - 0.6f;
                GameUIManager.instance.imageLoad.fillAmount = amout;
                GameUIManager.instance.textLoad.text = percent.ToString("F0");
                yield return null;
            }

            try
            {
                GenarateMapAtIndex(i, speed);
            }
            catch (Exception e)
            {
                UILogView.LogError(e.Message + " at " + e.StackTrace);
                // On failure the building stops and reports false only.
                actionOnDone(false);
                yield break;
            }
        }

        // totalActions counts the queued action steps, and clearing isLoading lets road updates
        // begin.
        totalActions = playerActionQueue.Count;
        isLoading = false;
        if (onCoroutine)
        {
            StartCoroutine("DoUpdateRoad");
        }

        UILogView.Log("Genarate Map done!!", false);
        actionOnDone(true);
    }

    /// <summary>
    /// Returns all spawned road, corner, jump and decoration objects to their pools and empties the
    /// lists and step codes; does nothing before the first Init.
    /// </summary>
    private void ClearAll()
    {
        if (currentMap == null)
        {
            return;
        }
        currentMap.childPrefab.RecycleAll();
        currentMap.cornerPrefab.RecycleAll();
        currentMap.jumpPrefab.RecycleAll();
        for (int i = 0; i < currentMap.trashObjPrefabs.Length; i++)
        {
            currentMap.trashObjPrefabs[i].RecycleAll();
        }

        allMaps.Clear();
        allTrashes.Clear();
        mapCodes.Clear();

    }

    /// <summary>
    /// Rebuilds play state from fromIndex: hides pieces past the first ten, clears stars, places
    /// star checkpoints from config and re-queues action steps from fromIndex on. With fromIndex 0
    /// it also resets totalActions and all three checkpoint colours.
    /// </summary>
    public void Reset(int fromIndex = 0)
    {
        int index = 0;

        playerActionQueue.Clear();

        foreach (var map in allMaps)
        {
            map.gameObject.SetActive(index < 10);
            map.star.SetActive(false);
            map.playerState.isStar = false;
            map.playerState.isEggs = false;
            if (map.playerState.mapType >= MapType.VERTICAL && index >= fromIndex)
            {
                // Tutorial hints only on a fresh start, and only among the first eleven pieces.
                if (fromIndex <= 0 && index < 11)
                {
                    map.ShowTutorial();
                }
                map.FillColor(Color.white);
            }
            index++;
        }
        preCount = 0;

        if (this.realCheckpointProcess == null)
        {
            this.realCheckpointProcess = new List<float>();
        }
        else
        {
            this.realCheckpointProcess.Clear();
        }
        if(GameUIManager.GameConfig!=null && GameUIManager.GameConfig.pointStar != null)
        {
            for (int i = 0; i < GameUIManager.GameConfig.pointStar.Length; i++)
            {
                int starMapIndex = 0;
                int checkPoint = GameUIManager.GameConfig.pointStar[i];
                // pointStar values are percentages. GetMapAtProcess gives index 0 when no piece
                // fits, and index 0 is treated as no star.
                GetMapAtProcess(checkPoint * 0.01f, out starMapIndex);
                if (starMapIndex != 0)
                {
                    allMaps[starMapIndex].action.SetActive(false);
                    allMaps[starMapIndex].star.SetActive(true);
                    allMaps[starMapIndex].playerState.isStar = true;
                    // The bar position is the piece's time over song length; e.g. atTime 30 with
                    // Duration 120 gives 0.25, stored as 25.
                    var starFraction = (float)(allMaps[starMapIndex].playerState.atTime / midiFile.Duration);
                    var realPoint = new Vector2(0.5f, starFraction);
                    if (i < checkPoints.Count)
                    {

                        checkPoints[i].rectTransform.anchorMax = realPoint;
                        checkPoints[i].rectTransform.anchoredPosition = Vector2.zero;
                    }
                    this.realCheckpointProcess.Add(starFraction * 100);
                }
            }
           
        }
        // Exactly two measured stars are kept with 100 added as the last; any other count falls
        // back to fixed 30, 60 and 100.
        if (this.realCheckpointProcess.Count != 2)
        {
            this.realCheckpointProcess.Clear();
            this.realCheckpointProcess.Add(30);
            this.realCheckpointProcess.Add(60);
            this.realCheckpointProcess.Add(100);
        }
        else
        {
            this.realCheckpointProcess.Add(100);
        }
        // The last piece, the END piece after layout, shows a star.
        allMaps[allMaps.Count - 1].star.SetActive(true);
        index = 0;
        foreach (var map in allMaps)
        {
            if (map.playerState.mapType >= MapType.VERTICAL && index >= fromIndex)
            {
                this.playerActionQueue.Enqueue(map.playerState);
            }

            index++;
        }
        if (fromIndex == 0)
        {
            this.totalActions = playerActionQueue.Count;
            ChangeColorCheckpoint(0, true);
            ChangeColorCheckpoint(1, true);
            ChangeColorCheckpoint(2, true);
        }
    }

    /// <summary>
    /// Recycles each piece through a copy of the list, because removing from allMaps while walking
    /// it would shift its indices.
    /// </summary>
    public void RemovePreviosLevel(int currLevel)
    {
        List<MapChild> allActiveChild = new List<MapChild>();
        for (int i = 0; i < allMaps.Count; i++)
        {
            allActiveChild.Add(allMaps[i]);
        }
        for (int i = 0; i < allActiveChild.Count; i++)
        {
            allActiveChild[i].Recycle();
            allMaps.Remove(allActiveChild[i]);
        }
    }

    /// <summary>
    /// Coroutine form of LateUpdate's refresh with a wider window. Example: offset 4 and mapCount
    /// 20 give mapChildIndex 21, pieces 11 to 31, and true as the first argument for pieces past
    /// 15. It polls every 0.2 s, waits 0.7 s after a refresh and 1 s while parsing or loading.
    /// </summary>
    IEnumerator DoUpdateRoad()
    {
        mapChildIndex = 0;
        var offset = GameUIManager.GetMapOffsetAppear();
        // Wait objects are built once and reused for every yield.
        WaitForSeconds wait0dot7s = new WaitForSeconds(0.7f);
        WaitForSeconds wait0dot2s = new WaitForSeconds(0.2f);
        WaitForSeconds wait1s = new WaitForSeconds(1f);
        while (true)
        {
            if (genThread != null || isLoading)
            {
                yield return wait1s;
            }
            else
            {
                if (preCount != player.mapCount)
                {
                    preCount = player.mapCount;
                    mapChildIndex = player.mapCount + 1;
                    for (int i = mapChildIndex - (int)(offset * 2.5f); i < mapChildIndex + offset + 7; i++)
                    {
                        if (i >= 0 && i < allMaps.Count)
                        {
                            allMaps[i].Run(i > (mapChildIndex - offset * 1.5f), true);
                        }
                    }
                    yield return wait0dot7s;
                }
                else
                {
                    yield return wait0dot2s;
                }
            }

        }
    }

    /// <summary>
    /// Places step i of mapCodes[0] relative to lastCode. Action steps become a piece at the end of
    /// the gap and are queued; NORMAL steps become a stretched straight filling that gap. Index 0
    /// also places a START piece at the origin, and the final index swaps the last piece for an END
    /// piece.
    /// </summary>
    void GenarateMapAtIndex(int i, float speed)
    {
        if (i == 0)
        {
            var startMap = currentMap.childPrefab.Spawn();
            startMap.SetType(new PlayerState() { mapType = MapType.START }, MapType.NORMAL);
            startMap.transform.SetParent(transform, false);
            startMap.transform.position = Vector3.zero;
            startMap.Run(false, false);
            allMaps.Insert(0, startMap);
            currPosGen = Vector3.zero;
        }
        int codeCount = mapCodes[0].Count;
        float lastTime = lastCode.atTime;
        MapType lastType = lastCode.mapType;

        PlayerState code = mapCodes[0][i];
        PlayerState nextCode = (i < codeCount - 1) ? mapCodes[0][i + 1] : new PlayerState();
        // World length of the gap: time difference times 60 * speed, e.g. a difference of 0.5 at
        // speed 0.1 gives 3 units.
        float gapLength = (code.atTime - lastTime) * (speed * 60);
        Vector3 velocity = PlayerState.GetVelocity((int)lastType);
        if (code.mapType >= MapType.VERTICAL)
        {
            currPosGen += velocity * gapLength;
            var child = currentMap.childPrefab.Spawn();
            child.SetType(code, lastType);
            child.transform.SetParent(transform, false);
            child.transform.position = currPosGen;
            child.transform.localScale = Vector2.one;

            child.playerState.point = child.transform.position;

            lastCode = code;

            // No decoration beside action pieces in the first eight steps, the last two, or jump
            // steps.
            if (i < codeCount - 2 && i >= 8 && !code.isJump)
            {
                SpawnTrash(child, 1, !onTrash);
            }
            // index is the piece's position in allMaps, START piece included.
            child.playerState.index = allMaps.Count;
            child.Run(false, false);
            allMaps.Add(child);

            playerActionQueue.Enqueue(child.playerState);
        }
        else if (code.mapType == MapType.NORMAL)
        {
            bool afterJump = lastCode.isJump;
            // The straight starts half a unit past the last action piece; after a jump it moves
            // forward and shrinks by the jump distance and is never small.
            Vector3 pos = currPosGen + velocity * 0.5f;
            if (afterJump)
            {
                gapLength -= MidiUtils.jumpDistance;
                pos += velocity * MidiUtils.jumpDistance;
                code.isSmall = false;
            }
            // One unit of the gap belongs to the action pieces at its ends; half a unit is given
            // back when the next step is a jump.
            float length = gapLength - 1;
            MapChild mapChild = currentMap.childPrefab.Spawn();
            mapChild.SetType(new PlayerState() { atTime = code.atTime, isSmall = code.isSmall }, lastType);
            mapChild.transform.SetParent(transform, false);
            if (nextCode.isJump)
            {
                length += 0.5f;
            }
            float scaleUpLength = 1f;

            // Small segments, once i is 8 or more, spend one unit on a corner piece and use half
            // width. They need a remaining length of at least 1.
            if (code.isSmall && length >= scaleUpLength && i >= 8)
            {
                length -= scaleUpLength;
                mapChild.transform.position = pos + velocity * scaleUpLength * 0.5f;
                mapChild.SetScale(0.5f, Mathf.Max(length, 0f));
                MapCorner corner = currentMap.cornerPrefab.Spawn();
                corner.SetSize(Mathf.Max(length + scaleUpLength, 0f));
                corner.transform.position = pos;
                corner.transform.SetParent(transform, false);
                corner.transform.SetRotation2D(mapChild.transform.GetRotation2D());
                mapChild.corner = corner.gameObject;
            }
            else
            {
                mapChild.transform.position = pos;
                if (afterJump)
                {
                    MapJumpBorder jumpBorder = currentMap.jumpPrefab.Spawn();
                    jumpBorder.transform.position = pos - velocity * (MidiUtils.jumpDistance + .5f);
                    jumpBorder.transform.SetParent(transform, false);
                    jumpBorder.transform.SetRotation2D(mapChild.transform.GetRotation2D());
                    jumpBorder.SetSize(MidiUtils.jumpDistance);
                    mapChild.jumpEnd = jumpBorder.gameObject;
                }
                mapChild.SetScale(1f, Mathf.Max(length, 0f));
            }
            // Decoration size is half the floored length, e.g. length 5.7 gives 5 / 2 = 2.
            if (length >= 1f && i >= 8 && i < codeCount - 2)
            {
                int size = Mathf.FloorToInt(length) / 2;
                SpawnTrash(mapChild, size, !onTrash);
            }

            mapChild.Run(false, false);
            allMaps.Add(mapChild);
        }
        // The last placed piece is replaced by an END piece at its position and time, turned like
        // the piece before it; this needs at least two pieces in allMaps.
        if (i == codeCount - 1)
        {
            //move the END map to the end
            var lastMap = allMaps[allMaps.Count - 1];
            var secondLastMap = allMaps[allMaps.Count - 2];
            allMaps.Remove(lastMap);


            var end = currentMap.childPrefab.Spawn();
            end.SetType(new PlayerState() { mapType = MapType.END, atTime = lastMap.playerState.atTime }, MapType.NORMAL);
            end.transform.SetParent(transform, false);
            end.transform.position = lastMap.transform.position;
            end.transform.SetRotation2D(secondLastMap.transform.GetRotation2D());
            end.playerState.point = end.transform.position;
            allMaps.Add(end);
            lastMap.Recycle();
        }

    }

    /// <summary>
    /// Places one random decoration on a road piece unless decorations are off or size is 0. It is
    /// skipped if the piece lies less than 6 minus the quality value above the last decoration in
    /// y, and outside Low its size is capped at twice the quality value; quality 2 needs a gap of 4
    /// and caps size at 4. Sides alternate with trashCount, which only advances when prefab 1 is
    /// picked.
    /// </summary>
    void SpawnTrash(MapChild road, int size, bool isActive)
    {
        if (!onTrash || size == 0)
        {
            return;
        }

        int flip = trashCount % 2 == 0 ? 1 : -1;
        if (allTrashes.Count > 0)
        {
            var prevTrash = allTrashes[allTrashes.Count - 1];
            if (road.transform.position.y - prevTrash.transform.position.y < 6 - (int)UIManager.graphicQuality)
            {
                return;
            }
        }
        int index = UnityEngine.Random.Range(0, currentMap.trashObjPrefabs.Length);
        var trash = currentMap.trashObjPrefabs[index].Spawn();
        float rot = road.GetRotateByType();

        trash.transform.SetParent(transform, false);
        if (UIManager.graphicQuality == UIManager.Quality.Low)
        {
            trash.SetSize(size, false);
        }
        else
        {
            size = Mathf.Min(size, (int)UIManager.graphicQuality * 2);
            trash.SetSize(size, true);
        }
        trash.transform.SetRotation2D(rot);
        trash.SetChildRotate(-rot * flip);
        trash.SetFlip(flip, 1f);
        // Children rise by a quarter of the road's y scale beyond 1, e.g. scale 5 gives an offset
        // of 1 up.
        trash.SetChildPositionOffset(((road.transform.GetScaleY() - 1) * Vector3.up) * 0.25f);
        trash.transform.SetPosition(road.transform.position);        
        trash.SetActive(isActive);

        if(index == 1)
        {
            trashCount++;
        }
        road.trash = trash;
        allTrashes.Add(trash);
    }

    public void ToogleTrash(Toggle toggle)
    {
        onTrash = toggle.isOn;
    }

    public void ToggleLight(Toggle toggle)
    {
        onLight = toggle.isOn;
    }

    /// <summary>
    /// Stopping a running DoUpdateRoad lets LateUpdate take over; turning it back on only restarts
    /// the coroutine after the next layout.
    /// </summary>
    public void ToggleDoUpdateRoadCoroutine(Toggle toggle)
    {
        onCoroutine = toggle.isOn;
        StopCoroutine("DoUpdateRoad");
    }

    /// <summary>
    /// Returns the piece holding the star-th star (counted from 1) in road order, or the first
    /// piece with index 0 if there are fewer stars.
    /// </summary>
    public MapChild GetMapAtStar(int star, out int index)
    {
        int starIndex = 0;
        for (int i = 0; i < allMaps.Count; i++)
        {
            var code = allMaps[i].playerState;
            if (code.isStar)
            {
                starIndex++;
                if (starIndex == star)
                {
                    index = i;
                    return allMaps[i];
                }
            }
        }
        index = 0;
        return allMaps[0];
    }

    /// <summary>
    /// Finds a respawn piece for a song fraction: the first non-jump action step at or after
    /// (process - 0.05) of the duration whose next piece is at least offset away in time, or which
    /// lies past (process + 0.1). A process of 0 or of 1 or more gives the first piece. Offset is
    /// scaleCanBeReborn / (60 * speed), e.g. 3 / 6 = 0.5 at speed 0.1.
    /// </summary>
    public MapChild GetMapAtProcess(float process, out int index)
    {
        if (process >= 1f || process == 0f)
        {
            index = 0;
            return allMaps[0];
        }
        float offset = (scaleCanBeReborn / ((60 * player.speed)));
        float epsion = 0.05f;
        float preProcess = process - epsion;
        float nextProcess = process + epsion * 2;
        for (int i = 0; i < allMaps.Count; i++)
        {
            // The last two pieces get a far next time, so they always pass the spacing test.
            var nextTime = i >= allMaps.Count - 2 ? 99999 : allMaps[i + 1].playerState.atTime;
            var code = allMaps[i].playerState;
            if (code.atTime >= preProcess * midiFile.Duration && code.mapType >= MapType.VERTICAL && !code.isJump)
            {
                if ((nextTime - code.atTime) >= offset || code.atTime >= nextProcess * midiFile.Duration)
                {
                    index = i;
                    return allMaps[i];
                }
            }
        }
        index = 0;
        return allMaps[0];
    }

    /// <summary>
    /// Last piece in road order, the END piece after layout, or null when the road is empty.
    /// </summary>
    public MapChild GetEnd()
    {
        if (allMaps.Count <= 0)
            return null;
        return allMaps[allMaps.Count - 1];
    }

    public void ChangeColorCheckpoint(int index, bool isReset = false)
    {
        // The index is clamped to the checkpoint list, so out-of-range values colour the first or
        // last checkpoint.
        checkPoints[Mathf.Clamp(index, 0, checkPoints.Count - 1)].color = isReset ? defaultCheckpointColor : doneCheckpointColor;
    }

    /// <summary>
    /// Counts reached thresholds from the highest down; thresholds are floored, so with 25.7, 61.2,
    /// 100 a process of 25 gives 1, 61 gives 2, 100 gives 3 and below 25 gives 0.
    /// </summary>
    public static int GetStarByProcess(float process)
    {
        for (int i = instance.realCheckpointProcess.Count - 1; i >= 0; i--)
        {
            if (process >= Mathf.FloorToInt(instance.realCheckpointProcess[i]))
            {
                return i + 1;
            }
        }
        return 0;
    }
}
