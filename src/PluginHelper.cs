/*
 * Shared Android helpers: a cached handle to Unity's current activity, and a check that a native
 * class answers Validate.
 */
using System;
using UnityEngine;

public class PluginHelper : MonoBehaviour
{
    static string TAG = "[PluginHelper] ";

    public static string bundle { get { return Application.identifier; } }


    private static AndroidJavaObject activity;

    public static AndroidJavaObject Activity
    {
        get
        {
            // Looked up once from UnityPlayer.currentActivity and then reused.
            if (activity == null)
            {
                var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            }

            return activity;
        }
    }

    /// <summary>
    /// True only on Android when the class's static Validate returns a non-empty string. An empty
    /// result or an exception, such as a missing class, is logged and yields false.
    /// </summary>
    public static bool Validate(string className)
    {
        if (Application.platform == RuntimePlatform.Android && Activity != null)
        {
            try
            {
                var ajc = new AndroidJavaClass(className);
                var validate = ajc.CallStatic<string>("Validate");
                if (!string.IsNullOrEmpty(validate))
                    return true;
                else
                    UILogView.Log("[PluginHelper] " + validate);

            }
            catch (Exception e)
            {
                UILogView.LogError("[PluginHelper] Validate " + e.Message);
            }
        }
        return false;
    }
}
