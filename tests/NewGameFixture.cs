using System;
using System.IO;
using Host;

// One new game for a test class: the start's builders, the main menu's New Game, then the player's part on the game's objects.
public class NewGameFixture : IDisposable
{
	public readonly string data = Path.Combine(Path.GetTempPath(), "game-tests-" + Path.GetRandomFileName());
	public readonly bool running;

	public NewGameFixture()
	{
		TestStart.Boot(data);
		running = Game.NewGame();
	}

	public void Dispose()
	{
		Game.Shutdown();
		try { Directory.Delete(data, true); } catch (IOException) { }
	}
}
