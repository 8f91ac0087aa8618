/*
 * Declares the platform operations a backend must provide, and adds default methods that forward
 * achievement calls only when the current save has no custom game settings.
 */
using UnityEngine;

/*
	PlatformMgr.cs
	Interface for cross-platform dependent operations, like user IDs, and achievements to use.
*/

public interface PlatformMgr
{
    bool InitWouldBlock();
    void FinishInit();
    
	LobbyConnector CreateLobbyConnector();
	
	void Update();
    
	bool IsClientValid();
	
	PlatformUserId LocalPlayerId();
	string ClientIdToString();
	PlatformUserId ClientIdFromString(string s);
	bool SendFile(string saveString, PlatformUserId target);

	void OpenWebOverlay(string url);

	/// <summary>
	/// False whenever the save uses custom game settings, so such games earn no achievements.
	/// </summary>
	bool CanUseAchievements {
		get {
			if (SaveState.instance.HasCustomGameSettings)
				return false;
			return true;
		}
	}
	
	/// <summary>
	/// The return value tells callers whether the achievement was forwarded or blocked.
	/// </summary>
	bool TrySetAchievement(string id) {
		if (CanUseAchievements) {
			SetAchievement(id);
			return true;
		}
		return false;
	}
	
	bool TrySetPartialAchievement(string id, int amount, int target) {
		if (CanUseAchievements) {
			SetPartialAchievement(id, amount, target);
			return true;
		}
		return false;
	}
	
	void SetAchievement(string id);
	void SetPartialAchievement(string id, int amount, int target);

	bool HasMultiplayerPermission();
	void AskForMultiplayerPermission();
}
