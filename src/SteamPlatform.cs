/*
 * Implements PlatformMgr on Steam. The constructor starts the Steam client and quits the
 * application when none is available. SendFile splits a save string into chunks, each prefixed
 * with "index/count" and a newline, and sends them to one user over P2P. A failed chunk is retried
 * from the same index after a short delay on a coroutine. Update reads every waiting P2P packet
 * and hands it to a parser that checks that header and passes the chunk to FlowManager. Identifier
 * conversion, achievements and the web overlay are thin wrappers around Steamworks calls.
 */
using Steamworks;
using System;
using System.Collections;
using System.Text;
using UnityEngine;

public class SteamPlatform : PlatformMgr
{
    /// <summary>
    /// Exceptions from Init are only logged; the validity check below then decides whether to quit.
    /// </summary>
    public SteamPlatform(uint appId)
    {
        if (!SteamClient.IsValid)
        {
            try
            {
                SteamClient.Init(appId);
                Debug.Log("Connecting to Steam via Platform");
            }
            catch (Exception e)
            {
                Debug.Log("Exception connecting to Steam! Steam closed? " + e);
            }
        }

        // RestartAppIfNecessary returns true when Steam must relaunch the game itself, so the
        // running copy quits in that case too.
        if (SteamClient.RestartAppIfNecessary(appId) || !SteamClient.IsValid)
        {
            Debug.LogError("Quitting application because no Steam client found!");
            Application.Quit();
            return;
        }
    }

    public LobbyConnector CreateLobbyConnector()
    {
        return new SteamLobbyConnector();
    }

    public void Update()
    {
        if (SteamClient.IsValid)
        {
            // Drains every packet available on each call, not just one.
            while (SteamNetworking.IsP2PPacketAvailable())
            {
                var packet = SteamNetworking.ReadP2PPacket();
                if (packet.HasValue)
                {
                    HandleMessageFromSteam(packet.Value.SteamId, packet.Value.Data);
                }
            }
        }
    }

    public bool IsClientValid()
    {
        return SteamClient.IsValid;
    }

    public string ClientIdToString()
    {
        if (SteamClient.IsValid)
        {
            // The "steam" prefix is what ClientIdFromString strips; for example id 42 becomes
            // "steam42".
            return "steam" + SteamClient.SteamId.ToString();
        }

        return "";
    }

    public PlatformUserId ClientIdFromString(string s)
    {
        SteamId steamId = default(SteamId);
        if (s.StartsWith("steam"))
        {
            // A string without the prefix keeps the default id; digits that do not parse make
            // ulong.Parse throw.
            steamId = ulong.Parse(s.Substring("steam".Length));
        }

        return new PlatformUserId(steamId);
    }

    public PlatformUserId LocalPlayerId()
    {
        SteamId steamId = default(SteamId);

        if (SteamClient.IsValid)
        {
            steamId = SteamClient.SteamId;
        }
        
        return new PlatformUserId(steamId);
    }

    /// <summary>
    /// For "2/5\nDATA" the slash is at 1 and the newline at 3, giving index "2", count "5" and
    /// payload "DATA".
    /// </summary>
    private void HandleMessageFromSteam(SteamId sender, byte[] data)
    {
        string saveString = Encoding.UTF8.GetString(data);

        Debug.Log("Received platform message of length " + data.Length);

        int slashIndex = saveString.IndexOf('/');
        int charIndex = saveString.IndexOf('\n');
        // Rejects a missing slash, a missing newline (IndexOf returns -1), or a newline before the
        // slash.
        if (slashIndex < 0 || charIndex <= slashIndex)
        {
            Debug.Log("Failed to parse platform message header");
            return;
        }

        string saveData = saveString.Substring(charIndex + 1);
        string index = saveString.Substring(0, slashIndex).Trim();
        string numMessages = saveString.Substring(slashIndex + 1, charIndex - (slashIndex + 1)).Trim();

        Debug.Log($"index: {index} messages: {numMessages}");

        int intIndex;
        if (int.TryParse(index, out intIndex))
        {
            int intMessages;
            if (int.TryParse(numMessages, out intMessages))
            {
                // The index is zero-based, so with 5 messages only 0 to 4 are accepted.
                if (intIndex < 0 || intIndex >= intMessages)
                {
                    Debug.Log($"Message index out of range: {intIndex}/{intMessages}");
                    return;
                }

                bool complete = FlowManager.instance.LoadInitialSaveDataFromServer(saveData, intIndex, intMessages);

                // When FlowManager reports the data complete, the P2P session with the sender is
                // closed.
                if (complete)
                {
                    SteamNetworking.CloseP2PSessionWithUser(sender);
                }
            }
            else
            {
                Debug.Log($"Failed to parse num messages: \"{numMessages}\"");
            }
        }
        else
        {
            Debug.Log($"Failed to parse index: \"{index}\"");
        }
    }

    public bool SendFile(string saveString, PlatformUserId target)
    {
        const int MAX_MESSAGE_LENGTH = 800000;

        if (SteamClient.IsValid)
        {
            // The chunk count from WELVEREL_Utils decides how many headers are sent, so the
            // receiver's count matches it.
            int numMessages = WELVEREL_Utils.GetNumberOfChunks(saveString, MAX_MESSAGE_LENGTH);

            bool success = true;

            Debug.Log(string.Format("Sending initial save over steam in {0} parts", numMessages));

            // Sends from chunk 0; any chunk that fails is retried later on a coroutine, so the
            // return value reflects only that a Steam client was present.
            SendRemainingData(saveString, MAX_MESSAGE_LENGTH, 0, numMessages, target);

            return success;
        }

        return false;
    }

    private bool SendPartialData(string saveString, int MAX_MESSAGE_LENGTH, int i, int numMessages, PlatformUserId target)
    {
        string partial = WELVEREL_Utils.GetChunk(saveString, MAX_MESSAGE_LENGTH, i);

        Debug.Log($"Sending save state #{i + 1}/{numMessages}");

        // The header is what HandleMessageFromSteam parses: zero-based index, a slash, the total
        // count and a newline.
        partial = i + "/" + numMessages + "\n" + partial;

        var msg = Encoding.UTF8.GetBytes(partial);
        bool result = SteamNetworking.SendP2PPacket(target.steamId, msg, msg.Length);

        Debug.Log($"Sent {msg.Length} bytes successfully ({i + 1}/{numMessages})? {result} ");

        return result;
    }

    /// <summary>
    /// Waits in unscaled time so the retry still runs when the game's time scale is 0.
    /// </summary>
    public IEnumerator SendOnDelay(float sec, string saveString, int MAX_MESSAGE_LENGTH, int i, int numMessages, PlatformUserId target)
    {
        Debug.Log("Delaying before attempting resend of save data");
        yield return new WaitForSecondsRealtime(sec);
        Debug.Log("Attempting resend of save data");

        SendRemainingData(saveString, MAX_MESSAGE_LENGTH, i, numMessages, target);
    }

    private void SendRemainingData(string saveString, int MAX_MESSAGE_LENGTH, int i, int numMessages, PlatformUserId target)
    {
        // Stops at the first failed chunk and schedules a retry from that same index; for example
        // with 3 chunks, if chunk 1 fails, chunk 0 stays sent and chunks 1 and 2 follow after 0.5
        // s. Each further failure waits again.
        for (; i < numMessages; i++)
        {
            if (!SendPartialData(saveString, MAX_MESSAGE_LENGTH, i, numMessages, target))
            {
                // The coroutine runs on NetworkConnector.instance because this class is not a
                // MonoBehaviour.
                NetworkConnector.instance.StartCoroutine(SendOnDelay(0.5f, saveString, MAX_MESSAGE_LENGTH, i, numMessages, target));

                return;
            }
        }
    }

    public void OpenWebOverlay(string url)
    {
        if (SteamClient.IsValid)
        {
            SteamFriends.OpenWebOverlay(url);
        }
        else
        {
            Debug.LogError("No valid steam client found");
        }
    }

    public void SetAchievement(string id)
    {
        Debug.Log("Steam achievement unlocked: " + id);
        // Triggers the achievement with the given id.
        var achievement = new Steamworks.Data.Achievement(id);
        achievement.Trigger();
    }

    public void SetPartialAchievement(string id, int amount, int target)
    {
        Debug.Log("Steam Achievement update: " + id + " " + amount + "/" + target);
        // Asks Steam to show progress toward an achievement, for example 3 of 10.
        SteamUserStats.IndicateAchievementProgress(id, amount, target);
    }

    /// <summary>
    /// Steam setup finishes in the constructor, so init never blocks, FinishInit has nothing to do,
    /// and multiplayer permission is always reported as granted.
    /// </summary>
    public bool InitWouldBlock() { return false; }
    public void FinishInit() { }

    public bool HasMultiplayerPermission() { return true; }
    public void AskForMultiplayerPermission() { }
}
