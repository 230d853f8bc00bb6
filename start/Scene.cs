// The game's scene, built in code as the engine's scene file would hold it: objects, components, serialized values and
// references, shared references, and the buttons' and events' wiring. Prefabs are inactive objects kept out of the way
// (Object.Instantiate and the pool clone them). Every serialized reference left unassigned gets a blank object of its
// type (Fill), found by the field's name among the owner's children or made as a new child of that name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public static class Scene
{
    static readonly Assembly game = typeof(GameUIManager).Assembly;
    static readonly List<Component> made = new List<Component>();

    /// <summary>Builds the scene and activates it (Awake, OnEnable; Start comes with the first frame).</summary>
    public static GameObject Build()
    {
        made.Clear();
        var root = new GameObject("Game");
        root.SetActive(false);
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        Transform R = root.transform, P = prefabs.transform;

        // Helpers; the native plugins call back by GameObject name.
        var localization = Add<LocalizationHelper>(R);
        var firebase = Add<FirebaseHelper>(R);
        Add<AssetBundlesHelper>(R);
        var helper = Add<GameHelper>(R);
        helper.androidAppId = Application.identifier; // the store page Rate opens; the share text links it
        helper.androidAppUrl = "https://play.google.com/store/apps/details?id=" + Application.identifier;
        Add<NotifiHelper>(R);
        var picker = Add<PickerHelper>(R);
        Add<EggsEventHelper>(R);
        var gpg = Add<GooglePlayGamesHelper>(R);
        gpg.saveName = "progress"; // the cloud save's file name
        Add<FacebookHelper>(R);
        Add<AppsFlyerHelper>(R);
        Add<AnalyticsHelper>(R);
        Add<Evvezo.CrossPromotion.InHouseCrossPromotion>(R);
        var cam = Add<Camera>(R, "Main Camera");
        cam.tag = "MainCamera";
        cam.orthographicSize = 8;
        var follow = On<CameraFollow>(cam.gameObject);
        follow.zoomSizes = new[] { 8f, 7.5f, 8.5f, 9f };
        var music = Add<AudioSource>(R, "Music");
        var rhythm = Add<RhythmHelper>(R);
        rhythm.audioSource = music;

        // The UI container (its parent holds the camera that UIManager looks for).
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        canvas.transform.SetParent(R, false);
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1080, 1920);
        var C = canvas.transform;
        var ui = Add<UIManager>(C);
        ui.musicAudioSource = music;
        ui.playMusicAtStart = false; // the focused stage tile plays its preview
        var gm = Add<GameUIManager>(C);
        Set(gm, "localizationHelper", localization.gameObject);
        Set(gm, "firebaseHelper", firebase.gameObject);
        Set(gm, "firebaseContent", "contents"); // the database's track list (config under "config")

        gm.splashCanvas = Anim(C, "Splash", UIAnimation.Kind.Navigation);
        Label(gm.splashCanvas.transform, "Loading");

        // Stage list: a scroller of StageViewSnap tiles cloned from the tile prefab.
        gm.stagesCanvas = Anim(C, "Stages", UIAnimation.Kind.Navigation);
        var list = On<StageListView>(gm.stagesCanvas.gameObject);
        var scroller = On<UIVerticalScroller>(gm.stagesCanvas.gameObject);
        list.uiListView = scroller;
        scroller.scrollingPanel = (RectTransform)Go("Panel", gm.stagesCanvas.transform).transform;
        list.rankStage = Sprites("rank", 4);
        list.statusStage = Sprites("status", 2);
        var tile = Go("StageTile", P, rect: true);
        var snap = On<StageViewSnap>(tile);
        Go("imageBackground", tile.transform);
        Go("imageInSide", tile.transform); // child 1: where the loading canvas grows from
        snap.button = On<Button>(tile);
        snap.button.onClick.AddListener(snap.Click);
        scroller.detailView = tile;
        scroller.onChange.AddListener(i => list.GetCurrentStage());

        var load = Go("LoadStage", C);
        load.AddComponent<CanvasGroup>();
        load.SetActive(false);
        gm.loadStageCanvas = load.transform;
        gm.imageLoad = Add<Image>(load.transform, "imageLoad");
        gm.textLoad = Add<Text>(load.transform, "textLoad");
        gm.textStatus = Add<Text>(C, "textStatus");

        // Gameplay HUD.
        gm.gamePlayCanvas = Anim(C, "GamePlay", UIAnimation.Kind.Navigation);
        var hud = gm.gamePlayCanvas.transform;
        Go("Toasts", hud); // child 0: ToastPerfect's parent
        gm.pauseGroup = Go("pauseGroup", hud);
        Btn(gm.pauseGroup.transform, "buttonPause", gm.GamePause);
        gm.resumeGroup = Go("resumeGroup", hud);
        gm.resumeGroup.SetActive(false);
        Btn(gm.resumeGroup.transform, "buttonResume", gm.GameResume);
        gm.textResume = Add<Text>(gm.resumeGroup.transform, "textResume");
        var progress = Add<ProcessSliderHelper>(hud, "Progress");
        progress.slider = On<Slider>(progress.gameObject);
        progress.slider.maxValue = 100; // the run's progress in percent
        var perfect = Add<Text>(hud, "PerfectToast");
        On<PerfectToast>(perfect.gameObject);
        Add<RankAnimation>(hud, "Rank");
        var toastPerfect = On<ToastPerfect>(Go("ToastPerfect", P, rect: true));
        toastPerfect.message = On<Text>(toastPerfect.gameObject);

        var touch = Go("TouchPanel", C);
        On<TouchPanelEventScript>(touch);
        gm.touchPanel = touch;
        touch.SetActive(false);

        // Menus.
        gm.menuTop = Anim(C, "MenuTop", UIAnimation.Kind.Menu);
        gm.menuBottom = Anim(gm.stagesCanvas.transform, "MenuBottom", UIAnimation.Kind.Menu); // the list's own menu
        var top = gm.menuTop.transform;
        var bottom = gm.menuBottom.transform;
        var lives = Add<Text>(top, "Lives"); // the lives display; its helper stays active, so its countdown runs on in play
        Add<LifeCountdownHelper>(C).lifeText = lives;
        On<Button>(lives.gameObject);
        var gift = Anim(top, "Gift", UIAnimation.Kind.Menu).gameObject;
        var giftHelper = On<GiftHelper>(gift);
        var giftGroup = Go("giftGroup", gift.transform);
        Go("fadeImage", giftGroup.transform);
        Go("hideButton", giftGroup.transform);
        var giftBox = Go("giftGameObject", giftGroup.transform);
        Go("clampButton", giftBox.transform);
        Go("clampButtonStatus", giftBox.transform);
        Go("giftIconTransform", giftBox.transform);
        Go("particleInfinityLive", giftGroup.transform);

        gm.popupSettings = Anim(C, "Settings", UIAnimation.Kind.Popup);
        gm.popupAbout = Anim(C, "About", UIAnimation.Kind.Popup);
        gm.popupIAP = On<PopupIAP>(Anim(C, "Shop", UIAnimation.Kind.Popup).gameObject);
        gm.popupTrackEditor = On<PopupTrackEditor>(Anim(C, "TrackEditor", UIAnimation.Kind.Popup).gameObject);
        var characters = Anim(C, "Characters", UIAnimation.Kind.Popup);
        var maps = Anim(C, "Maps", UIAnimation.Kind.Popup);
        gm.popupGameOver = On<PopupGameOver>(Anim(C, "GameOver", UIAnimation.Kind.Popup).gameObject);
        gm.popupMesBox = On<PopupMesBox>(Anim(C, "MesBox", UIAnimation.Kind.Popup).gameObject);
        var toast = Anim(C, "Toast", UIAnimation.Kind.Toast).gameObject;
        On<UIToast>(toast);

        // Settings.
        var S = gm.popupSettings.transform;
        Btn(S, "closeSettings", () => gm.popupSettings.Hide());
        ui.musicToggle = Tgl(S, "music", true, t => ui.ToggleMusic());
        ui.musicVolume = Sld(S, "musicVolume", 0, 1, 1, v => ui.UpdateMusicVolume());
        ui.soundToggle = Tgl(S, "sound", true, t => ui.ToggleSound());
        ui.graphicSlider = Sld(S, "graphic", 0, 3, 3, v => ui.GraphicChanged());
        ui.graphicSlider.wholeNumbers = true;
        ui.graphicText = Add<Text>(S, "graphicText");
        gm.latencySlider = Setting(S, "latency", -0.5f, 0.5f, 0, "0.00");
        var world = Go("GameContent", R);
        var map = Add<MapRegenaration>(world.transform, "Map");
        var player = Add<PlayerController>(world.transform, "Player");
        map.player = player;
        follow.target = player;
        Tgl(S, "autoPlay", false, player.CheckAutoPlay);
        Tgl(S, "perfectToast", true, player.ToggleOnToastPerfect);
        Tgl(S, "decorations", true, map.ToogleTrash);
        Tgl(S, "light", true, map.ToggleLight);
        Tgl(S, "roadStreaming", true, map.ToggleDoUpdateRoadCoroutine);
        rhythm.toggleActionOnRhythm = Tgl(S, "beatEffects", true, t => rhythm.ToggleOnActionOnRhythm());
        var group = Go("Languages", S).AddComponent<ToggleGroup>();
        var flags = new List<Toggle>();
        foreach (var code in new[] { "en-UK", "fr-FR", "es-ES", "de-DE", "ru-RU", "id-ID", "ja-JP", "ko-KR", "pt-BR", "zh-Hans", "zh-Hant", "vi-VN" })
        {
            var t = Tgl(group.transform, code, code == "en-UK", null);
            t.targetGraphic = Add<Image>(t.transform, "flag");
            ((Image)t.targetGraphic).sprite = new Sprite { name = code }; // the language's flag
            t.group = group;
            flags.Add(t);
        }
        Set(gm, "languagesToggles", flags);
        Set(gm, "currentLaguageImage", Add<Image>(S, "currentLanguage"));
        // A language loaded re-labels the screen: labels, toggles, flag, and the quality label (set from base_Quality_N).
        LocalizationHelper.onSetLocalized += ok => { if (ok) { gm.LocalizationUpdateView(); ui.graphicText.text = LocalizationHelper.Key("base_Quality_" + (int)UIManager.graphicQuality); } };
        var debug = Go("Debug", S).transform;
        Tgl(debug, "debugMode", false, t => UILogView.isDebugMode = t.isOn);
        gm.ABToggle = Tgl(debug, "ABtesting", false, t => gm.SwitchABToggle());
        Tgl(debug, "unlockAll", false, gm.UnlockAllTracks);
        Tgl(debug, "contentTest", false, gm.ChangeToContentTest);
        map.speedSlider = Setting(debug, "speed", 0.1f, 0.3f, 0.135f, "0.000");
        Btn(debug, "buttonPickFile", () => picker.PickFile(true));
        Btn(S, "buttonReset", () => gm.ResetGameData(true));

        // About.
        var A = gm.popupAbout.transform;
        Btn(A, "closeAbout", () => gm.popupAbout.Hide());
        Label(A, "ThankYouForPlayingOurGame");
        helper.version = Add<Text>(A, "version");
        Btn(A, "buttonFeedback", () => helper.Feedback());
        Btn(A, "buttonShareGame", helper.ShareScreenshot);

        // Shop: one store button per product; the store stand-in answers each purchase.
        var iap = gm.popupIAP;
        var I = iap.transform;
        Btn(I, "closeShop", () => I.GetComponent<UIAnimation>().Hide());
        iap.vipGroup = Go("vipGroup", I);
        Go("isVip", iap.vipGroup.transform);
        iap.buttonVipDisCount = Product(iap.vipGroup.transform, "buttonVipDisCount", "com.evvezo.db.vip_discount", p => gm.IAP_VIP(p.definition.id));
        iap.buttonVipDisCountTransform = iap.buttonVipDisCount.transform;
        Go("discountTimeText", iap.vipGroup.transform);
        iap.buttonVip = Product(I, "buttonVip", "com.evvezo.db.vip", p => gm.IAP_VIP(p.definition.id));
        iap.buttonRemoveAds = Product(I, "buttonRemoveAds", "com.evvezo.db.remove_ads", p => gm.IAP_RemoveAds());
        iap.buttonInfinity = Product(I, "buttonInfinity", "com.evvezo.db.infinite_lives", p => gm.IAP_InfiniteLife());
        Product(I, "buttonLives", "com.evvezo.db.lives", p => gm.IAP_PurchaseLife());
        var shopVideo = Video(I, "buttonWatchAdLife", gm.BonusLife);
        Go("watchAdLifeTitle", shopVideo.transform);
        Go("watchAdLifePrice", shopVideo.transform);
        var restore = Btn(I, "buttonRestore", null);
        Set(gm, "restoreButton", On<UIButtonRestore>(restore.gameObject));

        // Track editor (admins).
        var editor = gm.popupTrackEditor;
        editor.anim = editor.GetComponent<UIAnimation>();
        Btn(editor.transform, "closeEditor", () => editor.anim.Hide());
        editor.trackPreview = Btn(editor.transform, "trackPreview", editor.Preview);

        // Message box; its note is the label of the lives box's video button.
        var box = gm.popupMesBox;
        box.anim = box.contentAnim = box.GetComponent<UIAnimation>();
        box.rateButtonLows = Enumerable.Range(1, 4).Select(i => Add<Button>(box.transform, "rateLow" + i)).ToArray();
        var boxVideo = Video(box.transform, "buttonVideoLives", gm.BonusLife);
        box.note = Add<Text>(boxVideo.transform, "note");
        Video(box.transform, "watchAdsToUnlockButton", gm.UnlockStage);
        lives.GetComponent<Button>().onClick.AddListener(() => box.GetLifes());

        // Game over.
        var over = gm.popupGameOver;
        over.rankImageList = Sprites("rank", 4).ToList();
        over.adSkip = Add<AdIronSourceInterstitialHelper>(over.transform, "adSkip");
        var overT = over.transform;
        Btn(overT, "buttonBack", over.BackToMain);
        Btn(overT, "buttonNext", over.NextToMain);
        Btn(overT, "buttonRestart", over.Restart);
        Btn(overT, "buttonShare", helper.ShareScreenshot);
        // Revive: play goes on from the last star checkpoint.
        UnityAction revive = () => { over.AddRebornCount(); over.anim.Hide(); player.EnableTouch(false); };
        Go("timerRebornByNone", Btn(overT, "buttonRebornByNone", revive).transform);
        Go("timerRebornByAds", Video(overT, "buttonRebornByAds", revive).transform);
        // Back on the menu, the gift box may show.
        Btn(overT, "buttonBack", giftHelper.CheckToShow);
        Btn(overT, "buttonNext", giftHelper.CheckToShow);

        // Characters: the first view is "random" (no player of its own), then one view per character prefab.
        var charList = On<CharacterListView>(characters.gameObject);
        Btn(characters.transform, "closeCharacters", () => characters.Hide());
        var charGroup = Go("List", characters.transform).AddComponent<ToggleGroup>();
        charGroup.allowSwitchOff = true;
        charList.characterViewList = new List<CharacterView>
        {
            CharView(charGroup, "random", 0, null, null), // player and trail: see below
            CharView(charGroup, "ball", 3, Character(P, "Ball"), Trail(P, "BallTrail")),
            CharView(charGroup, "star", 5, Character(P, "Star"), Trail(P, "StarTrail")),
        };
        var info = Go("infoGroup", characters.transform).transform;
        Set(charList, "videoAds", Video(info, "buttonVideo", () => charList.OnPay(1)).GetComponent<AdIronSourceVideoRewardHelper>());
        Go("infoVideo", info.Find("buttonVideo"));
        Go("infoStatus", info);

        // Map themes: a view per theme, the theme's prefabs named by the view's id.
        var mapList = On<MapListView>(maps.gameObject);
        Btn(maps.transform, "closeMaps", () => maps.Hide());
        var mapGroup = Go("List", maps.transform).AddComponent<ToggleGroup>();
        mapList.mapViewList = new List<MapView> { MapView(mapGroup, mapList, "classic", 0), MapView(mapGroup, mapList, "neon", 3) };
        map.mapPrefabs = new[]
        {
            Theme(P, "classic", new[] { new Color(0.1f, 0.1f, 0.2f), new Color(0.2f, 0.1f, 0.2f), new Color(0.1f, 0.2f, 0.2f) }, new[] { Color.white, Color.yellow, new Color(0, 1, 1) }),
            Theme(P, "neon", new[] { new Color(0.05f, 0f, 0.1f), new Color(0f, 0.05f, 0.1f), new Color(0.1f, 0f, 0.05f) }, new[] { new Color(1, 0, 1), new Color(0, 1, 1), Color.green }),
        };
        map.starEfxPrefab = Effect(P, "StarEfx");
        map.objMoveEfxPrefab = Add<ObjectMoveEfx>(P, "ObjMoveEfx");
        On<Animator>(map.objMoveEfxPrefab.gameObject);
        On<TrailRenderer>(map.objMoveEfxPrefab.gameObject);
        map.objMoveEfxPrefab.zoomClips = new[] { new AnimationClip { name = "Zoom", length = 0.5f } }; // its animator's one move
        map.checkPointSlider = progress;
        map.checkPoints = Enumerable.Range(0, 3).Select(i => Add<Image>(progress.transform, "checkPoint" + i)).ToList();
        map.defaultCheckpointColor = Color.gray;
        map.doneCheckpointColor = Color.yellow;
        player.dynLightGradient = Add<DynamicLight2D.DynamicLight>(world.transform, "LightGradient");
        player.dynLightNoGradient = Add<DynamicLight2D.DynamicLight>(world.transform, "LightNoGradient");
        player.dynLight = player.dynLightGradient;
        var background = Add<SpriteRenderer>(world.transform, "Background");
        On<BGColorHelper>(background.gameObject).targetLight = player.dynLight;

        // Menu buttons.
        Btn(top, "buttonSettings", () => gm.popupSettings.Show());
        Btn(top, "buttonShop", () => iap.Show());
        var buttonChars = Btn(bottom, "buttonCharacters", () => { charList.FillData(); charList.SuggestChar(); characters.Show(); });
        Set(charList, "notice", Go("notice", buttonChars.transform));
        buttonChars.transform.Find("notice").gameObject.SetActive(false); // the new-unlock badge shows only once the list says so
        var buttonMaps = Btn(bottom, "buttonMaps", () => { mapList.FillData(); maps.Show(); });
        mapList.notice = Go("notice", buttonMaps.transform);
        var account = Btn(bottom, "buttonAccount", null);
        account.onClick.AddListener(() => gm.GPGCheck(account));
        gpg.authenticatedToggle = Add<Toggle>(account.transform, "authenticated");
        gpg.authenticatedToggle.interactable = false;
        Btn(bottom, "buttonLeaderboard", gm.GPGLeaderBoardPerfectShow);
        Btn(bottom, "buttonAchievements", () => { gm.GPGAchievement(); gm.GPGAchievementsShow(); }); // reports the progress, then shows it
        Btn(bottom, "buttonRate", gm.RateMe);
        Btn(bottom, "buttonEdit", gm.EditTrack);
        Btn(bottom, "buttonAbout", () => gm.popupAbout.Show());

        // The music's beats pulse the menus.
        rhythm.OnRhythm.AddListener(() => gm.ScaleStageView(1.1f));
        rhythm.OnRhythm.AddListener(() => gm.ScaleCharacterView(1.1f));
        rhythm.OnRhythm.AddListener(() => gm.ScaleMapView(1.1f));
        rhythm.OnRhythm.AddListener(giftHelper.OnBeat);
        rhythm.OnRhythm.AddListener(() => iap.ScaleOnBeat(1.1f));

        gm.gameContent = world;
        for (int i = 0; i < made.Count; i++) Fill(made[i]);

        // "random" picks one of the others: it has no player of its own.
        var random = charList.characterViewList[0];
        UnityEngine.Object.DestroyImmediate(random.player);
        UnityEngine.Object.DestroyImmediate(random.playerTrail.gameObject);
        random.player = null;
        random.playerTrail = null;

        // Loaded, every element wakes; those not shown at start then hide (the toast hides itself).
        root.SetActive(true);
        // The stage list stays awake under the splash, transparent, so that it fills while loading.
        gm.stagesCanvas.GetComponent<CanvasGroup>().alpha = 0;
        gm.stagesCanvas.state = UIAnimation.State.IsHide;
        foreach (var hidden in new Component[] { gm.gamePlayCanvas, gm.popupSettings, gm.popupAbout, iap, editor, characters, maps, over, box })
            hidden.gameObject.SetActive(false);
        return root;
    }

    // ---- Objects -------------------------------------------------------------------------------------------------

    static GameObject Go(string name, Transform parent, bool rect = false)
    {
        var go = rect || parent is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    static T Add<T>(Transform parent, string name = null) where T : Component => (T)On(Go(name ?? typeof(T).Name, parent), typeof(T));

    static T On<T>(GameObject go) where T : Component => (T)On(go, typeof(T));

    static Component On(GameObject go, Type t)
    {
        var c = go.GetComponent(t) ?? go.AddComponent(t);
        if (c.GetType().Assembly == game && !made.Contains(c)) made.Add(c);
        return c;
    }

    static Transform Descendant(Transform t, string name)
    {
        for (int i = 0; i < t.childCount; i++) if (t.GetChild(i).name == name) return t.GetChild(i);
        for (int i = 0; i < t.childCount; i++) { var d = Descendant(t.GetChild(i), name); if (d != null) return d; }
        return null;
    }

    /// <summary>A shown/hidden element: its UIAnimation fades its CanvasGroup.</summary>
    static UIAnimation Anim(Transform parent, string name, UIAnimation.Kind kind)
    {
        var a = Add<UIAnimation>(parent, name);
        a.kind = kind;
        On<CanvasGroup>(a.gameObject);
        return a;
    }

    static void Label(Transform parent, string key)
    {
        var l = Add<UITextLocalized>(parent, key);
        l.key = key;
        l.text = l.GetComponent<Text>();
    }

    static Sprite[] Sprites(string name, int n) => Enumerable.Range(0, n).Select(i => new Sprite { name = name + i }).ToArray();

    static Button Btn(Transform parent, string name, UnityAction onClick)
    {
        var b = On<Button>(Descendant(parent, name)?.gameObject ?? Go(name, parent));
        if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    static Toggle Tgl(Transform parent, string name, bool isOn, Action<Toggle> onChange)
    {
        var t = Add<Toggle>(parent, name);
        t.isOn = isOn;
        if (onChange != null) t.onValueChanged.AddListener(on => onChange(t));
        return t;
    }

    static Slider Sld(Transform parent, string name, float min, float max, float value, UnityAction<float> onChange)
    {
        var s = Add<Slider>(parent, name);
        s.minValue = min;
        s.maxValue = max;
        s.value = value;
        if (onChange != null) s.onValueChanged.AddListener(onChange);
        return s;
    }

    /// <summary>A UISlider: its value kept under the slider's name; the label shows the value.</summary>
    static UISlider Setting(Transform parent, string name, float min, float max, float value, string format)
    {
        var s = Sld(parent, name, min, max, value, null);
        var u = On<UISlider>(s.gameObject);
        u.slider = s;
        u.defaultValue = value;
        u.formatValue = format;
        u.sliderValue = Add<Text>(s.transform, "value");
        s.onValueChanged.AddListener(v => u.SetValue(v));
        return u;
    }

    /// <summary>A store button: a click buys productId from the store stand-in; its answer goes to the handlers.</summary>
    static GameObject Product(Transform parent, string name, string productId, UnityAction<Product> onBought)
    {
        var b = Btn(parent, name, () => GameUIManager.instance.IAP_Click(productId));
        var store = On<IAPButton>(b.gameObject);
        store.productId = productId;
        b.onClick.AddListener(store.Purchase);
        store.onPurchaseComplete.AddListener(onBought);
        store.onPurchaseFailed.AddListener((p, reason) => GameUIManager.instance.IAP_Failed(p.definition.id));
        return b.gameObject;
    }

    /// <summary>A button that shows a rewarded video; the reward runs onReward.</summary>
    static Button Video(Transform parent, string name, UnityAction onReward)
    {
        var b = Btn(parent, name, null);
        var ad = On<AdIronSourceVideoRewardHelper>(b.gameObject);
        b.onClick.AddListener(ad.Show);
        ad.OnFinished.AddListener(onReward);
        return b;
    }

    static CharacterView CharView(ToggleGroup group, string id, int videos, GameObject player, PlayerTrail trail)
    {
        var v = Add<CharacterView>(group.transform, id);
        v.data = new CharacterData { id = id, costUnlock = videos };
        v.characterToggle = On<Toggle>(v.gameObject);
        v.characterToggle.group = group;
        v.player = player;
        v.playerTrail = trail;
        return v;
    }

    static MapView MapView(ToggleGroup group, MapListView list, string id, int stars)
    {
        var v = Add<MapView>(group.transform, id);
        v.data = new MapData { id = id, valueToUnlock = stars };
        v.mapToggle = On<Toggle>(v.gameObject);
        v.mapToggle.group = group;
        v.mapToggle.onValueChanged.AddListener(on => list.Seclect());
        return v;
    }

    /// <summary>A character prefab: DefaultCharacter with its animator, body parts and particles.</summary>
    static GameObject Character(Transform prefabs, string name)
    {
        var c = Add<DefaultCharacter>(prefabs, name);
        c.animator = On<Animator>(c.gameObject);
        c.animator.clips = new[] // one cycle spans a jump (SetAnimationSpeed); the death bursts halfway through its clip
        {
            new AnimationClip { name = "Jump", events = new[] { new AnimationEvent { functionName = "IsJumping", intParameter = 1 } } },
            new AnimationClip { name = "Die", events = new[] { new AnimationEvent { functionName = "DeadParticleEmit", time = 0.5f } } },
        };
        return c.gameObject;
    }

    static PlayerTrail Trail(Transform prefabs, string name)
    {
        var t = Add<DefaultTrail>(prefabs, name);
        t.trail = On<TrailRenderer>(t.gameObject);
        return t;
    }

    static CircleEfx Effect(Transform prefabs, string name)
    {
        var e = Add<CircleEfx>(prefabs, name);
        e.sprite = On<SpriteRenderer>(e.gameObject);
        return e;
    }

    /// <summary>A map theme: road piece, corner, jump border, decorations, effects and colours.</summary>
    static MapPrefab Theme(Transform prefabs, string name, Color[] bg, Color[] light)
    {
        // The player stays alive while a point test finds a collider tagged "map"/"jump" ("start map": start and finish)
        // on the map layer: road segments are unit-wide boxes stretched from their origin by SetScale; the turns, the
        // jumps, the start and the end are unit boxes (the tap mark and the star over a turn are looks only).
        var piece = Add<MapChild>(prefabs, name + "Road");
        var T = piece.transform;
        var normal = Go("normal", T).transform;
        Ground(Add<SpriteRenderer>(normal, "road").gameObject, "map", new Vector2(1, 1), new Vector2(0, 0.5f));
        Add<SpriteRenderer>(normal, "bottom"); // child 1: the bottom image, child 2 the top one
        Add<SpriteRenderer>(normal, "top");
        var small = Go("small", T).transform;
        Add<SpriteRenderer>(small, "image");
        Ground(Go("road", small), "map", new Vector2(0.5f, 1), new Vector2(0, 0.5f));
        Add<SpriteRenderer>(T, "action"); // the tap mark
        var unit = Vector2.one * 1.2f; // unit pieces overlap their neighbours a little, as drawn pieces do, so that a joint is road
        foreach (var turn in new[] { "upleft", "upright", "leftup", "rightup" }) Ground(Go(turn, T), "map", unit, Vector2.zero); // the turns
        Ground(Go("jump", T), "jump", unit, Vector2.zero);
        Ground(Go("start", T), "start map", unit, Vector2.zero);
        Ground(Go("end", T), "start map", unit, Vector2.zero);
        piece.normalSprites = Sprites(name + "Road", 4);
        var jump = Add<MapJumpBorder>(prefabs, name + "Jump");
        Ground(Go("child", jump.transform), "jump", unit, Vector2.zero); // the landing side of a jump's gap
        var corner = Add<MapCorner>(prefabs, name + "Corner");
        Ground(Go("bottom", corner.transform), "map", unit, Vector2.zero);
        Ground(Go("top", corner.transform), "map", unit, Vector2.zero);
        return new MapPrefab
        {
            name = name,
            childPrefab = piece,
            cornerPrefab = corner,
            jumpPrefab = jump,
            trashObjPrefabs = new[] { Add<TrashChild>(prefabs, name + "Decoration") },
            bgColors = bg,
            lightColors = light,
            normalEfxPrefab = Effect(prefabs, name + "NormalEfx"),
            perfectEfxPrefab = Effect(prefabs, name + "PerfectEfx"),
        };
    }

    static void Ground(GameObject go, string tag, Vector2 size, Vector2 offset)
    {
        var box = go.AddComponent<BoxCollider2D>();
        box.size = size;
        box.offset = offset;
        go.tag = tag;
        go.layer = LayerMask.NameToLayer("Map Layer");
    }

    // ---- Serialized fields -----------------------------------------------------------------------------------------

    static void Set(object o, string field, object value) =>
        o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(o, value);

    static void Fill(Component c) => Fill(c, c, 0);

    /// <summary>
    /// As the engine deserializes: every serialized field that is still unset gets a value. References to engine objects
    /// get the owner's child named after the field (made if missing) with a component of the field's type; strings get
    /// "", arrays and lists empty ones, serializable classes a new instance.
    /// </summary>
    static void Fill(object o, Component owner, int depth)
    {
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (var t = o.GetType(); t != null && t.Assembly == game; t = t.BaseType)
            foreach (var f in t.GetFields(all))
            {
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || f.IsNotSerialized || f.IsInitOnly
                    || f.IsDefined(typeof(HideInInspector), true)) continue;
                var ft = f.FieldType;
                var v = f.GetValue(o);
                if (typeof(UnityEngine.Object).IsAssignableFrom(ft))
                {
                    if (owner != null && !(v as UnityEngine.Object) && Blank(owner.transform, f.Name, ft) is UnityEngine.Object b) f.SetValue(o, b);
                }
                else if (v != null || typeof(Delegate).IsAssignableFrom(ft)) continue;
                else if (ft == typeof(string)) f.SetValue(o, "");
                else if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                else if (ft.IsClass && !ft.IsAbstract && ft.IsSerializable && ft.GetConstructor(Type.EmptyTypes) != null)
                {
                    var n = Activator.CreateInstance(ft);
                    f.SetValue(o, n);
                    if (depth < 3) Fill(n, null, depth + 1);
                }
            }
    }

    static UnityEngine.Object Blank(Transform owner, string name, Type type)
    {
        if (type.IsAbstract || !(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))) return null;
        var go = Descendant(owner, name)?.gameObject ?? Go(name, owner);
        if (type == typeof(GameObject)) return go;
        if (type == typeof(Transform)) return go.transform;
        return On(go, type);
    }
}
