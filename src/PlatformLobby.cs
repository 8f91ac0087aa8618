/*
 * Wraps a Steam lobby so callers can compare lobbies by ID, read member counts, and check whether
 * the lobby's advertised game version and save format fit ours.
 */
using Steamworks.Data;

public class PlatformLobby {
	public Lobby steamLobby;

	public bool Matches(PlatformLobby other) {
		return other != null && other.steamLobby.Id == steamLobby.Id;
	}

	public int MemberCount => steamLobby.MemberCount;
	public int MaxMembers => steamLobby.MaxMembers;

	public bool VersionMatches(string version, string saveFormat) {
		string ourVersion = steamLobby.GetData("gameVersion");
		string ourSaveFormat = steamLobby.GetData("saveFormat");
		// A lobby that publishes no version or save format is treated as compatible.
		if (string.IsNullOrEmpty(ourVersion) || string.IsNullOrEmpty(ourSaveFormat))
			return true;
		
		if (!saveFormat.Equals(ourSaveFormat))
			return false;
		
		// Any two versions containing "Dev" match, even when the strings differ.
		return (ourVersion.Equals(version) || (ourVersion.Contains("Dev") && version.Contains("Dev")));
	}

	public PlatformLobby(Lobby l) { steamLobby = l; }
}
