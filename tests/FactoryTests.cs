using System;
using System.IO;
using Host;
using Multiplayer.Actions.NetworkActions;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// One new game for the whole class: the start's builders, the main menu's New Game, then the player's part on the game's objects.
public class FactoryGame : IDisposable
{
	readonly string data = Path.Combine(Path.GetTempPath(), "game-tests-" + Path.GetRandomFileName());
	public bool running;

	public FactoryGame()
	{
		Game.Boot(data, Environment.GetEnvironmentVariable("J20ASSETS"));
		running = Game.NewGame();
	}

	public void Dispose()
	{
		Game.Shutdown();
		try { Directory.Delete(data, true); } catch (IOException) { }
	}
}

public class FactoryTests : IClassFixture<FactoryGame>
{
	readonly ITestOutputHelper o;

	public FactoryTests(FactoryGame game, ITestOutputHelper o)
	{
		this.o = o;
		Assert.True(game.running, "new game running");
	}

	static T Asset<T>(string name) where T : UnityEngine.Object => AssetLoader.Load<T>(name);
	static int Id(string name) => Asset<ResourceInfo>(name).uniqueId;

	/// <summary>What PlayerBuilder.OnBuild sends when the player places a machine (no eyedropped recipe); the host runs it on the next tick.</summary>
	static GenericMachineInstanceRef Build(string machine, Vector3Int pos, int rotation = 0)
	{
		Player.instance.inventory.myInv.AddResources(Id(machine), 1);
		NetworkMessageRelay.instance.SendNetworkAction(new SimpleBuildAction
		{
			info = new SimpleBuildInfo { machineType = Id(machine), minGridPos = pos, rotation = rotation, variationIndex = -1 },
			resourceCostID = Id(machine), resourceCostAmount = 1, recipeId = -1,
		});
		Game.RunFrames(3);
		Assert.True(GridManager.instance.TryGetMachine(pos, out GenericMachineInstanceRef built), machine + " built at " + pos);
		return built;
	}

	/// <summary>A shift-click on a stack of the player's inventory with the machine's screen open.</summary>
	static void Give(GenericMachineInstanceRef machine, string res, int count)
	{
		Player.instance.inventory.myInv.AddResources(Id(res), count);
		var stack = ResourceStack.CreateSimpleStack(Id(res), count);
		Inventory.TransferResourcesWithPlayer(machine.CastToInterface(), true, -1, -1, SlotTransferMode.All, in stack);
		Game.RunFrames(2);
	}

	static int Count(GenericMachineInstanceRef machine, int inventory, string res) => machine.GetInventory(inventory).GetResourceCount(Id(res));

	[Fact]
	public void SmelterSmeltsOreWithFuel()
	{
		var smelter = Build("Smelter", new Vector3Int(4, 20, 30));
		Give(smelter, "Iron Ore", 3);
		Give(smelter, "Biobrick", 1);
		o.WriteLine("in " + Count(smelter, 1, "Iron Ore") + " fuel " + Count(smelter, 2, "Biobrick"));
		Game.RunUntil(() => Count(smelter, 0, "Iron Ingot") >= 3, 600);
		Assert.Equal(3, Count(smelter, 0, "Iron Ingot"));
		Assert.Equal(0, Count(smelter, 1, "Iron Ore"));
		Assert.Equal(0, Count(smelter, 2, "Biobrick"));
		Assert.True(smelter.Get<SmelterInstance>().fuelLeft is > 0 and < 1);
	}

	[Fact]
	public void CrankedGeneratorPowersAssemblerOverFloors()
	{
		for (int x = 4; x <= 9; x++) Build("Metal Floor", new Vector3Int(x, 20, 40));
		var gen = Build("Crank Generator", new Vector3Int(4, 21, 40));
		var asm = Build("Assembler", new Vector3Int(7, 21, 40));
		o.WriteLine("r0 " + asm.Get<AssemblerInstance>().targetRecipe?.name);
		ChangeFilterAction.SendSetFilterNetworkAction(asm, Asset<SchematicsRecipeData>("Recipe Iron Frame").uniqueId);
		Game.RunFrames(2);
		o.WriteLine("r1 " + asm.Get<AssemblerInstance>().targetRecipe?.name);
		Give(asm, "Iron Ingot", 4);
		Game.RunFrames(30);
		o.WriteLine("net " + asm.GetPowerInfo().powerNetwork + " gen net " + gen.GetPowerInfo().powerNetwork + " sat " + asm.PowerSatisfaction + " in " + Count(asm, 1, "Iron Ingot") + " crafting " + asm.Get<AssemblerInstance>().isCrafting);
		Assert.Equal(0, Count(asm, 0, "Iron Frame"));
		PowerGeneratorDefinition.ActivateCrank(gen.Cast<PowerGeneratorInstance>());
		Game.RunUntil(() => Count(asm, 0, "Iron Frame") >= 2, 900);
		o.WriteLine("net " + asm.GetPowerInfo().powerNetwork + " sat " + asm.PowerSatisfaction + " in " + Count(asm, 1, "Iron Ingot") + " gen " + gen.Get<PowerGeneratorInstance>().curPowerDuration);
		Assert.Equal(2, Count(asm, 0, "Iron Frame"));
	}
}
