/*
 * Network action that updates the main receiver's signal queue. The host applies the change itself
 * through ProcessOnClient, relays it, and always reports success.
 */
using Mirror;
using NaughtyAttributes;
using System;
using UnityEngine;

[System.Serializable]
public class MainReceiverAction : NetworkAction
{
    public MainReceiverInfo info;
    public MainReceiverAction() : base(NetworkActionType.MainReceiver) { }
    public override NetworkActionInfo GetInfo() => info;

    public override bool ProcessOnHost(NetworkConnectionToClient sender)
    {
        info.ProcessOnClient();
        NetworkMessageRelay.instance.SendMainReceiverMessage(info);

        return true;
    }
}
