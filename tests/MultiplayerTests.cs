using System;
using System.IO;
using System.Linq;
using Host;
using Mirror;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class MultiplayerFixture : IDisposable
{
	public readonly string data = Path.Combine(Path.GetTempPath(), "game-mp-" + Path.GetRandomFileName());
	public readonly bool running;

	public MultiplayerFixture()
	{
		Game.Boot(data);
		running = Game.NewGame(1500);
		if (!running && LoadingUI.instance != null) // TEMP until the start ends the cinematic
		{
			var f = typeof(LoadingUI).GetField("currentCinematicState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			f.SetValue(LoadingUI.instance, Enum.Parse(f.FieldType, "ExitingFadeIn"));
			running = Game.RunUntil(() => Game.InGame, 1500);
		}
	}

	public void Dispose()
	{
		Game.Shutdown();
		try { Directory.Delete(data, true); } catch (IOException) { }
	}
}

public class MultiplayerTests : IClassFixture<MultiplayerFixture>
{
	readonly MultiplayerFixture game;
	readonly ITestOutputHelper output;
	public MultiplayerTests(MultiplayerFixture f, ITestOutputHelper o) { game = f; output = o; }

	[Fact]
	public void Explore()
	{
		output.WriteLine(Game.State());
		Assert.True(game.running);
		output.WriteLine("server " + NetworkServer.active + " client " + NetworkClient.active + " players " + string.Join(",", GameState.instance.allPlayers.Keys));
		output.WriteLine("local " + Player.instance.networkedPlayer);
	}
}
