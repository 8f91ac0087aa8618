using System;
using UnityEngine;

/*
	Platform.cs
	Global class that controls access to the one instance of a platform manager class that's been created.
	Object is created/accessed via Platform.mgr and wraps the platform-dependent APIs.
*/

public class GenericPlatform : PlatformMgr {
	public LobbyConnector CreateLobbyConnector() { return null; }
	public void Update() { }

	public bool IsClientValid() { return false; }
	/// <summary>
	/// Returns a default id whose Steam id is the default value.
	/// </summary>
	public PlatformUserId LocalPlayerId() { return new PlatformUserId(); }
	public string ClientIdToString() { return ""; }
	public PlatformUserId ClientIdFromString(string s) { return new PlatformUserId(); }

	public bool SendFile(string saveString, PlatformUserId target) { return false; }
	public void OpenWebOverlay(string url) { }

	public void SetAchievement(string id) {
		Debug.Log("Achievement: " + id);
	}
	public void SetPartialAchievement(string id, int amount, int target) {
		Debug.Log("Achievement update: " + id +  " " + amount + "/" + target);
	}
	
	public bool InitWouldBlock() { return false; }
	public void FinishInit() { }

	/// <summary>
	/// Multiplayer is always permitted here, so callers never wait on a prompt.
	/// </summary>
	public bool HasMultiplayerPermission() { return true; }
	public void AskForMultiplayerPermission() { }
}

public static class Platform
{
	/// <summary>
	/// Values are single bits starting at bit 1, so platforms can be combined as a mask; None is
	/// the empty mask.
	/// </summary>
	[System.Flags]
	public enum PlatformEnum {
		None = 0,
		Steam = (1 << 1),
		MSPC =  (1 << 2),
		XboxOne =  (1 << 3),
		XboxSeries =  (1 << 4)
	}
	
	public static PlatformMgr mgr { get; private set; } = null;
	public static CloudSaveMgr cloudSaves;
    
	// These constants are retained for the purpose of compiling and potentially testing/encouraging other platforms
	// Many console platforms fundamentally do NOT build with Steamworks.NET installed, and these are left as reference to prevent what would be massive refactors
    public const bool isSteam = true;
    public const bool isMicrosoft = false;
    public const bool isPC = true;
    public const bool isXbox = false;
    
    public const bool isXboxOne = false;
    public const bool isXboxOneOriginal = false;
    public const bool isXboxOneS = false;
    public const bool isXboxOneX = false;

    public const bool isXboxSeries = false;
    public const bool isXboxSeriesS = false;
    public const bool isXboxSeriesX = false;
    
    public const uint STEAM_APP_ID = 1457320;
    public const uint STEAM_FULL_VERSION_APP_ID = 1457320;

    /// <summary>
    /// Safe to call more than once; an existing manager is kept. The generic fallback applies only
    /// if creating the Steam manager yields null.
    /// </summary>
    public static void Init() {
	    if (mgr == null) {
		    mgr = new SteamPlatform(STEAM_APP_ID);
	    }

	    if (mgr == null) {
		    mgr = new GenericPlatform();
	    }
	    
	    // FinishInit runs on every call, including repeat calls.
	    mgr.FinishInit();
    }

	// Init functions which have to be invoked before any other platform API functions
    public static void PreInit() {
    
    }
	
	public static PlatformEnum CurrentPlatform() {
	    return PlatformEnum.Steam;
    }
}
