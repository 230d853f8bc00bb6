/*
 * Android bridge to a native utility class, created lazily once PluginHelper.Validate passes.
 */
using UnityEngine;

public class UtilsHelper : MonoBehaviour
{


    static string TAG = "[UtilsHelper] ";

    public static string javaClass = "com.melderia.helper.Utils";

    private static AndroidJavaClass ajc;

    public static AndroidJavaClass Ajc
    {
        get
        {
            if (ajc == null && PluginHelper.Validate(javaClass))
            {
                ajc = new AndroidJavaClass(javaClass);
            }

            return ajc;
        }
    }

    /// <summary>
    /// Passes the current activity and the three strings to the native ShareText. Does nothing off
    /// Android or if validation failed.
    /// </summary>
    public static void ShareText(string name, string title, string message)
    {
        if (Application.platform == RuntimePlatform.Android && Ajc != null)
        {
            Ajc.CallStatic("ShareText", PluginHelper.Activity, name, title, message);
        }
    }
}
