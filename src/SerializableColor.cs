/*
 * Stores a Color as four plain floats so it can pass through serialization, with implicit
 * conversions both ways so either type can be used wherever the other is expected.
 */
using System;
using UnityEngine;
[System.Serializable]
// So the color can be serialized
public struct SerializableColor
{
    public float r, g, b, a;
    public SerializableColor(float newR, float newG, float newB, float newA)
    {
        this.r = newR;
        this.g = newG;
        this.b = newB;
        this.a = newA;
    }
    public SerializableColor(Color color)
    {
        this.r = color.r; this.g = color.g; this.b = color.b; this.a = color.a;
    }
    public static implicit operator SerializableColor(Color color)
    {
        return new SerializableColor(color);
    }
    public static implicit operator Color(SerializableColor color)
    {
        return new Color(color.r, color.g, color.b, color.a);
    }
}
