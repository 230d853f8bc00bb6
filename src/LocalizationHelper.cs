/*
 * Keeps one persistent localization table loaded from a JSON TextAsset in Resources and pushes its
 * strings to UI. Awake registers the instance, creates the collections and calls SetLocalized,
 * which picks a locale code and runs DoLoadLocalized as a coroutine on that instance. When loading
 * finishes, onSetLocalized reports success or failure, and UpdateView refreshes the language
 * toggles, the flag image and every registered UITextLocalized. Locale codes double as resource
 * file names and as toggle GameObject names, so the three must match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LocalizationHelper : MonoBehaviour {
    public delegate void SetLocalizedEvent(bool status);

    public static event SetLocalizedEvent onSetLocalized;

    public static string localize = "vi-VN";
    public static Image imageCode;
    public static LocalizationHelper instance { get; private set; }

    static List<Toggle> languagesToggles { get; set; }
    public static Dictionary<string, string> localizedText { get; set; }
    public static List<UITextLocalized> textLocalizedList { get; set; }
    public static bool isLoaded { get; set; }

    /// <summary>
    /// Only the first instance is stored, but every instance still recreates the static collections
    /// and starts a load.
    /// </summary>
    void Awake() {
        if(instance == null)
            instance = this;
        DontDestroyOnLoad(this);

        localizedText = new Dictionary<string, string>();
        textLocalizedList = new List<UITextLocalized>();
        languagesToggles = new List<Toggle>();

        SetLocalized();
    }

    /// <summary>
    /// Needs instance, so it must run after an Awake. An explicit code is saved to PlayerPrefs.
    /// With no argument, the saved code is used if present, otherwise a default from the system
    /// language, such as French giving fr-FR and unlisted languages giving en-UK.
    /// </summary>
    public static void SetLocalized(string fileName = "") {
        isLoaded = false;
        if(!string.IsNullOrEmpty(fileName)) {
            localize = fileName;
            PlayerPrefs.SetString("localize", localize);
            PlayerPrefs.Save();
        } else {
            SystemLanguage language = Application.systemLanguage;
            string localizeDefalt = "en-UK";
            switch(language) {
                case SystemLanguage.French:
                    localizeDefalt = "fr-FR";
                    break;

                case SystemLanguage.Spanish:
                    localizeDefalt = "es-ES";
                    break;

                case SystemLanguage.German:
                    localizeDefalt = "de-DE";
                    break;

                case SystemLanguage.Russian:
                    localizeDefalt = "ru-RU";
                    break;

                case SystemLanguage.Indonesian:
                    localizeDefalt = "id-ID";
                    break;

                case SystemLanguage.Japanese:
                    localizeDefalt = "ja-JP";
                    break;

                case SystemLanguage.Korean:
                    localizeDefalt = "ko-KR";
                    break;

                case SystemLanguage.Portuguese:
                    localizeDefalt = "pt-BR";
                    break;

                case SystemLanguage.ChineseSimplified:
                case SystemLanguage.Chinese:
                    localizeDefalt = "zh-Hans";
                    break;

                case SystemLanguage.ChineseTraditional:
                    localizeDefalt = "zh-Hant";
                    break;

                case SystemLanguage.Vietnamese:
                    localizeDefalt = "vi-VN";
                    break;

                default:
                    localizeDefalt = "en-UK";
                    break;
            }
            localize = PlayerPrefs.GetString("localize", localizeDefalt);
        }

        instance.StartCoroutine(instance.DoLoadLocalized(localize));
    }

    /// <summary>
    /// The table is replaced before the asynchronous load, so Key returns "..." until the new file
    /// is parsed.
    /// </summary>
    IEnumerator DoLoadLocalized(string fileName = "") {
        if(string.IsNullOrEmpty(fileName)) {
            fileName = localize = PlayerPrefs.GetString("localize", "en-UK");
        }

        localizedText = new Dictionary<string, string>();
        ResourceRequest request = Resources.LoadAsync<TextAsset>(fileName);
        while(!request.isDone)
            yield return null;
        if(request.isDone && request.asset != null) {
            string dataAsJson = (request.asset as TextAsset).ToString();
            // JsonUtility expects the LocalizationData shape: an items array of key/value objects.
            LocalizationData loadedData = JsonUtility.FromJson<LocalizationData>(dataAsJson);

            for(int i = 0; i < loadedData.items.Length; i++) {
                try {
                    // The first value for a key is kept, and later duplicates are only logged.
                    if(!localizedText.ContainsKey(loadedData.items[i].key)) {
                        localizedText.Add(loadedData.items[i].key, loadedData.items[i].value);
                    } else {
                        UILogView.LogError(loadedData.items[i].key + " is EXIT");
                    }
                } catch(Exception ex) {
                    UILogView.LogError("[LocalizationHelper] SetLocalized: " + ex.Message);
                }
            }
            if(onSetLocalized != null) {
                onSetLocalized.Invoke(true);
            }
        } else {
            Debug.LogError("Cannot find file! " + fileName);

            // On a missing file the stored choice becomes en-UK and SetLocalized reloads it, since
            // with no argument it reads that saved code.
            PlayerPrefs.SetString("localize", "en-UK");
            PlayerPrefs.Save();
            SetLocalized();
            if(onSetLocalized != null) {
                onSetLocalized.Invoke(false);
            }
            yield break; // the fallback load sets isLoaded when its table is filled
        }
        isLoaded = true;
    }

    public static void UpdateView() {
        UpdateToggle();
        UpdateImage();
        UpdateAllText();
    }

    public static void UpdateText(UITextLocalized ui) {
        // Text is left unchanged when the key is empty or resolves to an empty string.
        if(!string.IsNullOrEmpty(ui.key) && !string.IsNullOrEmpty(Key(ui.key))) {
            ui.text.text = Key(ui.key);
        }
    }

    /// <summary>
    /// Returns "..." when there is no instance or the table is empty. A key missing from a loaded
    /// table comes back quoted with "base_" removed, so base_play gives "play" in quotes, and it is
    /// logged.
    /// </summary>
    public static string Key(string key) {
        string result = string.Empty;
        if(instance != null && localizedText != null && localizedText.Any()) {
            if(localizedText.ContainsKey(key)) {
                result = localizedText[key.Trim()];
            } else {
                result = "\"" + key.Replace("base_", string.Empty) + "\"";
                UILogView.LogError("[LocalizationHelper] " + result + " not found");
            }

            return result;
        }
        return "...";
    }

    /// <summary>
    /// A toggle already in the list is skipped. Otherwise all its existing listeners are removed
    /// and replaced by the language switch handler.
    /// </summary>
    public static void AddToggleToList(Toggle toggle) {
        if(!languagesToggles.Contains(toggle)) {
            toggle.onValueChanged.RemoveAllListeners();
            toggle.onValueChanged.AddListener((isOn) => { LanguageToggle(toggle); });
            languagesToggles.Add(toggle);
        }
    }

    /// <summary>
    /// The toggle argument is not used. The first toggle that is on decides the language, and a
    /// reload happens only when its name differs from the current code.
    /// </summary>
    static void LanguageToggle(Toggle toggle) {
        if(languagesToggles != null && languagesToggles.Any()) {
            Toggle selectedToggle = languagesToggles.FirstOrDefault(x => x.isOn);
            if(selectedToggle != null && selectedToggle.name != localize) {
                SetLocalized(selectedToggle.name);
            }
        }
    }

    /// <summary>
    /// A passed image becomes the target for later calls. Its sprite is copied from the graphic of
    /// the toggle named after the current code, so imageCode must have been set before that toggle
    /// exists.
    /// </summary>
    public static void UpdateImage(Image image = null) {
        if(image) {
            imageCode = image;
        }
        if(languagesToggles != null && languagesToggles.Any()) {
            Toggle currentToggle = languagesToggles.FirstOrDefault(x => x.name == localize);
            Image toggleImage = currentToggle != null ? currentToggle.targetGraphic as Image : null;

            if(toggleImage) {
                imageCode.sprite = toggleImage.sprite;
            }
        }
    }

    /// <summary>
    /// Turns on only the toggle named after the current code and turns off the others.
    /// </summary>
    static void UpdateToggle() {
        if(languagesToggles != null) {
            foreach(Toggle toggle in languagesToggles) {
                if(toggle.name == localize) {
                    toggle.isOn = true;
                } else {
                    toggle.isOn = false;
                }
            }
        }
    }

    static void UpdateAllText() {
        foreach(UITextLocalized ui in textLocalizedList) {
            UpdateText(ui);
        }
    }
}

[Serializable]
public class LocalizationData {
    public LocalizationItem[] items;
}

[Serializable]
public class LocalizationItem {
    public string key;
    public string value;
}
