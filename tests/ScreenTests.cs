using System.Linq;
using Host;
using UnityEngine;
using Xunit;

// The in-game screens, opened from a new game by what the player's key or interaction calls, and used through their own handlers.
public class ScreenTests : IClassFixture<NewGameFixture>
{
	public ScreenTests(NewGameFixture f) { Assert.True(f.running, "new game running"); }

	static ResourceInfo Res(string name) => PlayerTests.Res(name);

	/// <summary>The player's click on a slot of a screen's grid, then the frames for the host to answer.</summary>
	internal static void Click(InventoryResourceSlotUI slot)
	{
		Flow.Click(slot);
		// 3 frames for the host to answer the click.
		Game.RunFrames(3);
	}

	/// <summary>A stack of the player's clicked up from the player's grid, then down into a slot of a grid: returns its count.</summary>
	static int Move(ResourceInfo res, InventoryGridUI from, InventoryResourceSlotUI to)
	{
		// The player's whole first stack of the resource is picked up; its count is read before
		// the drop empties the cursor.
		Click(from.ui.inventorySlots.First(s => s.resourceType == res));
		Assert.Equal(res, MouseCursorBuffer.instance.uiStack.info);
		int count = MouseCursorBuffer.instance.uiStack.count;
		Click(to);
		Assert.True(MouseCursorBuffer.instance.uiStack.isEmpty, "the cursor put its stack down");
		return count;
	}

	/// <summary>The player's interact on a machine aimed at from 4 m before it.</summary>
	static void Interact(GenericMachineInstanceRef machine)
	{
		// The target is 1 m above the machine's bottom centre; the eye is 4 m back along z and 0.5
		// m higher, looking slightly down along +z.
		Vector3 at = machine.GetGridInfo().BottomCenter + Vector3.up;
		MachineAimTests.Aim(at - 4 * Vector3.forward + 0.5f * Vector3.up, at);
		Player.instance.interaction.GetTargetInteractable().Interact();
	}

	[Fact]
	public void InventoryListsTheRecipesByTab()
	{
		InventoryAndCraftingUI menu = UIManager.instance.inventoryCraftingMenu;
		menu.Open(); // the inventory key (UIManager.ProcessInput)
		Game.RunFrames(2);
		Assert.True(menu.isOpen);
		RecipePageUI page = menu.recipePage;
		Assert.Contains(page.GetComponentsInChildren<RecipeSlotUI>(), s => s.resourceType == Res("Iron Ingot"));
		// Switching tabs replaces the list: ingots leave, buildings come.
		Flow.Click(page.transform.Find("Buildings Tab").GetComponent<MouseInteraction>());
		Assert.Contains(page.GetComponentsInChildren<RecipeSlotUI>(), s => s.resourceType == Res("Smelter"));
		Assert.DoesNotContain(page.GetComponentsInChildren<RecipeSlotUI>(), s => s.resourceType == Res("Iron Ingot"));
		menu.Close(true);
	}

	[Fact]
	public void ChestAndSmelterScreensShowTheirStacksAndTakeOneFromThePlayer()
	{
		ResourceInfo ore = Res("Iron Ore");
		GenericMachineInstanceRef chest = FactoryTests.Build("Container", new Vector3Int(4, 20, 30));
		Interact(chest);
		InventoryNavigator chestMenu = UIManager.instance.inventoryAndStorageMenu;
		Assert.True(chestMenu.isOpen);
		InventoryGridUI player = UIManager.instance.playerInventoryUI.playerInventoryGridUI as InventoryGridUI;
		InventoryGridUI chestGrid = Wiring.Get<JoystickNavContainer>(chestMenu, "inventoryMenus").GetUIForInventoryIndex(0);
		int moved = Move(ore, player, chestGrid.ui.inventorySlots[0]);
		Assert.Equal(moved, chest.GetInventory(0).GetResourceCount(ore.uniqueId));
		Assert.Equal(ore, chestGrid.ui.inventorySlots[0].resourceType);
		UIManager.instance.CloseAllMenus();

		// The first move took the player's stack, so 3 more ore are given for the smelter.
		Player.instance.inventory.AddResources(ore, 3);
		// Four cells from the chest, so the two machines don't overlap.
		GenericMachineInstanceRef smelter = FactoryTests.Build("Smelter", new Vector3Int(8, 20, 30));
		Interact(smelter);
		SmelterUI smelterMenu = UnityEngine.Object.FindObjectOfType<SmelterUI>(true);
		Assert.True(smelterMenu.isOpen);
		moved = Move(ore, player, Wiring.Get<JoystickNavContainer>(smelterMenu, "inventoryMenus").GetUIForInventoryIndex((int)SmelterUI.SmelterInventoryIndices.Input).ui.inventorySlots[0]);
		Assert.Equal(moved, smelter.GetInventory((int)SmelterUI.SmelterInventoryIndices.Input).GetResourceCount(ore.uniqueId));
		UIManager.instance.CloseAllMenus();
	}

	[Fact]
	public void AssemblerScreenOpensInItsPickerAndSetsThePickedRecipe()
	{
		GenericMachineInstanceRef asm = FactoryTests.Build("Assembler", new Vector3Int(12, 20, 30));
		Interact(asm);
		Assert.True(UIManager.instance.assemblerMenu.isOpen);
		SchematicsRecipeData frame = AssetLoader.Load<SchematicsRecipeData>("Recipe Iron Frame");
		PickerResourceGrid picker = UIManager.instance.assemblerMenu.GetComponentInChildren<PickerResourceGrid>();
		Flow.Click(picker.GetComponentsInChildren<ResourceSlotUI>().First(s => s.recipeData == frame));
		// 3 frames for the host to set the recipe.
		Game.RunFrames(3);
		Assert.Equal(frame, asm.Get<AssemblerInstance>().targetRecipe);
		UIManager.instance.CloseAllMenus();
	}

	[Fact]
	public void TechTreeShowsTheTechsOfItsCategory()
	{
		// The tree needs tier 1 unlocked before it opens.
		PlayerConsoleCheats.RunCommand("at"); // tier 1 and up, which the tree asks for
		Game.RunFrames(5);
		TechTreeUI tree = UIManager.instance.techTreeMenu;
		tree.Open(); // the tech tree key
		Game.RunFrames(2);
		Assert.True(tree.isOpen);
		Unlock.TechCategory shown = tree.SelectedCategory;
		// Both id lists are sorted, so only their contents are compared; inactive nodes are
		// counted too.
		Assert.Equal(TechTreeState.instance.categoryMapping[(int)shown].OrderBy(i => i), tree.GetComponentsInChildren<TechTreeNode>(true).Where(n => n.myUnlock.category == shown).Select(n => n.unlockId).OrderBy(i => i));
		Assert.NotEmpty(tree.PTsToUIGroup);
		tree.Close(true);
	}

	[Fact]
	public void JournalListsTheActiveTaskAndPinsItOnClick()
	{
		JournalUI journal = UIManager.instance.journalMenu;
		journal.Open(); // the journal key
		Game.RunFrames(2);
		JournalTaskEntryCard card = journal.currentlyDrawnCards.Values.SelectMany(c => c).First(c => PlayerQuestSystem.instance.activeQuestIds.Contains(c.currentInfo.id));
		// The click toggles the pin, whatever its state before.
		bool pinned = GameState.instance.pinnedQuestTasks.Contains(card.currentInfo.id);
		Flow.Click(card);
		Assert.Equal(!pinned, GameState.instance.pinnedQuestTasks.Contains(card.currentInfo.id));
		journal.Close(true);
	}

	[Fact]
	public void VariantsBarShowsTheBuildersVariantsAndSelectsTheNext()
	{
		Player p = Player.instance;
		ResourceInfo floor = Res("Metal Floor");
		p.inventory.AddResources(floor, 1);
		// The last toolbar key is used, leaving the others as they were.
		p.toolbar.SetToolbarKey(p.toolbar.toolbarCapacity - 1, floor);
		p.toolbar.Select(p.toolbar.toolbarCapacity - 1);
		Game.RunFrames(3);
		var variants = UIManager.instance.variantsUI;
		variants.ShowVariants(p.builder.CurrentBuilder); // what the variant key calls (PlayerBuilder)
		// Showing the variants itself moves the builder from the first variant to the second.
		Assert.Equal(1, p.builder.CurrentBuilder.currentVariationIndex);
		// a slot for each of the floor's two variants, the second (now the builder's) selected
		MonoBehaviour[] items = Wiring.Get<MonoBehaviour[]>(variants, "m_items");
		Assert.All(items, i => Assert.True(i.gameObject.activeSelf));
		// The unselected slot is scaled to 0.9, the selected one to 1.
		Assert.Equal(new[] { 0.9f, 1f }, items.Select(i => i.transform.localScale.x));
		variants.Hide();
	}

	[Fact]
	public void MoleMenuListsItsModesAndSetsThePickedOne()
	{
		Player p = Player.instance;
		p.toolbar.SetToolbarKey(p.toolbar.toolbarCapacity - 1, Res("M.O.L.E."));
		p.toolbar.Select(p.toolbar.toolbarCapacity - 1);
		PlayerConsoleCheats.RunCommand("gms Player_MoleBitsAlwaysAvailable true"); // its bits without the research
		Game.RunFrames(3);
		MoleUI menu = UIManager.instance.moleUI;
		menu.Open(); // the M.O.L.E.'s menu key (TerrainManipulatorInfo)
		Assert.True(menu.isOpen);
		// The mode's button is found by its label.
		UnityEngine.UI.Button flatten = menu.rowContainer.GetComponentsInChildren<UnityEngine.UI.Button>().First(b => b.GetComponentInChildren<TMPro.TextMeshProUGUI>().text == "Flatten");
		flatten.onClick.Invoke();
		Assert.Equal(TerrainManipulator.Mode.Flatten, p.equipment.GetEquipment<TerrainManipulator>(p.toolbar.selectedInfo).currentMode);
		UIManager.instance.CloseMenu(menu);
	}

	[Fact]
	public void PauseInACustomGameListsItsOverrides()
	{
		// a custom game: the new-game screen's custom preset, the player's speed overridden at 150 %, started and confirmed
		Flow.AtMenu();
		Flow.ClickMenu(MainMenuUI.MainMenuOptions.NewGame);
		NewGameUI ng = Wiring.Get<NewGameUI>(Flow.Menu, "newGameMenu");
		// The last preset button is the custom one.
		Wiring.Get<System.Collections.Generic.List<NewGameUIPresetButton>>(ng, "_uiPresetButtons").Last().SelectPreset();
		GameSettingsUIItem speed = ng.GetComponentsInChildren<GameSettingsUIItem>(true).First(i => i.SettingsItem.Setting == EGameModeSettingType.Player_BaseSpeedMultiplier);
		// The override is switched on before the slider is set, so the value counts.
		speed.TryToggleOverrideByPlayer();
		Wiring.Get<SliderUI>(speed, "m_settingsSlider").Set(150f);
		Wiring.Get<UnityEngine.UI.Button>(ng, "m_startGameButton").onClick.Invoke();
		Flow.Confirm(Flow.Menu.ConfirmSubMenu);
		Assert.True(Flow.ConfirmLoading(), "in game: " + Game.State());

		Flow.Pause.Open();
		OverriddenGameModeSettingsUI overrides = Wiring.Get<OverriddenGameModeSettingsUI>(Flow.Pause, "gameModeSettingsUI");
		Game.RunFrames(2);
		Assert.True(overrides.gameObject.activeInHierarchy, "the overrides panel shown");
		// The speed of 150 shows as "150%".
		Assert.Contains(overrides.GetComponentsInChildren<TMPro.TextMeshProUGUI>(), t => t.text == "150%");
		Flow.Pause.Close();
	}
}
