/*
 * Fetches remote content through Unity's WWW class inside coroutines and reports each outcome to a
 * callback as an object plus an AssetBundleStatus code. DoGetContent keeps a plain file copy under
 * the persistent data path: it downloads only when that file is missing, writes the bytes to disk
 * and then rereads the file through a file URL to turn it into an AudioClip or a byte array.
 * DoGetAsset and DoGetAssetBundle instead go through Unity's versioned bundle cache, the first
 * pulling one named asset out of the bundle and unloading it, the second handing the whole bundle
 * to the caller. The downloads share one stall timeout and raise the static progress event while
 * they wait.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;

public class AssetBundlesHelper : MonoBehaviour
{
    /// <summary>
    /// Static handle set by Awake to the latest instance; this object is not marked to survive
    /// scene loads.
    /// </summary>
    public static AssetBundlesHelper instance;

    /// <summary>
    /// Seconds the download progress may stay unchanged before a request is abandoned with TimeOut;
    /// any change in progress resets the clock, so a slow but moving download never times out.
    /// </summary>
    public float timeOut = 5f;

    private void Awake()
    {
        instance = this;
    }

    #region Assetdownload progress action

    /// <summary>
    /// title is a localised label, process is the raw WWW progress from 0 to 1, and startProcess
    /// and endProcess are passed through from the caller so a listener can place the value within
    /// its own range.
    /// </summary>
    public delegate void AssetDownloadProgressAction(string title, float process, float startProcess, float endProcess);

    /// <summary>
    /// Static, so listeners hear every request from every instance; with several downloads at once
    /// their reports interleave.
    /// </summary>
    public static event AssetDownloadProgressAction OnAssetDownloadProgress;

    #endregion

    #region Cache

    /// <summary>
    /// Callers must run this as a coroutine themselves. T selects how the cached file becomes the
    /// result: AudioClip and byte[] are loaded, any other type only confirms the file is on disk
    /// and reports Done with a null object. Each yield break is preceded by exactly one call to
    /// result.
    /// </summary>
    public IEnumerator DoGetContent<T>(string bundleURL, string fileName, Action<object, int> result, float startProcess = 0f, float endProcess = 1f)
    {
        // Stays Checking unless a branch changes it, so a request with an empty URL for a missing
        // file ends in the not-found branch reporting Checking.
        AssetBundleStatus status = AssetBundleStatus.Checking;

        bool fileIsExisted = true;
        float elapsedTime = 0f;
        float lastProcess = 0f;
        // The cache key is fileName alone: a different URL with the same name reuses the old file
        // until it is deleted.
        string path = Application.persistentDataPath + "/" + fileName;

        // Shortens the URL for logs by replacing its middle third with dots; for a 30-character
        // URL this keeps characters 0 to 9, adds ..., and keeps characters 20 onwards.
        int urlLength = bundleURL.Length / 3;
        string urlSubstring = bundleURL.Substring(0, urlLength) + "..." + bundleURL.Substring(urlLength*2);
        float endDownloadProcess = endProcess;


        // A download is tried only when the file is missing and a URL is given; an existing file
        // skips the network entirely, whatever the URL.
        if (!File.Exists(path) && !string.IsNullOrEmpty(bundleURL))
        {
            UILogView.Log("[DoGetContent] " + urlSubstring + "\n" +
                "FileName: " + fileName + "\n" + "FileType" + typeof(T));

            fileIsExisted = false;
            // When a download is needed, the end value passed to progress listeners is lowered to
            // 90%, e.g. endProcess 1 becomes 0.9.
            endDownloadProcess = endProcess * 0.9f;

            // With no connection the request fails at once with NoInternet instead of waiting for
            // the timeout.
            if (ConnectionHelper.IsConnected == true)
            {
                // The using block disposes the request when it exits, including through any yield
                // break inside it.
                using (WWW www = new WWW(bundleURL))
                {
                    #region await process done 
                    // Polls once per frame until the request is done and progress reaches 1;
                    // elapsedTime measures only how long progress has been stuck, not the total
                    // time.
                    while (!www.isDone || www.progress < 1f)
                    {
                        if (lastProcess == www.progress)
                            elapsedTime += Time.deltaTime;
                        else
                        {
                            elapsedTime = 0f;
                            lastProcess = www.progress;
                        }

                        if (OnAssetDownloadProgress != null)
                            OnAssetDownloadProgress.Invoke(LocalizationHelper.Key("Downloading"), www.progress, startProcess, endDownloadProcess);

                        if (elapsedTime >= timeOut)
                        {
                            AnalyticsHelper.LoadContentError("TimeOut");
                            UILogView.LogError("[DoGetContent] Error TimeOut");
                            status = AssetBundleStatus.TimeOut;
                            result.Invoke(null, (int)status);
                            yield break;
                        }
                        yield return null;
                    }
                        

                    if (string.IsNullOrEmpty(www.error) == false)
                    {
                        AnalyticsHelper.LoadContentError(www.error);
                        UILogView.LogError("[DoGetContent] Error " + www.error);
                        // Only this error text maps to NoInternet; any other request error becomes
                        // UrlNotFound.
                        if (www.error.Contains("Couldn't resolve host name"))
                            status = AssetBundleStatus.NoInternet;
                        else
                            status = AssetBundleStatus.UrlNotFound;

                        result.Invoke(null, (int)status);
                        yield break;
                    }
                    #endregion

                    // An empty body writes nothing and falls through to the file check further
                    // down, which then reports not found.
                    if (www.isDone && string.IsNullOrEmpty(www.error) && www.bytes.Length > 0)
                    {
                        byte[] bytes = www.bytes;
                        try
                        {
                            if (File.Exists(path))
                            {
                                // Truncate empties the existing file first, so a shorter download
                                // leaves no old bytes at the end.
                                using (FileStream stream = File.Open(path, FileMode.Truncate))
                                {
                                    stream.Write(bytes, 0, bytes.Length);
                                    stream.Close();
                                    UILogView.Log("[DoGetContent] OverrideDone: " + fileName + "\n" + path);
                                }
                            }
                            else
                            {
                                using (FileStream stream = System.IO.File.Create(path))
                                {
                                    stream.Write(bytes, 0, bytes.Length);
                                    stream.Close();
                                    UILogView.Log("[DoGetContent] Create Done: " + fileName + "\n" + path);
                                }
                            }
                        }
                        catch (IOException e)
                        {
                            AnalyticsHelper.LoadContentError(e.Message);
                            // A disk error shows a message box as well as failing the callback, and
                            // the partly written file is removed so the next call downloads again.
                            if (File.Exists(path)) File.Delete(path);
                            status = AssetBundleStatus.CanNotSaveDiskIsFullOrError;
                            GameUIManager.MesBox.Show("Oops...!",
                                string.Format("Sorry, we couldn't save content because the operating system had this error when using the disk: {0}", e.Message));
                            result.Invoke(null, (int)status);
                            yield break;
                        }

                        // Covers a write that finished without leaving a file; status is still
                        // Checking at this point.
                        if (File.Exists(path) == false)
                        {
                            UILogView.Log("Wait: File not Exists: " + fileName);
                            result.Invoke(null, (int)status);
                            yield break;
                        }
                    }
                }
            }
            else
            {
                AnalyticsHelper.LoadContentError("No internet");
                status = AssetBundleStatus.NoInternet;
                result.Invoke(null, (int)status);
                yield break;
            }
        }

        // Reached both after a fresh download and when the file was already cached; in both cases
        // the content is reread from disk rather than taken from the downloaded bytes.
        if (File.Exists(path))
        {

            UILogView.Log("[DoLoadContent] "+ urlSubstring + "\n" +
                "FileName: " + fileName + "\n" + "FileType" + typeof(T));

            string fileUrl = "file://" + path;

            using WWW localWWW = new WWW(fileUrl);
            while (!localWWW.isDone) yield return null;

            if (string.IsNullOrEmpty(localWWW.error) == false)
            {
                AnalyticsHelper.LoadContentError(localWWW.error);
                UILogView.LogError("[DoLoadContent] Error " + fileName + "\n" + localWWW.error);
                status = AssetBundleStatus.AssetNotFound;
                result.Invoke(null, (int)status);
                yield break;
            }

            if (typeof(T) == typeof(AudioClip))
            {
                // Loaded neither as 3D nor streamed; a clip of zero length is treated as a broken
                // file.
                AudioClip audioClip = localWWW.GetAudioClip(false, false);
                if (audioClip.length > 0)
                {
                    UILogView.Log("[DoLoadContent] Done " + fileName + " ");
                    status = AssetBundleStatus.Done;
                    result.Invoke(audioClip, (int)status);
                    AnalyticsHelper.LoadContentDone("AudioClip");
                    yield break;
                }
                else
                {
                    AnalyticsHelper.LoadContentError("Open file");
                    UILogView.LogError("[DoLoadContent] Error Delete " + fileName + " ");
                    // Deleting the unreadable file makes the next call with the same name download
                    // it again.
                    File.Delete(path);

                    status = AssetBundleStatus.AssetNotFound;
                    result.Invoke(null, (int)status);
                    yield break;
                }
            }
            else if (typeof(T) == typeof(byte[]))
            {
                // The raw file bytes are handed on; an empty file counts as broken, is deleted and
                // reported as AssetNull.
                byte[] bytes = localWWW.bytes;
                if (bytes.Length > 0)
                {
                    UILogView.Log("[DoLoadContent] Done " + fileName + " ");
                    status = AssetBundleStatus.Done;
                    result.Invoke(bytes, (int)status);
                    AnalyticsHelper.LoadContentDone("Midi");
                    yield break;
                }
                else
                {
                    AnalyticsHelper.LoadContentError("Open file");
                    UILogView.LogError("[DoLoadContent] Error -> Delete " + fileName + " ");
                    File.Delete(path);

                    status = AssetBundleStatus.AssetNull;
                    result.Invoke(null, (int)status);
                    yield break;
                }
            }
            else
            {
                // Any other type gets Done with a null object, so only the presence of the file is
                // confirmed.
                status = AssetBundleStatus.Done;
                result.Invoke(null, (int)status);
                yield break;
            }
        }
        else
        {
            // Reached when the file is missing and no download was tried, as with an empty URL, or
            // when a download left no file.
            AnalyticsHelper.LoadContentError("Not found");
            UILogView.LogError("[DoLoadContent] NotFound " + fileName + "\n" + status);
            result.Invoke(null, (int)status);
            yield break;
        }
    }

    /// <summary>
    /// Checks only the plain file cache used by DoGetContent, not Unity's bundle cache.
    /// </summary>
    public bool IsCached(string fileName)
    {
        string path = Application.persistentDataPath + "/" + fileName;
        return File.Exists(path);
    }

    /// <summary>
    /// Removing a name that is not cached is harmless, since File.Delete does not throw for a
    /// missing file; other errors are logged, not rethrown.
    /// </summary>
    public void Delete(string fileName)
    {
        string path = Application.persistentDataPath + "/" + fileName;

        try
        {
            File.Delete(path);
        }
        catch (Exception e)
        {
            UILogView.LogError("[AssetBundlesHelper] Delete: Exception: " + e.Message);
        }

    }
    #endregion

    #region AssetBundles

    /// <summary>
    /// Status codes are AssetBundleStatus values as ints: 1 done, 2 no host, 3 other request error,
    /// 4 timeout, 5 name not in bundle, 6 null asset or name; 8 bundle null has no member (bare int).
    /// </summary>
    public void GetAsset<T>(string bundleURL, int version, string assetName, Action<object, int> result, float startProcess = 0f, float endProcess = 1f, bool unloadsAllAssetsInIheBundle = false)
    {
        // Starts the coroutine on this component, so it stops if the object is disabled or
        // destroyed. With the cache ready and an empty assetName, result is called with AssetNull
        // before StartCoroutine returns.
        StartCoroutine(DoGetAsset<T>(bundleURL, version, assetName, result, startProcess, endProcess, unloadsAllAssetsInIheBundle));
    }

    public IEnumerator DoGetAsset<T>(string bundleURL, int version, string assetName, Action<object, int> result, float startProcess = 0f, float endProcess = 1f, bool unloadsAllAssetsInIheBundle = false)
    {
        UILogView.Log("[DoGetAsset] " + bundleURL + " " + version + " " + assetName + " " + typeof(T));

        // Unity's cache must be ready before LoadFromCacheOrDownload is called.
        while (!Caching.ready)
            yield return null;

        if (string.IsNullOrEmpty(assetName))
        {
            UILogView.LogError("[DoGetAsset] Error assetName NULL");
            result.Invoke(null, (int)AssetBundleStatus.AssetNull);
            yield break;
        }

        // URL and version together form the cache key: a cached copy with the same version loads
        // locally, and raising version forces a new download.
        using (WWW www = WWW.LoadFromCacheOrDownload(bundleURL, version))
        {
            #region await process done 
            float elapsedTime = 0f;
            float lastProcess = 0f;
            // Same stall timeout as DoGetContent, but this loop ends as soon as isDone is set,
            // whatever the progress value.
            while (!www.isDone)
            {
                if (lastProcess == www.progress)
                    elapsedTime += Time.deltaTime;
                else
                {
                    elapsedTime = 0f;
                    lastProcess = www.progress;
                }

                if (OnAssetDownloadProgress != null)
                    OnAssetDownloadProgress.Invoke(LocalizationHelper.Key("Downloading"), www.progress, startProcess, endProcess);

                if (elapsedTime >= timeOut)
                {
                    UILogView.LogError("[DoGetAsset] Error time out");
                    result.Invoke(null, (int)AssetBundleStatus.TimeOut);
                    yield break;
                }
                yield return null;
            }

            if (string.IsNullOrEmpty(www.error) == false)
            {
                UILogView.LogError("[DoGetAsset] Error " + www.error);
                if (www.error.Contains("Couldn't resolve host name"))
                    result.Invoke(null, (int)AssetBundleStatus.NoInternet);
                else
                    result.Invoke(null, (int)AssetBundleStatus.UrlNotFound);
                yield break;
            }
            #endregion

            if (www.isDone && www.assetBundle != null)
            {
                AssetBundle assetBundle = www.assetBundle;

                string[] names = assetBundle.GetAllAssetNames();
                // The match uses a substring against lowercased full asset paths, so assetName may
                // be a partial name in any case.
                if (names.Any(x => x.Contains(assetName.ToLowerInvariant())))
                {
                    // The load uses assetName as given; if it yields no object the caller gets
                    // AssetNull.
                    AssetBundleRequest request = assetBundle.LoadAssetAsync<T>(assetName);
                    while (!request.isDone)
                        yield return null;

                    if (request.isDone && request.asset != null)
                    {
                        if (OnAssetDownloadProgress != null)
                            OnAssetDownloadProgress.Invoke("Processing...", 1f, startProcess, endProcess);

                        UILogView.Log("[DoGetAsset] Done " + assetName + " ");
                        result.Invoke(request.asset, (int)AssetBundleStatus.Done);
                    }
                    else
                    {
                        UILogView.LogError("[DoGetAsset] Error " + assetName + " asset NULL");
                        result.Invoke(null, (int)AssetBundleStatus.AssetNull);
                    }

                }
                else
                {
                    UILogView.LogError("[DoGetAsset] Error " + assetName + " not found in AssetBundle");
                    result.Invoke(null, (int)AssetBundleStatus.AssetNotFound);
                }

                // Unload runs after result has been called: false keeps the loaded asset usable by
                // the caller, true destroys it along with every other object loaded from the
                // bundle.
                assetBundle.Unload(unloadsAllAssetsInIheBundle);
            }
            else
            {
                UILogView.LogError("[DoGetAsset] Error assetBundle NULL");
                result.Invoke(null, 8);
            }
        }
    }

    /// <summary>
    /// Asks Unity's bundle cache, not the persistent data folder that IsCached(string) checks.
    /// </summary>
    public bool IsCached(string bundleURL, int version)
    {
        return Caching.IsVersionCached(bundleURL, version);
    }

    public void GetAssetBundle(string bundleURL, int version, Action<AssetBundle, int> result, float startProcess = 0f, float endProcess = 1f)
    {
        StartCoroutine(DoGetAssetBundle(bundleURL, version, result, startProcess, endProcess));
    }

    /// <summary>
    /// Unlike DoGetAsset this raises no progress events and never unloads the bundle; the caller
    /// receives it loaded and must unload it when finished.
    /// </summary>
    public IEnumerator DoGetAssetBundle(string bundleURL, int version, Action<AssetBundle, int> result, float startProcess = 0f, float endProcess = 1f)
    {
        while (!Caching.ready)
            yield return null;

        using (WWW www = WWW.LoadFromCacheOrDownload(bundleURL, version))
        {
            #region await process done 
            float elapsedTime = 0f;
            float lastProcess = 0f;
            while (!www.isDone)
            {
                if (lastProcess == www.progress)
                    elapsedTime += Time.deltaTime;
                else
                {
                    elapsedTime = 0f;
                    lastProcess = www.progress;
                }

                if (elapsedTime >= timeOut)
                {
                    UILogView.LogError("[DoGetAsset] Error time out");
                    result.Invoke(null, (int)AssetBundleStatus.TimeOut);
                    yield break;
                }
                yield return null;
            }

            if (string.IsNullOrEmpty(www.error) == false)
            {
                UILogView.LogError("[DoGetAssetBundle] Error " + www.error);
                if (www.error.Contains("Couldn't resolve host name"))
                    result.Invoke(null, (int)AssetBundleStatus.NoInternet);
                else
                    result.Invoke(null, (int)AssetBundleStatus.UrlNotFound);
                yield break;
            }
            #endregion

            if (www.isDone && www.assetBundle != null)
            {
                UILogView.Log("[DoGetAssetBundle] Done ");
                result.Invoke(www.assetBundle, (int)AssetBundleStatus.Done);
            }
            else
            {
                UILogView.LogError("[DoGetAssetBundle] Error  assetBundle NULL");
                result.Invoke(null, 8);
            }
        }
    }
    #endregion

}
