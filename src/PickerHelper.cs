/*
 * Android bridge to a native file picker class. Ajc creates the Java class handle only after
 * PluginHelper.Validate succeeds, and retries on later accesses while the handle is null. Awake
 * gives the native side the literal object name PickerHelper and the two handler method names.
 * OnPickerComplete and OnPickerFailure raise the matching event and log the data. On other
 * platforms every call does nothing.
 */
using UnityEngine;

public class PickerHelper : MonoBehaviour
{
    static string TAG = "[PickerHelper] ";

    public static string javaClass = "com.melderia.helper.Picker";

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

    public delegate void OnPickerDelegate(string data);

    public static PickerHelper instance;

    public event OnPickerDelegate PickeCompleted;

    public event OnPickerDelegate PickerFailed;

    void Awake()
    {
        instance = this;
        SetListener();
    }


    /// <summary>
    /// Uses a fixed title and the audio file type; copyToLocal is passed straight through.
    /// </summary>
    public void PickFile(bool copyToLocal)
    {
        PickerHelper.PickFile("Demo UI", "audio", copyToLocal);
    }

    /// <summary>
    /// Sets the listener.
    /// </summary>
    private void SetListener()
    {
        if (Application.platform == RuntimePlatform.Android && Ajc != null)
        {
            Ajc.CallStatic("SetCallbackObject", "PickerHelper");
            Ajc.CallStatic("SetCallbackMethodSuccess", "OnPickerComplete");
            Ajc.CallStatic("SetCallbackMethodFailure", "OnPickerFailure");
        }
    }

    public static void PickFile(string title, string fileType, bool copyToLocal = true, string fileNameCopyToLocal = "")
    {
        if (Application.platform == RuntimePlatform.Android && Ajc != null)
        {
            Ajc.CallStatic("Show", PluginHelper.Activity, title, fileType, copyToLocal,fileNameCopyToLocal);
           
        }
    }



    void OnPickerComplete(string data)
    {
        // Subscribers are optional; the data is logged either way.
        if (PickeCompleted != null)
            PickeCompleted(data);
        
        UILogView.Log("[PluginHelper] " + data);
    }

    void OnPickerFailure(string data)
    {
        if (PickerFailed != null)
            PickerFailed(data);
        
        UILogView.Log("[PluginHelper] " + data);
    }

}
