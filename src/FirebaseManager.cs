using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The loading calls GameUIManager makes, path first, passed on to FirebaseHelper's database reads.
/// </summary>
public class FirebaseManager
{
    public static readonly FirebaseManager instance = new FirebaseManager();

    public IEnumerator DoLoadGameConfig(string path, Action<GameConfig, FirebaseStatus> result)
    {
        return FirebaseHelper.GetGameConfig(result, path);
    }

    /// <summary>
    /// T is the track list type the caller names (List&lt;Track&gt;).
    /// </summary>
    public IEnumerator DoLoadTracks<T>(string path, Action<T, FirebaseStatus> result) where T : class
    {
        return FirebaseHelper.GetGameContents((tracks, status) => result(tracks as T, status), path);
    }
}
