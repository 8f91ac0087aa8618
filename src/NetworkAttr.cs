/*
 * Reads the action and info class pair attached to each NetworkActionType member. ForValue finds
 * the enum field by its name, GetAttr pulls the NetworkAttr off that field, and the two extension
 * methods return its Action or Info type.
 */
using System;
using System.Reflection;
using UnityEngine;

public class NetworkAttr : Attribute
{
    /// <summary>
    /// Internal, so only this assembly can build the mapping.
    /// </summary>
    internal NetworkAttr(Type action, Type info)
    {
        this.Action = action;
        this.Info = info;
    }

    public Type Action { get; private set; }
    public Type Info { get; private set; }
}

public static class NetworkAttrHelper
{
    public static Type GetInfoType(this NetworkAction.NetworkActionType t)
    {
        return GetAttr(t).Info;
    }
    public static Type GetActionType(this NetworkAction.NetworkActionType t)
    {
        return GetAttr(t).Action;
    }

    private static NetworkAttr GetAttr(NetworkAction.NetworkActionType t)
    {
        // Yields null for a member without the attribute, which makes the callers' .Info or
        // .Action throw.
        return (NetworkAttr)Attribute.GetCustomAttribute(ForValue(t), typeof(NetworkAttr));
    }

    private static MemberInfo ForValue(NetworkAction.NetworkActionType t)
    {
        // For a numeric value with no named member, Enum.GetName returns null and GetField then
        // throws.
        return typeof(NetworkAction.NetworkActionType).GetField(Enum.GetName(typeof(NetworkAction.NetworkActionType), t));
    }
}
