using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class PlayerGameFixture : IDisposable
{
	public readonly string data = Path.Combine(Path.GetTempPath(), "game-tests-" + Path.GetRandomFileName());
	public readonly bool running;
	public PlayerGameFixture()
	{
		Game.Boot(data);
		running = Game.NewGame();
	}
	public void Dispose()
	{
		Game.Shutdown();
		try { Directory.Delete(data, true); } catch (IOException) { }
	}
}

public class PlayerTests : IClassFixture<PlayerGameFixture>
{
	readonly PlayerGameFixture game;
	readonly ITestOutputHelper o;
	public PlayerTests(PlayerGameFixture f, ITestOutputHelper o) { game = f; this.o = o; Assert.True(f.running, "new game running"); }

	static void Tick(int frames = 10) { Game.RunFrames(frames); }

	static void Send(NetworkAction a) { NetworkMessageRelay.instance.SendNetworkAction(a); Tick(); }

	[Fact]
	public void PickaxeHitDigsTheVoxelAndGivesOre()
	{
		var p = Player.instance;
		var pick = p.equipment.GetComponentInChildren<Pickaxe>(true);
		ResourceInfo iron = SaveState.GetResInfoFromId(VoxelManager.instance.GetVoxelType(new Vector3Int(10, 19, 10)).oreTypeUniqueId);
		int before = p.inventory.GetResourceCount(iron);
		Vector3Int coord = new Vector3Int(10, 19, 10);
		for (int i = 0; i < 20 && VoxelManager.instance.GetVoxelType(coord) != null; i++)
		{
			var voxel = VoxelManager.instance.GetVoxelType(coord);
			o.WriteLine("hit " + i + " " + voxel + " strength " + pick.strength + " tier " + pick.miningTier);
			Send(new HitVoxelAction { previousMaterial = voxel.uniqueId, info = new HitVoxelInfo { coord = coord, digPower = pick.strength,
				minBreakStrength = VoxelManager.instance.GetAdjustedVoxelHardness(coord, voxel.minBreakStrength) } });
		}
		o.WriteLine("after " + VoxelManager.instance.GetVoxelType(coord) + " iron " + p.inventory.GetResourceCount(iron) + " was " + before);
		Assert.Null(VoxelManager.instance.GetVoxelType(coord));
		Assert.True(p.inventory.GetResourceCount(iron) > before);
	}

	[Fact]
	public void Probe()
	{
		var p = Player.instance;
		o.WriteLine("pos " + p.transform.position);
		foreach (var r in p.inventory.GetAllResourceTypes()) o.WriteLine(r.name + " " + p.inventory.GetResourceCount(r));
		o.WriteLine("toolbar sel " + p.toolbar.selectedInfo);
		o.WriteLine("equip " + string.Join(",", p.equipment.GetComponentsInChildren<Equipment>(true).Select(e => e.GetType().Name + ":" + e.info)));
		o.WriteLine("voxel at 10,15,10 " + VoxelManager.instance.GetVoxelType(new Vector3Int(10, 15, 10)));
		o.WriteLine("voxel at 10,19,10 " + VoxelManager.instance.GetVoxelType(new Vector3Int(10, 19, 10)));
	}
}
