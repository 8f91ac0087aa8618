/*
 * Wraps a Steam user ID as the platform-neutral player identifier.
 */
using Steamworks;

public struct PlatformUserId {
	public SteamId steamId { get; private set; }

	public PlatformUserId(SteamId id) { steamId = id; }
}
