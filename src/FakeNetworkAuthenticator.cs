using System;
using Mirror;
using UnityEngine;

/// <summary>
/// Authenticator that trusts the client: once connected the client sends its platform user id
/// string (uid), and the server keeps it as the connection's authenticationData (the player's
/// NetworkID, which keys their save entry), accepts the connection and answers, which accepts the
/// client in turn. A client without a platform id sends one made up for this run.
/// </summary>
public class FakeNetworkAuthenticator : NetworkAuthenticator
{
    public struct AuthRequestMessage : NetworkMessage
    {
        public string uid;
    }

    public struct AuthResponseMessage : NetworkMessage
    {
    }

    private static string _generatedUid;

    public override void OnStartServer()
    {
        NetworkServer.RegisterHandler<AuthRequestMessage>(OnAuthRequestMessage, false);
    }

    public override void OnStartClient()
    {
        NetworkClient.RegisterHandler<AuthResponseMessage>(OnAuthResponseMessage, false);
    }

    /// <summary>
    /// Nothing to do until the client's request arrives.
    /// </summary>
    public override void OnServerAuthenticate(NetworkConnectionToClient conn)
    {
        Debug.Log($"[FakeNetworkAuthenticator] Waiting for the uid of {conn}");
    }

    public override void OnClientAuthenticate()
    {
        NetworkClient.Send(new AuthRequestMessage { uid = GetLocalUid() });
    }

    private void OnAuthRequestMessage(NetworkConnectionToClient conn, AuthRequestMessage msg)
    {
        Debug.Log($"[FakeNetworkAuthenticator] {conn} authenticated as {msg.uid}");
        conn.authenticationData = msg.uid;
        // Accepted before answering, so whatever the client sends once it hears back finds the
        // connection already authenticated.
        ServerAccept(conn);
        conn.Send(new AuthResponseMessage());
    }

    private void OnAuthResponseMessage(AuthResponseMessage msg)
    {
        ClientAccept();
    }

    private static string GetLocalUid()
    {
        string uid = Platform.mgr != null ? Platform.mgr.ClientIdToString() : null;
        if (!string.IsNullOrEmpty(uid))
        {
            return uid;
        }
        if (_generatedUid == null)
        {
            _generatedUid = "local" + Guid.NewGuid().ToString("N");
        }
        return _generatedUid;
    }
}
