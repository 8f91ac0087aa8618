/*
 * Holds a Quaternion as four floats for serialization, with implicit conversions both ways.
 * Components are copied as they are, with no normalization, so a round trip returns the same x, y,
 * z and w values.
 */
using System;
using UnityEngine;
[System.Serializable]
public struct SerializableQuaternion
{
    public float x, y, z, w;
    public SerializableQuaternion(float newX, float newY, float newZ, float newW)
    {
        this.x = newX;
        this.y = newY;
        this.z = newZ;
        this.w = newW;
    }
    public SerializableQuaternion(Quaternion quat)
    {
        this.x = quat.x;
        this.y = quat.y;
        this.z = quat.z;
        this.w = quat.w;
    }
    public static implicit operator SerializableQuaternion(Quaternion quat)
    {
        return new SerializableQuaternion(quat);
    }
    public static implicit operator Quaternion(SerializableQuaternion serializedQuat)
    {
        return new Quaternion(serializedQuat.x, serializedQuat.y, serializedQuat.z, serializedQuat.w);
    }
}
