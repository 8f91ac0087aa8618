/*
 * Serializable resource and count pair exposed read-only, plus an unread recipe flag.
 */
using System;
using UnityEngine;

[Serializable]
public class SerializedResourceStack
{
    [SerializeField]
    private ResourceInfo _info;
    public ResourceInfo info => _info;

    [SerializeField]
    private int _count;
    public int count => _count;

    public bool addAsRecipeComponents;
}
