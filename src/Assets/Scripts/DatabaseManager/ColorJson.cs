/*
 * Converts between Unity's Color and a serializable r, g, b record. Alpha is dropped on the way
 * out and comes back as 1.
 */
using System;
using UnityEngine;

[Serializable]
public class ColorJson
{
    public float r;
    public float g;
    public float b;

    public static Color returnColor(ColorJson color)
    {
        return new Color(color.r, color.g, color.b);
    }

    public static ColorJson returnColorJson(Color color)
    {
        return new ColorJson { r = color.r, g = color.g, b = color.b };
    }
}
