using System.IO;
using Host;
using Xunit;

// Boots the game through the start's own scene builders and plays the main menu's New Game.
public class NewGameTests
{
	[Fact]
	public void NewGameReachesTheRunningState()
	{
		string data = Path.Combine(Path.GetTempPath(), "game-tests-" + Path.GetRandomFileName());
		try
		{
			TestStart.Boot(data);
			Assert.True(Game.WaitForMainMenu(), "main menu");
			Assert.True(Game.NewGame(), "new game running");
			Assert.True(VoxelManager.finishedInit, "world loaded");
			int tick = MachineManager.instance.curTick;
			Game.RunFrames(60);
			Assert.True(MachineManager.instance.curTick > tick, "the simulation ticks");
		}
		finally
		{
			Game.Shutdown();
			try { Directory.Delete(data, true); } catch (IOException) { }
		}
	}
}
