using Host;

// Where every test boots the game.
public static class TestStart
{
	public static void Boot(string data)
	{
		// Without a platform client the game quits at launch (SteamPlatform, its own check, kept); the tests begin behind
		// that check by this call alone: the game's GenericPlatform in place before Platform.Init would make the Steam one.
		if (Platform.mgr == null) typeof(Platform).GetProperty("mgr").GetSetMethod(true).Invoke(null, new object[] { new GenericPlatform() });
		Game.Boot(data);
	}
}
