using System.IO;
using UnityEngine;

/// <summary>
/// Keeps user data as JSON files, one per key, under Application.persistentDataPath
/// (key "UserData" is the file UserData.json).
/// </summary>
public static class StorageHelper
{
    static string PathOf(string key)
    {
        return Path.Combine(Application.persistentDataPath, key + ".json");
    }

    public static void SaveData(string key, object data)
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(PathOf(key), JsonUtility.ToJson(data));
    }

    /// <summary>
    /// Null when nothing was saved under the key.
    /// </summary>
    public static T LoadData<T>(string key) where T : class
    {
        string path = PathOf(key);
        return File.Exists(path) ? JsonUtility.FromJson<T>(File.ReadAllText(path)) : null;
    }

    public static void DeleteData(string key)
    {
        File.Delete(PathOf(key));
    }
}
