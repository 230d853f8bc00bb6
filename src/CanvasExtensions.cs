/*
 * Extension that replaces only the alpha of a UI Text's colour, keeping its RGB.
 */
using UnityEngine;
using UnityEngine.UI;

public static class CanvasExtensions
{
    public static void SetAlpha(this Text text, float a)
    {
        var c = text.color;
        c.a = a;
        text.color = c;
    }
}
