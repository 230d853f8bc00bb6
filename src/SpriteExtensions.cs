/*
 * Extension helpers that change one part of the colour of a renderer, material or TextMesh, or a
 * sprite's height. Each reads the struct, edits it and writes it back.
 */
using UnityEngine;

public static class SpriteExtensions  {
    public static Color GetColor(this SpriteRenderer sprite)
    {
        return sprite.color;
    }

    public static void SetColor(this SpriteRenderer sprite, Color color)
    {
        sprite.color = color;
    }

    public static void SetColor(this SpriteRenderer sprite, float r, float g, float b)
    {
        var c = sprite.color;
        c.r = r;
        c.g = g;
        c.b = b;
        sprite.color = c;
    }

    /// <summary>
    /// Takes channels from 0 to 255: 255, 128, 0 becomes 1, about 0.502, 0. Integer literals pick
    /// this overload, so SetColor(1, 0, 0) gives a red of 1/255, not 1.
    /// </summary>
    public static void SetColor(this SpriteRenderer sprite, int r, int g, int b)
    {
        var c = sprite.color;
        c.r = r / 255f;
        c.g = g / 255f;
        c.b = b / 255f;
        sprite.color = c;
    }

    public static void SetAlpha(this SpriteRenderer sprite, float a)
    {
        var c = sprite.color;
        c.a = a;
        sprite.color = c;
    }

    public static void SetAlpha(this Material mat, float a)
    {
        var c = mat.color;
        c.a = a;
        mat.color = c;
    }
    public static void SetColor(this TextMesh text, Color color)
    {
        text.color = color;
    }

    public static void SetAlpha(this TextMesh text, float a)
    {
        var c = text.color;
        c.a = a;
        text.color = c;
    }

    /// <summary>
    /// Changes only the height of size, which affects sprites in sliced or tiled draw mode.
    /// </summary>
    public static void SetSizeY(this SpriteRenderer sprite, float y)
    {
        var s = sprite.size;
        s.y = y;
        sprite.size = s;
    }
}
