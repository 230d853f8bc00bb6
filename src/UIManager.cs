/*
 * Runs a single scene-wide manager that holds static registries of UI animations, caches of sound,
 * music and MIDI data, and the player's sound, music and graphics-quality settings kept in
 * PlayerPrefs. Awake creates the dictionaries and sets the static instance, and the static helpers
 * reach the inspector fields through that instance. Start then restores the toggles, volume slider
 * and quality level, and may start the default music. Music requests go through the DoPlayMusic
 * coroutine, which loads a clip, falls back to the default track, fades between tracks and trims
 * the cache. Coroutines and FixedUpdate track the UI container's rect and the screen orientation,
 * and OnSizeChanged is raised when the rect changes.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

[DisallowMultipleComponent]
public class UIManager : MonoBehaviour
{
    /// <summary>
    /// The integer values are what the graphic slider and the graphicQuality PlayerPrefs key hold,
    /// and they also form the suffix of the localization key built in QualityToString.
    /// </summary>
    public enum Quality { Low = 0, Normal = 1, High = 2, Ultra = 3 }

    /// <summary>
    /// Set at the end of Awake; static helpers such as MusicPlay, SoundCheck and PlaySound read the
    /// inspector fields through it.
    /// </summary>
    public static UIManager instance;
    /// <summary>
    /// Cache limit shared by allMusics and allMidis: when a dictionary holds more entries than this
    /// after an add, one entry other than the current one (and, for music, the default) is removed.
    /// </summary>
    public static int maxMusics = 2;
    public static bool usePatterns;

    [Header("Graphic Quality")]
    [SerializeField]
    public static Quality graphicQuality = Quality.Ultra;

    #region Variables: UI References
    /// <summary>
    /// Resolved lazily as the parent transform of the UIManager; the screen-rect tracking and the
    /// pixelsPerUnit calculation read its RectTransform.
    /// </summary>
    private static Transform uiContainer;

    public static Vector2 startAnchoredPosition2D = Vector2.zero;
    /// <summary>
    /// Set in Start as half the container's height divided by the main camera's orthographic size;
    /// e.g. a container 1080 units tall with orthographic size 5 gives 1080 / 2 / 5 = 108.
    /// </summary>
    public static float pixelsPerUnit = 1f;
    #endregion

    #region Variables: Time Related
    //Time related
    public static bool gamePaused = false;
    /// <summary>
    /// Time scale to restore when TogglePause unpauses; captured in Start and again each time the
    /// game is paused.
    /// </summary>
    public static float currentGameTimeScale = 1f;
    public static float transitionTimeForTimeScaleChange = 0.25f;
    #endregion

    #region Variables: Sound & Music
    /// <summary>
    /// Caches keyed by the name passed to the loaders; sounds are never removed, while music and
    /// MIDI entries are trimmed against maxMusics.
    /// </summary>
    public static Dictionary<string, AudioClip> allSounds;
    public static Dictionary<string, AudioClip> allMusics;
    public static Dictionary<string, byte[]> allMidis;

    /// <summary>
    /// Used by PlaySound when it receives an empty name.
    /// </summary>
    public string defaultSoundName = "";
    public UnityEngine.UI.Toggle soundToggle;

    /// <summary>
    /// Read by MusicCheck during Start to start defaultMusicName.
    /// </summary>
    public bool playMusicAtStart = true;
    public AudioSource musicAudioSource;
    public string defaultMusicName = "";
    /// <summary>
    /// True while a DoPlayMusic coroutine is loading or fading; new requests return at once while
    /// it is set, and clearing it makes the running coroutine stop at its next check.
    /// </summary>
    public bool playMusicIsChecking;
    public UnityEngine.UI.Toggle musicToggle;
    public UnityEngine.UI.Slider musicVolume;
    #endregion

    #region Variables: Graphic & Quality
    public UnityEngine.UI.Slider graphicSlider;
    public UnityEngine.UI.Text graphicText;
    #endregion

    #region Variables: UI Screen Rect
    /// <summary>
    /// Snapshot of the container RectTransform's rect size and position, compared against the live
    /// rect in each FixedUpdate to detect resizing.
    /// </summary>
    [Serializable]
    public class UIScreenRect
    {
        public Vector2 size = Vector2.zero;
        public Vector2 position = Vector2.zero;
    }

    public static UIScreenRect uiScreenRect;
    public delegate void ScreenSizeChangedDelegate();
    /// <summary>
    /// Raised from FixedUpdate after uiScreenRect has been refreshed, so handlers read the new
    /// size.
    /// </summary>
    public event ScreenSizeChangedDelegate OnSizeChanged;

    /// <summary>
    /// Static, so it survives across instances; GetScreenSize clears it after its first
    /// end-of-frame measurement.
    /// </summary>
    public static bool firstPass = true;

    public static Camera uiCamera = null;

    public enum Orientation { Landscape, Portrait, Unknown };
    /// <summary>
    /// Stays Unknown until GetOrientation or CheckDeviceOrientation assigns a value.
    /// </summary>
    public static Orientation currentOrientation = Orientation.Unknown;
    #endregion

    #region Variables: UI Top Container
    /// <summary>
    /// Registries of UI animations by name, created empty in Awake; DoResetAllUIAnimation hides
    /// entries in the navigation, popup and menu registries.
    /// </summary>
    public static Dictionary<string, UIAnimation> listNavigation { set; get; }
    public static Dictionary<string, UIAnimation> listPopup { set; get; }
    public static Dictionary<string, UIAnimation> listMenu { set; get; }
    public static Dictionary<string, UIAnimation> listToast { set; get; }

    public static string screenMainName { set; get; }
    public static string screenPopupName { set; get; }
    #endregion

    /// <summary>
    /// Resets all UI screen objects to their hidden (not enabled) status
    /// This function is useful on scene load to clear all out
    /// </summary>
    public IEnumerator DoResetAllUIAnimation()
    {
        //Navigations
        if (listNavigation.Values.Any(x => x.state != UIAnimation.State.IsHide))
        {
            // A group is walked only if at least one entry is not already hidden; entries that are
            // mid-animation are left as they are, and the coroutine waits one frame after each
            // group it walks.
            foreach (UIAnimation animation in listNavigation.Values)
            {
                if (animation.state != UIAnimation.State.IsAnimation)
                {
                    animation.Hide();
                }
            }
            yield return null;
        }
        //Popup
        if (listPopup.Values.Any(x => x.state != UIAnimation.State.IsHide))
        {
            foreach (UIAnimation animation in listPopup.Values)
            {
                if (animation.state != UIAnimation.State.IsAnimation)
                {
                    animation.Hide();
                }
            }
            yield return null;
        }
        //Menu
        if (listMenu.Values.Any(x => x.state != UIAnimation.State.IsHide))
        {
            foreach (UIAnimation animation in listMenu.Values)
            {
                if (animation.state != UIAnimation.State.IsAnimation)
                {
                    animation.Hide();
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Caps the frame rate, initializes DOTween and resolves the container before anything reads
    /// them; the caches and instance are set here so this object's Start can use them.
    /// </summary>
    void Awake()
    {
        Application.targetFrameRate = 60;

        InitDoTween();

        UpdateUiContainer();

        // Both coroutines are started by name: GetScreenSize measures the container at end of
        // frame, and GetOrientation polls until an orientation is known.
        StartCoroutine("GetScreenSize");
        StartCoroutine("GetOrientation");

        //init
        listNavigation = new Dictionary<string, UIAnimation>();
        listMenu = new Dictionary<string, UIAnimation>();
        listPopup = new Dictionary<string, UIAnimation>();
        listToast = new Dictionary<string, UIAnimation>();

        allSounds = new Dictionary<string, AudioClip>();
        allMusics = new Dictionary<string, AudioClip>();
        allMidis = new Dictionary<string, byte[]>();
        // instance is assigned after all the caches exist.
        instance = this;
    }

    /// <summary>
    /// SoundCheck, MusicCheck and GraphicCheck restore the saved settings into the UI controls,
    /// then the current time scale is captured for TogglePause.
    /// </summary>
    void Start()
    {
        SoundCheck();
        MusicCheck();
        GraphicCheck();

        currentGameTimeScale = Time.timeScale;

        pixelsPerUnit = uiContainer.GetComponent<RectTransform>().sizeDelta.y / 2.0f / Camera.main.orthographicSize;
        GetScreenSize();
    }

    #region Call and Open URL
    public static void Call(object number)
    {
        try
        {
            if (number != null && !string.IsNullOrEmpty(number.ToString()))
            {
                Application.OpenURL("tel://" + number.ToString());
            }
        }
        catch (Exception exception)
        {
            UILogView.LogError(exception.Message);
        }
    }

    public static void OpenURL(string url)
    {
        if (url != null && !string.IsNullOrEmpty(url))
        {
            if (url.Contains("http"))
            {
                Application.OpenURL(url);
            }
            else
            {
                Application.OpenURL("http://" + url);
            }
        }
    }
    #endregion

    #region Time related functions
    /// <summary>
    /// Saves the current time scale before setting it to zero and restores that value on unpause,
    /// so a slowed or sped-up game resumes at the same speed.
    /// </summary>
    public static void TogglePause()
    {
        if (gamePaused)
        {
            Time.timeScale = currentGameTimeScale;
            gamePaused = false;
        }
        else
        {
            currentGameTimeScale = Time.timeScale;
            Time.timeScale = 0f;
            gamePaused = true;
        }
    }
    #endregion

    /// <summary>
    /// Goes through the Android Java bridge to the current activity held by UnityPlayer and calls
    /// its exitGame method.
    /// </summary>
    public static void ApplicationQuit()
    {
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        activity.Call("exitGame"); //called from android
    }

    #region Methods: DoTween
    void InitDoTween()
    {
        DOTween.Init();
    }
    #endregion

    #region Methods: UI Container
    public static Transform GetUiContainer { get { if (uiContainer == null) { UpdateUiContainer(); } return uiContainer; } }
    /// <summary>
    /// Takes the parent of the first UIManager found in the scene; once set, the stored transform
    /// is reused.
    /// </summary>
    private static void UpdateUiContainer()
    {
        if (uiContainer == null)
        {
            uiContainer = FindObjectOfType<UIManager>().transform.parent;
        }
    }
    #endregion

    #region Go back: Navigation or Application
    public static void GoBack()
    {
    }
    #endregion

    #region Methods: Sound Functions

    /// <summary>
    /// Plays nothing unless instance exists and its sound toggle is on. An empty name falls back to
    /// defaultSoundName; a cached clip plays at once, otherwise Sounds/&lt;name&gt; is loaded from
    /// Resources, cached and played, and a miss is only logged.
    /// </summary>
    static public void PlaySound(string fileName)
    {
        if (instance && instance.soundToggle.isOn)
        {
            if (string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(instance.defaultSoundName))
            {
                fileName = instance.defaultSoundName;
            }

            if (allSounds.ContainsKey(fileName))
            {
                PlayClipAt(allSounds[fileName]);
            }
            else
            {
                AudioClip clip = Resources.Load<AudioClip>("Sounds/" + fileName);
                if (clip != null && !allSounds.ContainsKey(fileName))
                {
                    allSounds.Add(fileName, clip);
                    PlayClipAt(clip);
                }
                else
                {
                    UILogView.Log("[UIManager] There is no sound file with the name [" + fileName + "] in any of the Resources folders.\n Check that the spelling of the fileName (without the extension) is correct or if the file exists in under a Resources folder", false);
                }
            }
        }
    }

    /// <summary>
    /// Each call creates a temporary GameObject with its own AudioSource at pos (the origin by
    /// default) and destroys it after the clip's length, so overlapping sounds do not cut each
    /// other off.
    /// </summary>
    static public AudioSource PlayClipAt(AudioClip clip, Vector3 pos = default(Vector3))
    {
        GameObject tempGO = new GameObject("TempAudio - " + clip.name);
        tempGO.transform.position = pos;
        AudioSource aSource = tempGO.AddComponent<AudioSource>();
        aSource.clip = clip;
        aSource.Play();
        Destroy(tempGO, clip.length);
        return aSource;
    }

    /// <summary>
    /// Persists the toggle under soundState as 1 or 0.
    /// </summary>
    public void ToggleSound()
    {
        if (soundToggle != null)
        {
            PlayerPrefs.SetInt("soundState", soundToggle.isOn ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// A missing soundState key reads as 1, so sound starts enabled; the music toggle and slider
    /// are then applied to the music volume.
    /// </summary>
    static public void SoundCheck()
    {
        if (instance.soundToggle != null)
        {
            instance.soundToggle.isOn = PlayerPrefs.GetInt("soundState", 1) == 1 ? true : false;

            instance.UpdateMusicState();
        }
    }
    #endregion

    #region Methods: Sound loader
    /// <summary>
    /// Caches each AudioClip under the Resources path by its asset name; other asset types and
    /// names already cached are skipped, and an empty or missing folder is logged as an error.
    /// </summary>
    static public void LoadAllSounds(string path)
    {
        UnityEngine.Object[] assets = Resources.LoadAll(path);

        if (assets != null && assets.Length > 0)
        {
            foreach (var asset in assets)
            {
                if (asset is AudioClip && !allSounds.ContainsKey(asset.name))
                {
                    allSounds.Add(asset.name, asset as AudioClip);
                }
            }
        }
        else
        {
            UILogView.LogError("[LoadAllSounds] " + path + " is not correct!?");
        }
    }
    #endregion

    #region Methods: Music Functions
    
    /// <summary>
    /// Locks the volume slider while music is off, persists musicState, and mutes or restores the
    /// music volume.
    /// </summary>
    public void ToggleMusic()
    {
        if (musicToggle != null)
        {
            musicVolume.interactable = musicToggle.isOn;
            PlayerPrefs.SetInt("musicState", musicToggle.isOn ? 1 : 0);
            PlayerPrefs.Save();
            instance.UpdateMusicState();
        }
    }

    /// <summary>
    /// Restores the music toggle (default on) and volume (default 1) from PlayerPrefs before
    /// applying them, then starts the default track when playMusicAtStart is set.
    /// </summary>
    public void MusicCheck()
    {
        instance.musicToggle.isOn = PlayerPrefs.GetInt("musicState", 1) == 1 ? true : false;
        instance.musicVolume.interactable = instance.musicToggle.isOn;
        instance.musicVolume.value = PlayerPrefs.GetFloat("musicVolume", 1f);

        instance.UpdateMusicState();

        if (instance.playMusicAtStart)
        {
            StartCoroutine(DoPlayMusic(string.Empty));
        }
    }

    /// <summary>
    /// Static entry that runs DoPlayMusic on instance; fadeOut is passed on as DoPlayMusic's
    /// fadeTime.
    /// </summary>
    public static void MusicPlay(string fileName = "", float atTime = 0f, bool autoPlay = true, float fadeOut = 0.01f, bool loop = false, bool showLoading = true)
    {
        instance.StartCoroutine(instance.DoPlayMusic(fileName, atTime, autoPlay, fadeOut, loop, showLoading));
    }

    /// <summary>
    /// Loads a clip, fades out the current track and fades in the new one. Lookup order is the
    /// allMusics cache, Resources, an asset bundle for GameUIManager.curTrack, then
    /// defaultMusicName from Resources. onLoaded is called only when the loaded clip differs from
    /// the one already assigned to the source.
    /// </summary>
    public IEnumerator DoPlayMusic(string fileName = "", float atTime = 0f, bool autoPlay = true, float fadeTime = 0.01f, bool loop = false, bool showLoading = true, Action<bool> onLoaded = null)
    {
        // An empty name selects the default track, which always loops; other tracks follow the
        // loop argument.
        if (string.IsNullOrEmpty(fileName))
        {
            fileName = defaultMusicName;
            musicAudioSource.loop = true;
        }
        else
        {
            musicAudioSource.loop = loop;
        }

        // The request is dropped while another load is running, or when the source is already
        // playing a clip whose name contains fileName.
        if (playMusicIsChecking || (musicAudioSource.isPlaying && musicAudioSource.clip != null && !string.IsNullOrEmpty(musicAudioSource.clip.name) && musicAudioSource.clip.name.Contains(fileName)))
        {
            yield break;
        }

        // Set before the first yield so calls arriving during the load see it in progress.
        playMusicIsChecking = true;
        AudioClip clip = null;

        //Music not in cached
        if (!allMusics.ContainsKey(fileName))
        {
            // Polled once per frame; if playMusicIsChecking is cleared meanwhile, the coroutine
            // ends without caching anything.
            ResourceRequest request = Resources.LoadAsync<AudioClip>(fileName);
            while (!request.isDone)
            {
                if (!playMusicIsChecking)
                {
                    yield break;
                }
                yield return null;
            }
            if (request.isDone && request.asset != null)
            {
                clip = request.asset as AudioClip;
            }
            else
            {
                // When Resources has nothing, the clip comes from a cached asset bundle; this path
                // looks up curTrack instead of fileName and caches the clip under curTrack.source
                // as well.
                if (AssetBundlesHelper.instance.IsCached(GameUIManager.GetAssetName<AudioClip>(GameUIManager.curTrack)))
                {
                    yield return GameUIManager.instance.GetContent<AudioClip>(GameUIManager.curTrack, (content, status) =>
                    {
                        if (content != null && status == (int)AssetBundleStatus.Done)
                        {
                            clip = content as AudioClip;
                            if (!string.IsNullOrEmpty(GameUIManager.curTrack.source) && !allMusics.ContainsKey(GameUIManager.curTrack.source))
                            {
                                allMusics.Add(GameUIManager.curTrack.source, content as AudioClip);
                            }
                        }
                    }, false, 0f, 1f);
                }

                // Without a clip, the loading bar is drained by 0.01 per frame, so a full bar
                // takes about 100 frames, before the status text is cleared.
                if (clip == null && showLoading)
                {
                    while (GameUIManager.instance.imageLoad.fillAmount > 0f)
                    {
                        if (!playMusicIsChecking)
                        {
                            yield break;
                        }
                        GameUIManager.instance.imageLoad.fillAmount -= 0.01f;
                        yield return null;
                    }

                    GameUIManager.instance.textStatus.text = string.Empty;
                    GameUIManager.instance.imageLoad.fillAmount = 0f;
                }
            }

            //Update Collection
            if (clip != null)
            {
                // A found clip is cached under the requested name so the play step below can look
                // it up by fileName.
                if (!allMusics.ContainsKey(fileName))
                {
                    allMusics.Add(fileName, clip);
                }
            }
            else
            {
                UILogView.Log("[DoPlayMusic] There is no file with the name [" + fileName + "] in any of the Resources or Local folders.", false);
                UILogView.Log("[DoPlayMusic] Play default music", false);

                // Fallback: fileName becomes defaultMusicName and that clip is loaded from
                // Resources and cached; if it is missing too, the play step finds no entry and
                // onLoaded reports false.
                if (!allMusics.ContainsKey(fileName) && !string.IsNullOrEmpty(defaultMusicName))
                {
                    fileName = defaultMusicName;
                    request = Resources.LoadAsync<AudioClip>(fileName);
                    while (!request.isDone)
                    {
                        if (!playMusicIsChecking)
                        {
                            yield break;
                        }
                        yield return null;
                    }
                    if (request.isDone && request.asset != null)
                    {
                        clip = request.asset as AudioClip;
                        if (!allMusics.ContainsKey(fileName))
                        {
                            allMusics.Add(fileName, clip);
                        }
                    }
                }
                else
                {
                    UILogView.LogError("[DoPlayMusic] There is no file with the name [" + fileName + "] in any of the Resources or Local folders.");
                }
            }
        }

        // Playback waits while a cross-promotion is shown.
        while (GameUIManager.isShowingPromotionCross)
        {
            yield return null;
        }

        //Play new music
        if (musicAudioSource.clip == null || musicAudioSource.clip != clip)
        {
            //fade out
            float elapsedTime = 0f;
            // Each step lowers volume by twice fadeTime and waits fadeTime seconds; it ends at
            // zero volume, when the source stops, or when the summed frame deltas reach 3. E.g.
            // fadeTime 0.01 from volume 1 takes 50 steps.
            while (musicAudioSource.volume > 0f && musicAudioSource.isPlaying && elapsedTime < 3f)
            {
                if (!playMusicIsChecking)
                {
                    yield break;
                }
                elapsedTime += Time.deltaTime;
                musicAudioSource.volume -= (fadeTime * 2f);
                yield return new WaitForSeconds(fadeTime);
            }

            //Stop
            musicAudioSource.Stop();

            // A cache hit for the requested file, or for the default file after the fallback, is
            // the only case in which onLoaded reports true.
            if (allMusics.ContainsKey(fileName))
            {
                musicAudioSource.clip = allMusics[fileName];
                musicAudioSource.volume = musicVolume.value;
                // The toggle state mutes the slider volume set on the line above.
                musicAudioSource.volume = musicToggle.isOn ? musicVolume.value : 0;
                // atTime is the start offset in seconds, applied before Play.
                musicAudioSource.time = atTime;
                if (autoPlay)
                {
                    // The track starts from silence and fades in by fadeTime per step, capped at
                    // about 3 s. The final line pins the volume at the slider's.
                    elapsedTime = 0f;
                    musicAudioSource.volume = 0f;
                    //Play new music
                    musicAudioSource.Play();
                    if (musicToggle.isOn)
                    {
                        //fade in
                        while (musicAudioSource.volume < musicVolume.value && musicAudioSource.isPlaying && elapsedTime < 3f)
                        {
                            if (!playMusicIsChecking)
                            {
                                yield break;
                            }
                            elapsedTime += Time.deltaTime;
                            // E.g. slider 0.8 and fadeTime 0.01 reach the target in 80 steps of
                            // 0.01 s each.
                            musicAudioSource.volume += fadeTime;
                            yield return new WaitForSeconds(fadeTime);
                        }

                        musicAudioSource.volume = musicVolume.value;
                    }
                }
                else
                {
                    // With autoPlay off the clip is assigned and positioned but left stopped; the
                    // slider volume is restored only while music is on.
                    if (musicToggle.isOn)
                    {
                        musicAudioSource.Stop();
                        musicAudioSource.volume = musicVolume.value;
                    }
                }

                //Remove if overload
                if (allMusics.Count > maxMusics)
                {
                    // Removes at most one entry per call: the first that is neither the default
                    // nor the current track; when none qualifies, FirstOrDefault returns a pair
                    // with a null key and nothing is removed.
                    var kvp = allMusics.FirstOrDefault(x => x.Key != defaultMusicName && x.Key != fileName);
                    if (kvp.Key != null)
                        allMusics.Remove(kvp.Key);
                }
                if (onLoaded != null)
                {
                    onLoaded(true);
                }
            }
            else
            {
                if (onLoaded != null)
                {
                    onLoaded(false);
                }
            }
        }

        // Hides the loading toast when requested and releases the lock so the next request can
        // start.
        if (showLoading) UIToast.Hide(true);

        // Each early exit happens either before the flag is set or after it has already been
        // cleared, so this is the only place the method clears it.
        playMusicIsChecking = false;
    }

    public static void MusicFadeOut(float fadeTime = 0.15f)
    {
        instance.StartCoroutine(instance.DoMusicFadeOut(fadeTime));
    }

    /// <summary>
    /// Lowers volume by fadeTime per step with fadeTime-second waits, ending at zero volume or when
    /// the summed frame deltas reach 1.5, then stops the source; e.g. the default 0.15 from volume
    /// 1 takes 7 steps.
    /// </summary>
    public IEnumerator DoMusicFadeOut(float fadeTime = 0.15f)
    {
        //fade out
        float elapsedTime = 0f;
        while (musicAudioSource.volume > 0f && musicAudioSource.isPlaying && elapsedTime < 1.5f)
        {
            elapsedTime += Time.deltaTime;
            musicAudioSource.volume -= fadeTime;
            yield return new WaitForSeconds(fadeTime);
        }

        musicAudioSource.Stop();
    }

    /// <summary>
    /// Mutes by volume instead of stopping, so the track keeps its position while music is off.
    /// </summary>
    public void UpdateMusicState()
    {
        musicAudioSource.volume = musicToggle.isOn ? musicVolume.value : 0;
    }

    /// <summary>
    /// Applies the slider value to the source and persists it under musicVolume.
    /// </summary>
    public void UpdateMusicVolume()
    {
        musicAudioSource.volume = musicVolume.value;
        PlayerPrefs.SetFloat("musicVolume", musicVolume.value);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Reapplies the toggle and slider to the music volume every half second until the coroutine is
    /// stopped.
    /// </summary>
    IEnumerator DoCheckMusicState()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.5f);
            //Update Music
            UpdateMusicState();
        }
    }
    #endregion

    #region Methods: Midi player
    /// <summary>
    /// Loads MIDI bytes into allMidis: first a TextAsset from Resources, then a file of the same
    /// name under persistentDataPath. An empty name or one already cached counts as success without
    /// loading; after an add the cache is trimmed to maxMusics by removing the first other entry.
    /// </summary>
    public IEnumerator DoLoadMidi(string fileName, Action<bool> onLoaded = null)
    {
        byte[] bytes = null;

        if (!string.IsNullOrEmpty(fileName) && !allMidis.ContainsKey(fileName))
        {
            ResourceRequest request = Resources.LoadAsync<TextAsset>(fileName);
            while (!request.isDone)
            {
                yield return null;
            }
            if (request.isDone && request.asset != null)
            {
                bytes = (request.asset as TextAsset).bytes;
            }
            else
            {
                string path = Application.persistentDataPath + "/" + fileName;
                if (File.Exists(path))
                {
                    bytes = File.ReadAllBytes(path);
                }
            }

            if (bytes != null && bytes.Length > 0)
            {
                // The key was absent at the check above, but another load may have added it during
                // the yields, so the entry is overwritten rather than added twice.
                if (allMidis.ContainsKey(fileName))
                {
                    allMidis[fileName] = bytes;
                }
                else
                {
                    allMidis.Add(fileName, bytes);
                }

                if (allMidis.Count > maxMusics)
                {
                    var kvp = allMidis.FirstOrDefault(x => x.Key != fileName);
                    if (kvp.Key != null)
                        allMidis.Remove(kvp.Key);
                }
                if (onLoaded != null)
                {
                    onLoaded(true);
                }
            }
            else
            {
                if (onLoaded != null)
                {
                    onLoaded(false);
                }
                UILogView.LogError("[DoLoadMidi] There is no [" + fileName + "] in any of the Resources or Local folders.");
            }
        }
        else
        {
            if (onLoaded != null)
            {
                onLoaded(true);
            }
        }
    }
    #endregion

    /// <summary>
    /// Measures the container rect at end of frame, once layout has run, then enables the UI
    /// camera. firstPass is cleared after the first measurement, and because it is static a later
    /// instance skips the measurement and only enables the camera; the counter caps the loop at
    /// 1001 passes.
    /// </summary>
    IEnumerator GetScreenSize()
    {
        int infiniteLoopBreak = 0;

        while (firstPass)
        {
            yield return new WaitForEndOfFrame();
            UpdateUIScreenRect();
            if (firstPass)
                firstPass = false;

            infiniteLoopBreak++;
            if (infiniteLoopBreak > 1000)
            {
                break;
            }
        }
        GetUICamera.enabled = true;
    }

    /// <summary>
    /// Updates the UI screen rect.
    /// </summary>
    public static void UpdateUIScreenRect()
    {
        // Replacing the object gives FixedUpdate a stored snapshot to compare with the live rect.
        uiScreenRect = new UIScreenRect();

        UpdateUiContainer();

        uiScreenRect.size = GetUiContainer.GetComponent<RectTransform>().rect.size;
        uiScreenRect.position = GetUiContainer.GetComponent<RectTransform>().rect.position;
    }

    /// <summary>
    /// Gets the UI camera from the children of the UI container's parent.
    /// </summary>
    /// <value>The UI camera.</value>
    public static Camera GetUICamera
    {
        get
        {
            if (uiCamera == null)
            {
                // Takes the first Camera under the container's parent and keeps it in uiCamera for
                // later calls.
                uiCamera = GetUiContainer.transform.parent.GetComponentInChildren<Camera>();
            }
            return uiCamera;
        }
    }

    /// <summary>
    /// Polls once per frame until an orientation is known or 1000 frames pass; since every branch
    /// of CheckDeviceOrientation assigns a known value while the current one is Unknown, the first
    /// call ends the loop.
    /// </summary>
    IEnumerator GetOrientation()
    {
        if (currentOrientation != Orientation.Unknown)
        {
            UnityEngine.Debug.Log("DeviceOrientation_" + currentOrientation);
        }

        int infiniteLoopBreak = 0;

        while (currentOrientation == Orientation.Unknown)
        {
            CheckDeviceOrientation();
            if (currentOrientation != Orientation.Unknown)
            {
                break;
            }
            yield return null;

            infiniteLoopBreak++;
            if (infiniteLoopBreak > 1000)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Checks the device orientation.
    /// </summary>
    public static void CheckDeviceOrientation()
    {
        // Any orientation that is neither landscape nor portrait, such as auto-rotation, is
        // treated as landscape.
        if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight)
        {
            if (currentOrientation != Orientation.Landscape)
            {
                ChangeOrientation(Orientation.Landscape);
            }
        }
        else if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
        {
            if (currentOrientation != Orientation.Portrait)
            {
                ChangeOrientation(Orientation.Portrait);
            }
        }
        else
        {
            //Default
            ChangeOrientation(Orientation.Landscape);
        }
    }

    /// <summary>
    /// Changes the orientation.
    /// </summary>
    /// <param name="newOrientation">New orientation.</param>
    public static void ChangeOrientation(Orientation newOrientation)
    {
        currentOrientation = newOrientation;
    }

    /// <summary>
    /// Compares the stored rect with the live container rect on each fixed step; uiScreenRect stays
    /// null until UpdateUIScreenRect first runs, so no event fires before that.
    /// </summary>
    void FixedUpdate()
    {
        //Check Screen Size
        if (uiScreenRect != null && (uiScreenRect.size != GetUiContainer.GetComponent<RectTransform>().rect.size || uiScreenRect.position != GetUiContainer.GetComponent<RectTransform>().rect.position))
        {
            UpdateUIScreenRect();
            if (OnSizeChanged != null)
            {
                OnSizeChanged();
            }
        }
    }

    #region Methods: Graphic Quality
    /// <summary>
    /// On first run the PlayerPrefs key is missing and reads as -1, so a level chosen from device
    /// memory by QualityCheck is stored; the saved level then sets the slider, graphicQuality and
    /// the label.
    /// </summary>
    public void GraphicCheck()
    {
        if (graphicSlider)
        {
            if (PlayerPrefs.GetInt("graphicQuality", -1) < 0)
            {
                PlayerPrefs.SetInt("graphicQuality", (int)QualityCheck());
                PlayerPrefs.Save();
            }

            graphicSlider.value = PlayerPrefs.GetInt("graphicQuality", 4);
            graphicQuality = (Quality)graphicSlider.value;
            graphicText.text = QualityToString();
        }
    }

    /// <summary>
    /// Slider callback: applies and persists the chosen level, then logs the device memory figures.
    /// </summary>
    public void GraphicChanged()
    {
        if (graphicSlider)
        {
            graphicQuality = (Quality)graphicSlider.value;
            graphicText.text = QualityToString();
            PlayerPrefs.SetInt("graphicQuality", (int)graphicSlider.value);
            PlayerPrefs.Save();
        }

        UILogView.Log("CheckQuality: SystemMemory: " + SystemInfo.systemMemorySize + "MB GraphicsMemory: " + SystemInfo.graphicsMemorySize + "MB MultiThreaded: " + SystemInfo.graphicsMultiThreaded, false);
    }

    /// <summary>
    /// Returns the localized name for the keys base_Quality_0 to base_Quality_3, or "!?" until
    /// localization has loaded.
    /// </summary>
    public string QualityToString()
    {
        if (LocalizationHelper.isLoaded)
        {
            return LocalizationHelper.Key("base_Quality_" + (int)graphicQuality);
        }
        return "!?";
    }

    /// <summary>
    /// Both system and graphics memory, in MB, must meet a tier's floor; e.g. 4096 MB of RAM with
    /// 512 MB of graphics memory fails Ultra and High on graphics memory and returns Normal.
    /// </summary>
    public Quality QualityCheck()
    {
        if (SystemInfo.systemMemorySize >= 3072 && SystemInfo.graphicsMemorySize >= 1024)
        {
            return Quality.Ultra;
        }
        if (SystemInfo.systemMemorySize >= 2048 && SystemInfo.graphicsMemorySize >= 768)
        {
            return Quality.High;
        }
        if (SystemInfo.systemMemorySize >= 1024 && SystemInfo.graphicsMemorySize >= 512)
        {
            return Quality.Normal;
        }
        return Quality.Low;
    }
    #endregion
}
