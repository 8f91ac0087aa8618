/*
 * Base payload for an action: the tick, the originating action id, the sender's display name and
 * the type, applied on each peer through ProcessOnClient.
 */
using System;

[Serializable]
public abstract class NetworkActionInfo
{
    public int tick;
    public string actionID;
    public string senderDisplayNameRichText;
    public NetworkAction.NetworkActionType actionType;

    public abstract void ProcessOnClient();
    public void SerializeForClient(long tickReceived)
    {
    }

}
