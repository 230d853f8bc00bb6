// Engine stand-in: WWW (real downloads over http(s) and file:// on a background thread), AssetBundle/Caching
// (no bundle format: a download never yields a bundle), ScreenCapture (writes a blank PNG).
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        public string url { get; }
        volatile bool done;
        volatile float prog;
        byte[] data = new byte[0];
        string err;
        volatile bool disposed;
        HttpWebRequest request;

        public WWW(string url)
        {
            this.url = url;
            new Thread(Fetch) { IsBackground = true, Name = "WWW" }.Start();
        }

        /// <summary>
        /// The version is ignored and nothing is cached, while Unity keeps such a download in its
        /// cache under that version.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);

        void Fetch()
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    var path = uri.LocalPath;
                    if (!File.Exists(path)) throw new IOException("Couldn't open file " + path);
                    data = File.ReadAllBytes(path);
                }
                else
                {
                    request = (HttpWebRequest)WebRequest.Create(uri);
                    request.Timeout = 30000;
                    using (var resp = (HttpWebResponse)request.GetResponse())
                    using (var s = resp.GetResponseStream())
                    {
                        var ms = new MemoryStream();
                        var buf = new byte[65536];
                        long total = resp.ContentLength;
                        int n;
                        while (!disposed && (n = s.Read(buf, 0, buf.Length)) > 0)
                        {
                            ms.Write(buf, 0, n);
                            if (total > 0) prog = Math.Min(0.99f, (float)ms.Length / total);
                        }
                        data = ms.ToArray();
                    }
                }
            }
            catch (WebException e)
            {
                var r = e.Response as HttpWebResponse;
                err = e.Status == WebExceptionStatus.NameResolutionFailure ? "Couldn't resolve host name"
                    : r != null ? (int)r.StatusCode + " " + r.StatusDescription : e.Message;
                data = new byte[0];
            }
            catch (Exception e) { err = e.Message; data = new byte[0]; }
            prog = 1f;
            done = true;
        }

        public bool isDone => done;
        public float progress => prog;
        public string error => done ? err : null;
        public byte[] bytes => done ? data : new byte[0];

        /// <summary>The downloaded bytes as a clip named after the URL's file (WAV or MP3 data; other data gives length 0).</summary>
        public AudioClip GetAudioClip(bool threeD = false, bool stream = false) =>
            AudioClip.FromBytes(Path.GetFileNameWithoutExtension(new Uri(url).LocalPath), bytes);

        /// <summary>No asset bundle format is read here.</summary>
        public AssetBundle assetBundle => null;

        public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "").Replace("%20", "+");

        public void Dispose() { disposed = true; try { if (!done) request?.Abort(); } catch { } }
    }

    public class AssetBundle : Object
    {
        public string[] GetAllAssetNames() => new string[0];
        /// <summary>
        /// This always gives a finished request whose asset is null, whatever the name or type.
        /// </summary>
        public AssetBundleRequest LoadAssetAsync<T>(string name) => new AssetBundleRequest();
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public class AssetBundleRequest
    {
        public bool isDone => true;
        public Object asset => null;
    }

    public static class Caching
    {
        public static bool ready => true;
        /// <summary>
        /// This is always false, even right after a download, since nothing is ever cached here.
        /// </summary>
        public static bool IsVersionCached(string url, int version) => false;
    }

    public static class ScreenCapture
    {
        // A valid 1x1 white RGBA PNG.
        static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGP4DwQACfsD/fteaysAAAAASUVORK5CYII=");

        /// <summary>Writes a blank PNG; a relative path goes under persistentDataPath (as on the device).</summary>
        public static void CaptureScreenshot(string filename, int superSize = 0)
        {
            // superSize is ignored and the fixed image is written at once, while Unity writes the
            // rendered screen at the end of the frame.
            var path = Path.IsPathRooted(filename) ? filename : Path.Combine(Application.persistentDataPath, filename);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, BlankPng);
            Debug.Log("[ScreenCapture] " + path);
        }
    }
}
