using System;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

// The in-game screens, opened from a new game by what the player's key or interaction calls, and used through their own handlers.
public class ScreenTests : IClassFixture<NewGameFixture>
{
	public ScreenTests(NewGameFixture f) { Assert.True(f.running, "new game running"); }

	static ResourceInfo Res(string name) => SaveState.GetResInfoFromId(AssetLoader.Load<ResourceInfo>(name).uniqueId);
	static ResourceStack[] Stacks => Player.instance.inventory.myInv.myStacks;

	/// <summary>The player's click on a slot of a screen's grid, then the frames for the host to answer.</summary>
	static void Click(InventoryResourceSlotUI slot)
	{
		Flow.Click(slot);
		Game.RunFrames(3);
	}

	/// <summary>A stack of the player's clicked up from the player's grid, then down into a slot of a grid: returns its count.</summary>
	static int Move(ResourceInfo res, InventoryGridUI from, InventoryResourceSlotUI to)
	{
		Click(from.ui.inventorySlots.First(s => s.resourceType == res));
		Assert.Equal(res, MouseCursorBuffer.instance.uiStack.info);
		int count = MouseCursorBuffer.instance.uiStack.count;
		Click(to);
		Assert.True(MouseCursorBuffer.instance.uiStack.isEmpty, "the cursor put its stack down");
		return count;
	}

	[Fact]
	public void InventoryListsTheRecipesByTabAndMovesAStackBetweenItsSlots()
	{
		InventoryAndCraftingUI menu = UIManager.instance.inventoryCraftingMenu;
		menu.Open(); // the inventory key (UIManager.ProcessInput)
		Game.RunFrames(2);
		Assert.True(menu.isOpen);
		RecipePageUI page = menu.recipePage;
		Assert.Contains(page.GetComponentsInChildren<RecipeSlotUI>(), s => s.resourceType == Res("Iron Ingot"));
		Flow.Click(page.transform.Find("Buildings Tab").GetComponent<MouseInteraction>());
		Assert.Contains(page.GetComponentsInChildren<RecipeSlotUI>(), s => s.resourceType == Res("Smelter"));
		Assert.DoesNotContain(page.GetComponentsInChildren<RecipeSlotUI>(), s => s.resourceType == Res("Iron Ingot"));

		// a stack picked up from its slot and put down in the last empty one: it lands whole
		InventoryGridUI grid = Wiring.Get<InventoryGridUI>(menu.inventoryPage, "inventoryGridUI");
		ResourceInfo brick = Res("Biobrick");
		int to = Array.FindLastIndex(Stacks, st => st.isEmpty), count = Move(brick, grid, grid.ui.inventorySlots[grid.InventorySlotIndexToSlotIndex(to)]);
		Assert.Equal(brick, Stacks[to].info);
		Assert.Equal(count, Stacks[to].count);
		menu.Close(true);
	}

	[Fact]
	public void ChestAndSmelterScreensShowTheirStacksAndTakeOneFromThePlayer()
	{
		ResourceInfo ore = Res("Iron Ore");
		GenericMachineInstanceRef chest = FactoryTests.Build("Container", new Vector3Int(4, 20, 30));
		new NoMonoBehaviourInteraction(InteractableType.InventoryInteraction, null, chest).Interact(); // the player's interact on the chest
		InventoryNavigator chestMenu = UIManager.instance.inventoryAndStorageMenu;
		Assert.True(chestMenu.isOpen);
		InventoryGridUI player = UIManager.instance.playerInventoryUI.playerInventoryGridUI as InventoryGridUI;
		InventoryGridUI chestGrid = Wiring.Get<JoystickNavContainer>(chestMenu, "inventoryMenus").GetUIForInventoryIndex(0);
		int moved = Move(ore, player, chestGrid.ui.inventorySlots[0]);
		Assert.Equal(moved, chest.GetInventory(0).GetResourceCount(ore.uniqueId));
		Assert.Equal(ore, chestGrid.ui.inventorySlots[0].resourceType);
		UIManager.instance.CloseAllMenus();

		Player.instance.inventory.AddResources(ore, 3);
		GenericMachineInstanceRef smelter = FactoryTests.Build("Smelter", new Vector3Int(8, 20, 30));
		new NoMonoBehaviourInteraction(InteractableType.MachineMenuInteraction, null, smelter).Interact();
		SmelterUI smelterMenu = UnityEngine.Object.FindObjectOfType<SmelterUI>(true);
		Assert.True(smelterMenu.isOpen);
		moved = Move(ore, player, Wiring.Get<JoystickNavContainer>(smelterMenu, "inventoryMenus").GetUIForInventoryIndex((int)SmelterUI.SmelterInventoryIndices.Input).ui.inventorySlots[0]);
		Assert.Equal(moved, smelter.GetInventory((int)SmelterUI.SmelterInventoryIndices.Input).GetResourceCount(ore.uniqueId));
		UIManager.instance.CloseAllMenus();
	}
}
