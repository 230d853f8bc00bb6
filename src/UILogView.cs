using UnityEngine;

/// <summary>
/// The game's log. Messages go to the engine log, which is the console here; showInView (false
/// for routine detail) asks for the on-screen view too, and the console is that view. isDebugMode
/// turns on debug behaviours (unpublished tracks, speed slider, A/B notices).
/// </summary>
public static class UILogView
{
    public static bool isDebugMode = false;

    public static void Log(string message, bool showInView = true)
    {
        Debug.Log(message);
    }

    public static void LogError(string message)
    {
        Debug.LogError(message);
    }
}
