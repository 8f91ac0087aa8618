// The start's scene builders: what each scene the game loads by name holds, made with the game's own components.
using System;
using System.Collections.Generic;
using System.Linq;
using GPUInstancer;
using Mirror;
using Mirror.FizzySteam;
using PropStreaming;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Voxeland5;
using static Host.Wiring;

namespace Host
{
	/// <summary>
	/// One builder per scene name (FlowManager's constants, the UI scene list, the level's scenes). Each makes the scene's
	/// root objects inactive, adds the game's components, wires their serialized fields with the data from assets/, and
	/// wakes them, as loading the scene would in Unity. Only what the game's flow waits for and the jobs use.
	/// </summary>
	public static class Scenes
	{
		public const string STARTUP_SCENE_NAME = "Startup";

		/// <summary>Registers every builder. Scene names from the data (UI scene list, levels) are read from the assets.</summary>
		public static void RegisterAll()
		{
			SceneManager.RegisterSceneBuilder(STARTUP_SCENE_NAME, BuildStartup);
			SceneManager.RegisterSceneBuilder(FlowManager.LOADING_SCENE_NAME, BuildLoading);
			SceneManager.RegisterSceneBuilder(FlowManager.MAIN_MENU_SCENE_NAME, BuildMainMenu);
			SceneManager.RegisterSceneBuilder(FlowManager.GAME_SCENE_NAME, BuildPlayerScene);
			SceneManager.RegisterSceneBuilder(FlowManager.VOXELAND_SCENE_NAME, BuildVoxelandScene);
			SceneManager.RegisterSceneBuilder(FlowManager.UI_SCENE_NAME, BuildUIScene);
			SceneList uiList = GameAssets.One<SceneList>();
			if (uiList != null && uiList.sceneNames != null)
				foreach (string n in uiList.sceneNames)
					if (!SceneManager.HasSceneBuilder(n)) SceneManager.RegisterSceneBuilder(n, () => BuildExtraUIScene(n));
			// a level scene is built from this boot's level (a builder left from an earlier boot holds a destroyed one)
			HashSet<string> levelScenes = new HashSet<string>();
			foreach (LevelDefinition level in AssetLoader.LoadAll<LevelDefinition>())
				if (level.levelScenes != null)
					for (int i = 0; i < level.levelScenes.Count; i++)
					{
						string n = level.levelScenes[i];
						bool first = i == 0;
						LevelDefinition l = level;
						if (levelScenes.Add(n)) SceneManager.RegisterSceneBuilder(n, () => BuildLevelScene(l, n, first));
					}
		}

		// ----- Startup: the first scene; the objects that live for the whole run -----

		static void BuildStartup()
		{
			ConveyorResourcePlaceholders();
			PortPrefabs();
			MachineVisualsForUnnamed();
			Explicit.UnionWith(new[] { typeof(FlowManager), typeof(InputHandler), typeof(AudioManager), typeof(AddressablesManager),
				typeof(NetworkConnector), typeof(TechNetworkManager), typeof(NetworkMessageRelay), typeof(Player), typeof(GameLogic),
				typeof(UIManager), typeof(VoxelManager), typeof(FactorySimManager), typeof(LoadingUI), typeof(MainMenuUI), typeof(Voxeland) });

			// The splash's own script: loads the main menu and initialises the platform.
			GameObject splash = Obj("Startup Scene");
			StartupScene startup = Add<StartupScene>(splash);
			Fill(startup);

			// FlowManager with the audio manager and input handler it hands out.
			GameObject flowGo = Obj("FlowManager");
			FlowManager flow = Add<FlowManager>(flowGo);
			AudioManager audio = Add<AudioManager>(Obj("AudioManager", flowGo.transform, true));
			Field(audio, "_audioDefines", GameAssets.OneOrBlank<AudioDefines>());
			// The input manager: its actions and default maps (then the user's saved maps), and its rule sets: the base "Interaction" set the input handler turns on.
			Rewired.ReInput.Initialize(AssetLoader.Load<TextAsset>("RewiredInputManager").text);
			Rewired.ControllerMapEnabler.RuleSet interaction = new Rewired.ControllerMapEnabler.RuleSet { enabled = true, tag = "Interaction" };
			interaction.rules.Add(new Rewired.ControllerMapEnabler.Rule());
			Rewired.ReInput.players.GetPlayer(0).controllers.maps.mapEnabler.ruleSets.Add(interaction);
			InputHandler input = Add<InputHandler>(Obj("InputHandler", flowGo.transform, true));
			input.controlDefines = GameAssets.OneOrBlank<ControlDefines>();
			Fill(input, 0);
			Field(flow, "_audioManager", audio);
			Field(flow, "_inputHandler", input);
			AudioScene.Events(flow);
			AudioScene.Events(flowGo.AddComponent(typeof(FlowManager).Assembly.GetType("VOPlaybackManager")));
			flow.versionSetting = GameAssets.OneOrBlank<BuildVersionSetting>();
			flow.gameModeSettings = GameAssets.One<GameModeSetting>();
			LevelDefinition level = DefaultLevel(flow.gameModeSettings);
			flow.defaultLevel = level;
			flow.curLevel = level;
			flow.altLevels = AssetLoader.LoadAll<LevelDefinition>().Where(l => l != level).ToList();
			flow.uiScenes = GameAssets.OneOrBlank<SceneList>();
			Fill(flow, 0);

			// Asset groups: the level's biome and voxel data are what the game asks the addressables for.
			GameObject addrGo = Obj("AddressablesManager");
			AddressablesManager addr = Add<AddressablesManager>(addrGo);
			addr.loadOnStart = AddressableIndex.BootMainMenu;
			Field(addr, "addressableGroupData", AddressableGroups());

			// Networking: single player is a host on this machine.
			GameObject connGo = Obj("NetworkConnector");
			Add<NetworkConnector>(connGo);

			GameObject netGo = Obj("NetworkManager");
			TechNetworkManager net = netGo.AddComponent<TechNetworkManager>();
			Defaults(net);
			net.customTransportPrefab = TransportPrefab();
			net.playerPrefab = NetworkedPlayerPrefab();
			net.authenticator = Add<FakeNetworkAuthenticator>(netGo);

			foreach (GameObject go in new[] { flowGo, addrGo, connGo, netGo, splash }) go.SetActive(true);
		}

		/// <summary>
		/// A resource with no conveyor model of its own rides the belts as the shared placeholder: a prefab whose name
		/// starts with "Placeholder" carrying its GPU-instancing prototype (GPUI_Manager makes one draw group of it).
		/// </summary>
		static void ConveyorResourcePlaceholders()
		{
			GameDefines defines = GameAssets.One<GameDefines>();
			if (defines == null || defines.resources == null) return;
			GameObject placeholder = null;
			foreach (ResourceInfo res in defines.resources)
			{
				if (res == null) continue;
				if (res.rawConveyorResourcePrefab == null)
				{
					if (placeholder == null) placeholder = GameAssets.InstancedPrefab("Placeholder Conveyor Resource");
					res.rawConveyorResourcePrefab = placeholder;
				}
				else if (res.rawConveyorResourcePrefab.GetComponent<GPUInstancerPrefab>() == null)
					GameAssets.AddInstancing(res.rawConveyorResourcePrefab);
			}
		}

		/// <summary>
		/// A machine definition whose data names no visual prefab gets the visuals made for its type (art-less); a prefab's
		/// `_type` is the definition naming it, or for one several name (Inserter and Filter Inserter) the one stated with its
		/// fields in assets/Machines/MachinePrefabs.txt; each machine gets its collider.
		/// </summary>
		static void MachineVisualsForUnnamed()
		{
			using (System.Text.Json.JsonDocument prefabs = System.Text.Json.JsonDocument.Parse(AssetLoader.Load<TextAsset>("MachinePrefabs").text))
				foreach (System.Text.Json.JsonProperty prefab in prefabs.RootElement.EnumerateObject()) AssetLoader.Apply(AssetLoader.Load<MachineBasedLogisticsObject>(prefab.Name), prefab.Value.GetRawText());
			foreach (BuilderInfo info in AssetLoader.LoadAll<BuilderInfo>())
			{
				GameAssets.MachineCollider(info);
				if (info.rawBuilderPrefab != null && info.rawBuilderPrefab.BuildInfoType == null) Field(info.rawBuilderPrefab, "_type", info);
				if (info.rawBuilderPrefab != null) continue;
				Type visuals = GameAssets.VisualsFor(info.GetType()) ?? GameAssets.ConcreteFor(typeof(MachineBasedLogisticsObject), info.GetType());
				if (visuals == null) continue;
				info.rawBuilderPrefab = (MachineBasedLogisticsObject)GameAssets.MakePrefab(info.name + " Prefab", visuals).GetComponent(visuals);
			}
		}

		/// <summary>The machine port visuals GameDefines names: each prefab holds its port visual with its instanced meshes.</summary>
		static void PortPrefabs()
		{
			GameDefines defines = GameAssets.One<GameDefines>();
			if (defines == null) return;
			if (defines.inserterPortPrefab != null && defines.inserterPortPrefab.GetComponent<InserterPortVisuals>() == null)
				Fill(defines.inserterPortPrefab.AddComponent<InserterPortVisuals>(), 1);
			if (defines.axlePortPrefab != null && defines.axlePortPrefab.GetComponent<AxlePortVisuals>() == null)
			{
				AxlePortVisuals axle = defines.axlePortPrefab.AddComponent<AxlePortVisuals>();
				Fill(axle, 1);
				GpuiPrefabSettings extension = new GpuiPrefabSettings();
				Defaults(extension);
				extension.prefab = GameAssets.InstancedPrefab("Axle Extension Connector").GetComponent<GPUInstancerPrefab>();
				axle.extensionConnectorGpuis = new[] { extension };
			}
			if (defines.highVoltageCablePortPrefab != null && defines.highVoltageCablePortPrefab.GetComponent<HvcPortVisuals>() == null)
				Fill(defines.highVoltageCablePortPrefab.AddComponent<HvcPortVisuals>(), 1);
		}

		static LevelDefinition DefaultLevel(GameModeSetting settings)
		{
			if (settings != null && settings.Presets != null && settings.Presets.Count > 0 && settings.Presets[0] != null)
			{
				LevelDefinition m = settings.Presets[0].GetMapToUse();
				if (m != null) return m;
			}
			if (settings != null && settings.MapsToSelectFrom != null && settings.MapsToSelectFrom.Count > 0) return settings.MapsToSelectFrom[0];
			return GameAssets.One<LevelDefinition>();
		}

		/// <summary>The baked addressable groups: the data's own if it has them, else each level's biome and voxel data in its groups.</summary>
		static AddressableGroupRuntimeData AddressableGroups()
		{
			AddressableGroupRuntimeData data = AssetLoader.LoadAll<AddressableGroupRuntimeData>().FirstOrDefault();
			if (data != null && data.bakedReferences != null && data.bakedReferences.Length >= 7) return data;
			data = ScriptableObject.CreateInstance<AddressableGroupRuntimeData>();
			data.name = "AddressableGroupRuntimeData";
			List<(AssetReference, AssetReferenceType)>[] groups = new List<(AssetReference, AssetReferenceType)>[7];
			for (int i = 0; i < 7; i++) groups[i] = new List<(AssetReference, AssetReferenceType)>();
			HashSet<string> seen = new HashSet<string>();
			foreach (LevelDefinition level in AssetLoader.LoadAll<LevelDefinition>())
			{
				if (level.biome != null && seen.Add(level.biome.name))
					groups[(int)level.biomeAddressableGroup].Add((new AssetReference(level.biome.name), AssetReferenceType.BiomeDefinition));
				string vox = VoxelDataName(level);
				if (vox != null && seen.Add(vox))
					groups[(int)level.voxelAddressableGroup].Add((new AssetReference(vox), AssetReferenceType.CompressedVoxelData));
			}
			data.bakedReferences = new AddressableGroupRuntimeData.BakedLoadData[7];
			for (int i = 0; i < 7; i++)
				data.bakedReferences[i] = new AddressableGroupRuntimeData.BakedLoadData
				{
					references = groups[i].Select(g => g.Item1).ToArray(),
					types = groups[i].Select(g => g.Item2).ToArray(),
				};
			return data;
		}

		/// <summary>The level's voxel data asset: named after the level ("&lt;level&gt; Voxels"), else the only one there is.</summary>
		static string VoxelDataName(LevelDefinition level)
		{
			CompressedVoxelData[] all = AssetLoader.LoadAll<CompressedVoxelData>();
			CompressedVoxelData named = all.FirstOrDefault(v => v.name == level.name + " Voxels");
			if (named != null) return named.name;
			return all.Length > 0 ? all[0].name : null;
		}

		static GameObject TransportPrefab()
		{
			GameObject p = AssetLoader.CreatePrefab("FizzyFacepunch Transport");
			p.AddComponent<FizzyFacepunch>();
			return p;
		}

		/// <summary>The networked player: identity, NetworkedPlayer, and its third-person body with a name display.</summary>
		static GameObject NetworkedPlayerPrefab()
		{
			GameObject p = AssetLoader.CreatePrefab("NetworkedPlayer");
			p.AddComponent<NetworkIdentity>();
			NetworkedPlayer np = p.AddComponent<NetworkedPlayer>();
			Defaults(np);
			GameObject body = new GameObject("NetworkedThirdPerson");
			body.transform.SetParent(p.transform, false);
			NetworkedThirdPerson tp = body.AddComponent<NetworkedThirdPerson>();
			Fill(tp, 0);
			// its body on the Player layer: the local player's own aims pass it, the laser gun adds the layer to hit other players
			foreach (Collider c in body.GetComponentsInChildren<Collider>(true)) c.gameObject.layer = LayerMask.NameToLayer("Player");
			// one suit colour (players pick by join order)
			PlayerColorPalette palette = ScriptableObject.CreateInstance<PlayerColorPalette>();
			palette.name = "Player Color Palette";
			tp.colors.Add(palette);
			np.display = tp;
			Fill(np, 0);
			return p;
		}

		// ----- Loading -----

		static void BuildLoading()
		{
			GameObject root = Obj("Loading Canvas");
			root.AddComponent<RectTransform>();
			Add<Canvas>(root);
			LoadingUI ui = Add<LoadingUI>(root);
			ui.cg = root.GetComponent<CanvasGroup>();
			// The intro film: a video player with its synced audio source, playing the level's cinematic clip.
			GameObject video = Obj("Cinematic Video", root.transform);
			VideoPlayer player = video.AddComponent<VideoPlayer>();
			player.clip = AssetLoader.LoadAll<VideoClip>().FirstOrDefault();
			Add<FMODVideoSource>(video);
			Field(ui, "cinematicVideo", player);
			Fill(ui, 1);
			root.SetActive(true);
		}

		// ----- Main Menu -----

		static void BuildMainMenu()
		{
			GameObject root = Obj("Main Menu Canvas");
			root.AddComponent<RectTransform>();
			Add<Canvas>(root);
			MainMenuUI menu = Add<MainMenuUI>(root);
			Add<UnityEngine.EventSystems.EventSystem>(Obj("EventSystem", root.transform, true));

			// Save list rows are made from these prefabs.
			Field(menu, "saveEntryPrefab", EntryPrefab<SaveDescriptionUI>("Save Entry"));
			Field(menu, "slotEntryPrefab", EntryPrefab<SlotUI>("Slot Entry"));

			// The entries of the main menu, in MainMenuOptions order.
			Field(menu, "menuSelections", MenuItems(root.transform, new[] { "Continue", "New Game", "Load Game", "Join Multiplayer", "Friends", "Settings", "Credits", "Exit Game" }));

			// New game: preset buttons, dropdowns for preset and map, settings tabs.
			NewGameUI newGame = Add<NewGameUI>(Obj("New Game", root.transform, true));
			GameObject presetButton = AssetLoader.CreatePrefab("New Game Preset Button");
			presetButton.AddComponent<RectTransform>();
			Fill(presetButton.AddComponent<NewGameUIPresetButton>(), 1);
			Field(newGame, "m_presetButtonPrefab", presetButton);
			GameObject tab = AssetLoader.CreatePrefab("Game Settings Tab");
			tab.AddComponent<RectTransform>();
			Fill(tab.AddComponent<GameSettingsUITab>(), 1);
			Field(newGame, "m_tabPrefab", tab);
			GameObject panel = AssetLoader.CreatePrefab("Game Settings Panel");
			panel.AddComponent<RectTransform>();
			GameSettingsUIContent content = panel.AddComponent<GameSettingsUIContent>();
			GameObject settingItem = AssetLoader.CreatePrefab("Game Settings Item");
			settingItem.AddComponent<RectTransform>();
			Fill(settingItem.AddComponent<GameSettingsUIItem>(), 1);
			Field(content, "itemPrefab", settingItem);
			// a sub-category header is a label; the item list is laid out by a fitter and a layout group
			GameObject header = AssetLoader.CreatePrefab("Game Settings Header");
			header.AddComponent<RectTransform>();
			Obj("Label", header.transform, true).AddComponent<TextMeshProUGUI>();
			Field(content, "subCategoryPrefab", header);
			GameObject itemsParent = Obj("Items", panel.transform, true);
			itemsParent.AddComponent<RectTransform>();
			itemsParent.AddComponent<ContentSizeFitter>();
			itemsParent.AddComponent<HorizontalLayoutGroup>();
			Field(content, "itemsParent", itemsParent.GetComponent<RectTransform>());
			Fill(content, 1);
			Field(newGame, "m_panelPrefab", panel);
			Field(newGame, "m_presetDropdown", Dropdown("Preset Dropdown", newGame.transform));
			Field(newGame, "m_mapDropdown", Dropdown("Map Dropdown", newGame.transform));
			Fill(newGame, 1);
			Field(menu, "newGameMenu", newGame);

			Field(menu, "settingsMenu", BuildSettingsMenu(root.transform));

			Fill(menu, 2);
			root.SetActive(true);
		}

		/// <summary>
		/// The settings screen: one row per option the game keeps (SettingsMenu's defaults table names them; a default of
		/// "0"/"1" is a toggle, a decimal a slider, anything else a dropdown), grouped in the four category tabs.
		/// </summary>
		static SettingsMenu BuildSettingsMenu(Transform parent)
		{
			SettingsMenu settings = Add<SettingsMenu>(Obj("Settings Menu", parent, true));
			string[] defaults = (string[])typeof(SettingsMenu).GetField("SettingsDefaults", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
			string unused = (string)typeof(SettingsMenu).GetField("UNUSED", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
			SettingsMenu.SettingsCategory[] categories = (SettingsMenu.SettingsCategory[])Enum.GetValues(typeof(SettingsMenu.SettingsCategory));
			List<SettingsMenu.GameSetting>[] rows = categories.Select(_ => new List<SettingsMenu.GameSetting>()).ToArray();
			List<SettingsTab> tabs = new List<SettingsTab>();
			foreach (SettingsMenu.SettingsCategory category in categories)
			{
				SettingsTab tab = Add<SettingsTab>(Obj(category + " Tab", settings.transform, true));
				Fill(tab, 1);
				tabs.Add(tab);
			}
			for (int i = 0; i < (int)SettingsOptions.Exit && i < defaults.Length; i++)
			{
				SettingsOptions option = (SettingsOptions)i;
				// the resolution list is kept outside the defaults table but still has its dropdown
				if (defaults[i] == unused && option != SettingsOptions.Resolutions) continue;
				string d = defaults[i];
				GameSettingUI.SettingType type = d == "0" || d == "1" ? GameSettingUI.SettingType.Toggle
					: float.TryParse(d, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _) ? GameSettingUI.SettingType.Slider
					: GameSettingUI.SettingType.Dropdown;
				string n = option.ToString();
				SettingsMenu.SettingsCategory category = n.StartsWith("Volume") || n.StartsWith("Music") ? SettingsMenu.SettingsCategory.Audio
					: n.Contains("Sensitivity") || n.StartsWith("YInversion") || n.StartsWith("Controller") || n.StartsWith("InputMode") || n.StartsWith("Lookinput") ? SettingsMenu.SettingsCategory.Input
					: n.Contains("Quality") || n.Contains("Screen") || n.Contains("Fov") || n.Contains("Resolution") || n is "Fullscreen" or "VSync" or "Bloom" or "GammaSlider" or "GraphicsPreset" or "AmbientOcclusion" or "ImageEnhancement" or "AnisotropicTextures" or "Antialiasing" or "FramerateLimiter" ? SettingsMenu.SettingsCategory.Video
					: SettingsMenu.SettingsCategory.Gameplay;
				GameSettingUI ui = Add<GameSettingUI>(Obj(n, tabs[(int)category].transform, true));
				ui.settingType = type;
				Fill(ui, 2);
				rows[(int)category].Add(new SettingsMenu.GameSetting { setting = option, targetPlatforms = Platform.CurrentPlatform(), category = category, targetScreenType = FlowManager.ScreenType.Any, UI = ui });
			}
			settings.settingCategories = categories.Select(c => new SettingsMenu.GameSettingCategory { category = c, settings = rows[(int)c].ToArray() }).ToArray();
			Field(settings, "tabs", tabs);
			Fill(settings, 1);
			return settings;
		}

		// a save list's row prefab ("Save Entry", "Slot Entry"), made once with its UI component
		static T EntryPrefab<T>(string name) where T : Component
		{
			GameObject row = AssetLoader.Load<GameObject>(name) ?? AssetLoader.CreatePrefab(name);
			if (row.GetComponent<T>() != null) return row.GetComponent<T>();
			row.AddComponent<RectTransform>();
			T ui = row.AddComponent<T>();
			Fill(ui, 1);
			return ui;
		}

		static MainMenuItem[] MenuItems(Transform parent, string[] labels)
		{
			MainMenuItem[] items = new MainMenuItem[labels.Length];
			for (int i = 0; i < items.Length; i++)
			{
				items[i] = Add<MainMenuItem>(Obj(labels[i], parent, true));
				Fill(items[i], 1);
			}
			return items;
		}

		static DropdownUI Dropdown(string name, Transform parent)
		{
			DropdownUI d = Add<DropdownUI>(Obj(name, parent, true));
			GameObject option = AssetLoader.CreatePrefab(name + " Option");
			option.AddComponent<RectTransform>();
			Fill(option.AddComponent<DropdownOptionUI>(), 1);
			Field(d, "listOptionPrefab", option.GetComponent<DropdownOptionUI>());
			Fill(d, 1);
			return d;
		}

		// ----- Player Scene: the player, the game's logic and simulation managers -----

		static void BuildPlayerScene()
		{
			// Game logic with the data definitions, the grid, quests and digging.
			GameObject logicGo = Obj("GameLogic");
			GameLogic logic = Add<GameLogic>(logicGo);
			logic.gameDefines = GameAssets.One<GameDefines>();
			logic.gridManager = Add<GridManager>(logicGo);
			logic.questSystem = Add<PlayerQuestSystem>(logicGo);
			// the tutorial highlight: a canvas over the interface holding the highlight frame
			GameObject highlight = Obj("Tutorial Highlight", logicGo.transform, true);
			highlight.AddComponent<RectTransform>();
			Field(logic.questSystem, "_highlightCanvas", highlight.AddComponent<Canvas>());
			Field(logic.questSystem, "_highlightElement", Obj("Highlight", highlight.transform, true).GetComponent<RectTransform>());
			Field(logic.questSystem, "_tutorialDefines", GameAssets.OneOrBlank<TutorialDefines>());
			Fill(logic.questSystem, 0);
			logic.digger = Add<PlayerDigger>(logicGo);
			Fill(logic.digger, 0);
			logic.digger.playerFillMaterial = GameAssets.One<VoxelMaterial>("Voxel Soil");
			logic.gpuiPrefabManager = Add<GPUInstancerPrefabManager>(Obj("GPUI Prefab Manager", logicGo.transform, true));
			logic.gpuiMapPrefabManager = Add<GPUInstancerPrefabManager>(Obj("GPUI Map Prefab Manager", logicGo.transform, true));
			Fill(logic, 0);

			// The simulation and the world's streaming managers.
			GameObject simGo = Obj("FactorySimManager");
			Add<FactorySimManager>(simGo);
			Add<PooledBuildEffectSystemManager>(simGo); // the build and erase effects' pools
			HighVoltageCablePool hvcPool = Add<HighVoltageCablePool>(simGo); // the high-voltage cables' wires (and their previews)
			Fill(hvcPool, 2);
			hvcPool.prefab.cableMesh = new Mesh(); // the wire's art: an empty mesh to bend
			MonorailRailPool railPool = Add<MonorailRailPool>(simGo); // the rail previews (and their hologram materials)
			Fill(railPool, 2);
			StreamableMonorailRail rail = railPool.prefab;
			rail.railMesh = new Mesh(); // the rail's art: an empty mesh to bend
			// its generator as the prefab chains it: the spline through the rail's four points, its path, a spot at each path point
			foreach (Component point in new Component[] { rail.startPt, rail.controlPtA, rail.controlPtB, rail.endPt }) point.transform.SetParent(rail.curvySpline.transform, false);
			foreach (Component module in new Component[] { rail.buildPath, rail.buildVolumeSpots }) module.transform.SetParent(rail.curvyGenerator.transform, false);
			rail.buildPath.Spline = rail.curvySpline;
			rail.buildVolumeSpots.Path = rail.buildPath;
			GameObject propGo = Obj("PropManager");
			PropManager props = Add<PropManager>(propGo);
			GameObject tempRenderer = AssetLoader.CreatePrefab("Temp Renderer");
			TempRenderer tr = tempRenderer.AddComponent<TempRenderer>();
			tr.mf = tempRenderer.AddComponent<MeshFilter>();
			tr.mr = tempRenderer.AddComponent<MeshRenderer>();
			props.rendererManager.tempRendererPrefab = tr;
			Fill(props, 1);
			// prop colliders load by the camera's distance to their chunk column's centre: a column is 30 x 30, so a prop in its
			// far corner lies 21.2 m from it; 30 m loads it for a player a few metres off on any side (and every column from the spawn)
			props.frobRange = 30f;
			// the frob and prop collider pools' prefabs: one shape each, on the object itself; frobs tagged as the tools look for
			props.frobManager.boxFrobPrefab = ShapePrefab<Frobbable, BoxCollider>("Box Frob", "boxCollider");
			props.frobManager.sphereFrobPrefab = ShapePrefab<Frobbable, SphereCollider>("Sphere Frob", "sphereCollider");
			props.frobManager.capsuleFrobPrefab = ShapePrefab<Frobbable, CapsuleCollider>("Capsule Frob", "capsuleCollider");
			props.frobManager.boxColliderPrefab = ShapePrefab<StreamedPropCollider, BoxCollider>("Box Prop Collider", "boxCollider");
			props.frobManager.sphereColliderPrefab = ShapePrefab<StreamedPropCollider, SphereCollider>("Sphere Prop Collider", "sphereCollider");
			props.frobManager.capsuleColliderPrefab = ShapePrefab<StreamedPropCollider, CapsuleCollider>("Capsule Prop Collider", "capsuleCollider");
			GameObject occGo = Obj("VoxelChunkOcclusionManager");
			Fill(Add<VoxelChunkOcclusionManager>(occGo), 0);
			GameObject billboardGo = Obj("GPUIOverlayBillboardManager");
			GPUIOverlayBillboardManager billboards = Add<GPUIOverlayBillboardManager>(billboardGo);
			billboards.prefab = GameAssets.InstancedPrefab("Overlay Billboard").GetComponent<GPUInstancerPrefab>();
			Fill(billboards, 0);
			GameObject relayGo = Obj("NetworkMessageRelay");
			relayGo.AddComponent<NetworkIdentity>();
			Add<NetworkMessageRelay>(relayGo);
			GameObject conveyorGo = Obj("ConveyorResourceManager");
			Fill(Add<ConveyorResourceManager>(conveyorGo), 0);

			SkipInterfaceTypes = true;
			GameObject playerGo;
			try { playerGo = BuildPlayer(); }
			finally { SkipInterfaceTypes = false; }

			foreach (GameObject go in new[] { logicGo, simGo, propGo, occGo, billboardGo, conveyorGo, relayGo, playerGo }) go.SetActive(true);
		}

		static T ShapePrefab<T, TShape>(string name, string shapeField) where T : Component where TShape : Collider
		{
			GameObject go = AssetLoader.CreatePrefab(name);
			if (typeof(T) == typeof(Frobbable)) go.tag = "Frobbable";
			T part = go.AddComponent<T>();
			Field(part, shapeField, go.AddComponent<TShape>());
			return part;
		}

		/// <summary>The layers the scene gives the physics queries: the terrain on Default, machines on Constructable, props on Destructible.</summary>
		static readonly int s_AimMask = LayerMask.GetMask("Default", "Destructible", "Player Ignored Destructible", "Constructable");

		/// <summary>The player: its parts on one object, the first-person controller with the main camera, the UI and map cameras.</summary>
		static GameObject BuildPlayer()
		{
			GameObject playerGo = Obj("Player");
			Player player = Add<Player>(playerGo);

			// Parts the player's code reaches through Player.
			player.data = Add<PlayerData>(playerGo);
			player.interaction = Add<PlayerInteraction>(playerGo);
			player.crafting = Add<PlayerCrafting>(playerGo);
			player.equipment = Add<PlayerEquipment>(playerGo);
			player.audio = Add<PlayerAudio>(playerGo);
			AudioScene.Events(player.audio);
			player.toolbar = Add<PlayerToolbar>(playerGo);
			player.omniseeker = Add<PlayerOmniseeker>(playerGo);
			player.builder = Add<PlayerBuilder>(playerGo);
			player.cheats = Add<PlayerCheats>(playerGo);
			player.inspector = Add<PlayerInspector>(playerGo);
			player.ik = Add<PlayerIK>(playerGo);
			player.djManager = Add<DJManager>(playerGo);
			player.overlayMode = Add<OverlayModeManager>(playerGo);
			// the look input: the player's PlayerInput sends its Look action to the handler on the same object (OnLook)
			player.altPlayerInput = Add<AltInputHandler>(playerGo);
			player.altPlayerInput.playerInput = Add<UnityEngine.InputSystem.PlayerInput>(playerGo);

			// The body that moves is the player's own object (the game reads the player's place from it), the camera rig under
			// it; the main camera is tagged as Unity's would be.
			GameObject body = playerGo;
			player.fpcontroller = Add<PlayerFirstPersonController>(body);
			GameObject rig = Obj("Camera Rig", body.transform, true);
			rig.transform.localPosition = 1.6f * Vector3.up; // the view at eye height over the feet
			player.camController = Add<FirstPersonCameraController>(rig);
			// the pivots the camera controller turns (yaw, then pitch under it), from straight up to straight down; the camera under them
			Transform yawPivot = Obj("Yaw Pivot", rig.transform, true).transform;
			Transform pitchPivot = Obj("Pitch Pivot", yawPivot, true).transform;
			Field(player.camController, "yawPivot", yawPivot);
			Field(player.camController, "pitchPivot", pitchPivot);
			Field(player.camController, "minPitchAngle", -90f);
			Field(player.camController, "maxPitchAngle", 90f);
			// the camera rig both controllers step and cast from: it follows the view (and leaves the body when it starts); the camera stays on the body here
			CameraRig camRig = Add<CameraRig>(Obj("Camera Follow", body.transform, true));
			camRig.followXfm = rig.transform;
			Field(player.camController, "camRig", camRig);
			Field(player.fpcontroller, "_camRig", camRig);
			// the screen shake of hits and blasts (it moves its own object, beside the camera here)
			Fill(Add<PerlinScreenShake>(Obj("Screen Shake", rig.transform, true)), 1);
			GameObject camGo = Obj("Main Camera", pitchPivot, true);
			camGo.tag = "MainCamera";
			player.cam = camGo.AddComponent<Camera>();
			// the aim source and the still camera (the M.O.L.E.'s aim) are the view; the field of view the settings set is on both cameras
			Field(player.fpcontroller, "playerAimSource", camGo.transform);
			player.stillCam = Obj("Still Camera", camGo.transform, true).AddComponent<Camera>();
			player.camController.fovChildren = new[] { player.cam, player.stillCam };
			// the player's headlamp (the game lights the one of this name when it starts) and its light
			Headlamp lamp = Add<Headlamp>(Obj("Good Headlamp", camGo.transform, true));
			GameObject beam = Obj("Headlamp Light", lamp.transform, true);
			beam.AddComponent<Light>();
			Field(lamp, "mainObj", beam);
			// the black overlay in front of the camera that a respawn fades through
			CameraOverlayFadeIn overlay = Add<CameraOverlayFadeIn>(Obj("Camera Overlay", camGo.transform, true));
			Field(overlay, "fadeTime", 0.5f);
			Fill(overlay, 1);
			Field(player.camController, "cam", player.cam);
			Field(player.fpcontroller, "_camController", player.camController);
			player.fpcontroller.cam = player.cam;

			GameObject uiCamGo = Obj("UI Camera", playerGo.transform, true);
			player.uiCamera = uiCamGo.AddComponent<Camera>();
			// the map's camera rig follows the player's body: yaw pivot, pitch pivot, then the camera pulled back by the zoom
			GameObject mapGo = Obj("Map Camera Rig", playerGo.transform, true);
			player.mapCam = Add<MapCameraController>(mapGo);
			CameraRig mapRig = Add<CameraRig>(mapGo);
			mapRig.followXfm = body.transform;
			Field(player.camController, "mapCamRig", mapRig);
			Transform yaw = Obj("Yaw Pivot", mapGo.transform, true).transform;
			Transform pitch = Obj("Pitch Pivot", yaw, true).transform;
			Field(player.mapCam, "yawPivot", yaw);
			Field(player.mapCam, "pitchPivot", pitch);
			player.mapCam.cam = Obj("Map Camera", pitch, true).AddComponent<Camera>();
			Field(player.mapCam, "mainController", player.camController);
			Field(player.mapCam, "maxPitchAngle", 90f); // looks straight down, as it starts and rests
			Field(player.mapCam, "mouseSensitivity", 180f); // degrees a drag of the screen's height turns the map

			// the music: one biome playlist (silent here) for the one biome
			player.djManager.biomePlaylists = new[] { new FMODAudioSource() };
			AudioScene.Events(player.djManager);
			// the screen's fade to black around a respawn or teleport (it turns its own object off between fades)
			CameraOverlayFadeIn fade = Add<CameraOverlayFadeIn>(Obj("Camera Overlay Fade", playerGo.transform, true));
			Field(fade, "fadeTime", 0.5f);
			Fill(fade, 1);
			// the builder's overlays (grid, markers, boxes): part of the player, linked by the builder's field; the erase and
			// replace highlights are effects on the main camera
			BuilderUI builderUI = Add<BuilderUI>(Obj("Builder UI", playerGo.transform, true));
			EraseModePostProcess erase = Add<EraseModePostProcess>(camGo);
			Field(erase, "camera", player.cam);
			ReplaceModePostProcess replace = Add<ReplaceModePostProcess>(camGo);
			Field(replace, "camera", player.cam);
			Field(builderUI, "eraseModePostProcess", erase);
			Field(builderUI, "replaceModePostProcess", replace);
			Fill(builderUI, 1);
			Field(player.builder, "_builderUI", builderUI);
			foreach (Component c in playerGo.GetComponents<Component>()) if (c is MonoBehaviour mb) Fill(mb, 2);
			Fill(player.fpcontroller, 2);
			// the body: a 1.8 m capsule, its centre at the legs' height over the feet (the origin); the feet the controller stands on, cast
			// from the centre of their sphere (its radius over the sole), and how far below them the ground is still stood on
			CapsuleCollider capsule = Get<CapsuleCollider>(player.fpcontroller, "bodyCollider");
			capsule.center = 0.9f * Vector3.up; capsule.height = 1.8f; capsule.radius = 0.4f;
			List<Transform> feet = new List<Transform> { Obj("Feet", body.transform, true).transform };
			feet[0].localPosition = Get<float>(player.fpcontroller, "groundSphereCastRadius") * Vector3.up;
			Field(player.fpcontroller, "snapToGroundSources", feet);
			Field(player.fpcontroller, "inclineRaycastSources", feet);
			Field(player.fpcontroller, "groundSnapping", 0.3f);
			// the player's body is on the Player layer; what it stands on, aims at, builds on (how far, through which camera) and snaps to
			foreach (Collider c in body.GetComponentsInChildren<Collider>(true)) c.gameObject.layer = LayerMask.NameToLayer("Player");
			Field(player.fpcontroller, "groundLayer", (LayerMask)LayerMask.GetMask("Default", "Destructible", "Constructable"));
			Field(player.fpcontroller, "aimLayer", (LayerMask)s_AimMask);
			Field(player.builder, "_defaultMask", (LayerMask)s_AimMask);
			Field(player.builder, "_snapMask", (LayerMask)LayerMask.GetMask("Snap"));
			Field(player.builder, "_buildAimRange", 15f);
			// a machine aimed at is reached as far as the player interacts; in erase mode as far as building reaches
			Field(player.builder, "_defaultBuildingInteractionRange", player.interaction.interactionRange);
			Field(player.builder, "_eraseModeInteractionRange", 15f);
			Field(player.builder, "cam", player.cam);
			Field(player.builder, "buildableMask", (LayerMask)LayerMask.GetMask("Constructable"));
			Field(player.interaction, "defaultMask", (LayerMask)s_AimMask);
			Field(player.interaction, "buildableMask", (LayerMask)LayerMask.GetMask("Constructable"));
			// the arms model's animation events (the tools' swing and impact) reach the game through this; its controller plays them
			Add<AnimatorEventCallbacks>(player.fpcontroller.armsAnimator.gameObject);
			player.fpcontroller.armsAnimator.runtimeAnimatorController = AssetLoader.Load<RuntimeAnimatorController>("Arms Animator");
			Fill(player.camController, 2);
			Fill(player.mapCam, 2);

			// The tools the player carries: one of each, each bound to its tool data (PickaxeInfo for the pickaxe ...);
			// they register with PlayerEquipment when they wake.
			System.Reflection.Assembly game = typeof(Player).Assembly;
			foreach (Type t in game.GetTypes().Where(t => !t.IsAbstract && typeof(Equipment).IsAssignableFrom(t)).OrderBy(t => t.Name))
			{
				Equipment e = (Equipment)playerGo.GetComponentInChildren(t, true);
				if (e == null)
				{
					e = (Equipment)Obj(t.Name, playerGo.transform, true).AddComponent(t);
					Fill(e, 1);
				}
				// the flashlight model (its light in it) and the model's material slots, the lens (the one its click swaps) among them
				if (e is Flashlight) { Get<GameObject>(e, "lightObj").transform.SetParent(Get<GameObject>(e, "mainObj").transform, false); Get<MeshRenderer>(e, "mr").sharedMaterials = new Material[Get<int>(e, "materialIndex") + 1]; }
				if (e.info != null) continue;
				Type infoType = game.GetType(t.Name + "Info");
				EquippableResourceInfo info = infoType != null ? (EquippableResourceInfo)AssetLoader.LoadAll(infoType).FirstOrDefault() : null;
				if (info != null) Field(e, "_info", info);
			}
			// the M.O.L.E.'s modes: their bit sizes (the first is taken when a mode is chosen) and the plane their aim locks to (the ground's)
			TerrainManipulator mole = playerGo.GetComponentInChildren<TerrainManipulator>(true);
			var ground = new TerrainManipulatorMode.LockPlaneConfiguration { normal = Vector3.up, up = Vector3.forward };
			foreach (TerrainManipulatorMode mode in new TerrainManipulatorMode[] { mole.addMode, mole.subtractMode, mole.flattenMode, mole.tunnelMode, mole.slopedTunnelMode, mole.fillMode })
				mode.dimensionsOptions = new[] { 3, 5 }.Select(n => new TerrainManipulatorMode.DimensionOption { dimensions = n * Vector3Int.one, namedSprite = new NamedSprite { displayName = n + "x" + n } }).ToList();
			Field(mole.addMode, "lockPlaneConfigurations", new List<TerrainManipulatorMode.LockPlaneConfiguration> { ground });
			Field(mole.subtractMode, "lockPlaneConfigurations", new List<TerrainManipulatorMode.LockPlaneConfiguration> { ground });
			Field(mole.tunnelMode, "lockPlaneConfiguration", ground);
			Field(mole.flattenMode, "lockPlaneConfiguration", ground);
			// the tunnel's molten-rock effect (a plug-in part the wiring leaves bare) holds its particles
			RFX1_ParticleGravityPoint molten = Get<RFX1_ParticleGravityPoint>(mole.tunnelMode, "moltenRockPrefab");
			molten.ps = molten.gameObject.AddComponent<ParticleSystem>();
			return playerGo;
		}

		// ----- Voxeland Scene: the voxel manager and its terrain prefab -----

		static void BuildVoxelandScene()
		{
			GameObject root = Obj("VoxelManager");
			VoxelManager vm = Add<VoxelManager>(root);
			// an active prefab, as in the project: the terrain the voxel manager makes from it wakes (its chunk colliders)
			GameObject prefab = AssetLoader.CreatePrefab("Voxeland");
			Voxeland vox = prefab.AddComponent<Voxeland>();
			Field(vm, "_prefabVoxeland", vox);
			Field(vm, "cracks", Add<VoxelCracksManager>(Obj("Voxel Cracks", root.transform, true)));
			Field(vm, "_actionUIManager", Add<VoxelActionUIManager>(Obj("Voxel Action UI", root.transform, true)));
			Fill(vm, 1);
			root.SetActive(true);
		}

		// ----- UI: the in-game interface -----

		static void BuildUIScene()
		{
			GameObject root = Obj("UI Manager");
			root.AddComponent<RectTransform>();
			Add<Canvas>(root);
			UIManager ui = Add<UIManager>(root);
			Add<UnityEngine.EventSystems.EventSystem>(Obj("EventSystem", root.transform, true));
			// The interface's parts register themselves with the UI manager when they wake (its run-time fields), and
			// every menu of the game is one of them: one of each.
			System.Reflection.Assembly game = typeof(UIManager).Assembly;
			List<Type> parts = new List<Type>();
			foreach (Type holder in new[] { typeof(UIManager), typeof(HUD) })
				foreach (System.Reflection.FieldInfo f in holder.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
					if (f.IsNotSerialized && typeof(MonoBehaviour).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && !parts.Contains(f.FieldType)) parts.Add(f.FieldType);
			foreach (Type t in game.GetTypes().Where(t => !t.IsAbstract && typeof(UIMenu).IsAssignableFrom(t)).OrderBy(t => t.Name))
				if (!parts.Contains(t)) parts.Add(t);
			// the carousel header first: the carousel menus reach it as they register
			parts.Remove(typeof(CarouselUI));
			parts.Insert(0, typeof(CarouselUI));
			foreach (Type t in parts)
			{
				GameObject go = Obj(t.Name, root.transform, true);
				Component c = go.AddComponent(t);
				Defaults(c);
				if (c is PauseMenu pause)
				{
					// the pause menu's own settings screen, its entries in PauseMenuOptions order, its save list rows
					Field(pause, "_settingsMenu", BuildSettingsMenu(go.transform));
					Field(pause, "menuSelections", MenuItems(go.transform, Enum.GetNames(typeof(PauseMenu.PauseMenuOptions))));
					Field(pause, "saveEntryPrefab", EntryPrefab<SaveDescriptionUI>("Save Entry"));
					Field(pause, "slotEntryPrefab", EntryPrefab<SlotUI>("Slot Entry"));
				}
				// the save icon's animation: one (blank) frame
				if (c is SaveNotification saving) Field(saving, "frames", new Sprite[1]);
				// each menu registers itself with the UI manager when it starts (none is a child of another menu's prefab)
				if (c is UIMenu uiMenu) Field(uiMenu, "_inSeparateScene", true);
				// each carousel menu takes its slot in the carousel by its type
				if (c is CarouselMenu carousel) carousel.menuType = CarouselType(t);
				// the notification bar has an icon per carousel menu
				if (c is NotificationUI bar) FillArray(bar, "icons", game.GetTypes().Count(t => !t.IsAbstract && typeof(CarouselMenu).IsAssignableFrom(t)), UIDepth);
				// the variants bar: a slot for each variant of the builder with the most
				if (t.Name == "VariantsUI") FillArray(c, "m_items", GameAssets.One<GameDefines>().resources.OfType<BuilderInfo>().Max(b => b.numVariations), UIDepth);
				Fill(c, UIDepth);
			}
			Fill(ui, UIDepth);
			// the map menu's view of the map: a press on it turns the map camera (its listener hands the press on)
			Add<MapViewInputListener>(Obj("Map View", root.GetComponentInChildren<MapMenuUI>(true).transform, true));
			// the cursor's canvas is the screen's size (the held stack's icon is placed on it by the pointer's screen position)
			Get<RectTransform>(root.GetComponentInChildren<MouseUICanvas>(true), "canvas").sizeDelta = new Vector2(Screen.width, Screen.height);
			// the map's canvas (no menu: it waits for the map menu, then turns the map camera on)
			Fill(Add<MapHUD>(Obj("MapHUD", root.transform, true)), UIDepth);
			// the teleporter menu is no MachineMenuUI (it registers as a plain menu): the scene puts it in its machine type's slot
			List<UIMenu> machineMenus = Get<List<UIMenu>>(ui, "machineMenus");
			while (machineMenus.Count <= (int)MachineTypeEnum.TeleporterPad) machineMenus.Add(null);
			machineMenus[(int)MachineTypeEnum.TeleporterPad] = root.GetComponentInChildren<TeleporterUI>(true);
			// the mini-games HUD has a score panel per team
			foreach (MultiplayerGamesHUD mpHud in root.GetComponentsInChildren<MultiplayerGamesHUD>(true)) FillArray(mpHud, "m_uiTeams", 4, UIDepth);
			// the player's own inventory grid: the grid the inventory pages navigate and the inventory window shows
			foreach (InventoryPageUI page in root.GetComponentsInChildren<InventoryPageUI>(true))
			{
				JoystickNavContainer nav = Get<JoystickNavContainer>(page, "inventoryNav");
				if (nav != null && nav.invs.Count == 0) nav.invs.Add(PlayerGrid(page.transform));
			}
			foreach (PlayerInventoryUI window in root.GetComponentsInChildren<PlayerInventoryUI>(true))
				if (Get<BaseResourceGridUI>(window, "playerInventoryGridUI") == null) Field(window, "playerInventoryGridUI", PlayerGrid(window.transform));
			// each machine screen with inventories: a grid for each of the machine's inventories it shows (its "...InventoryIndices"
			// from 0 up; the player's grid is the inventory window's), and its button prompts' layout group
			foreach (MonoBehaviour menu in root.GetComponentsInChildren<MonoBehaviour>(true))
			{
				Type shown = menu.GetType().GetNestedTypes().FirstOrDefault(n => n.IsEnum && n.Name.EndsWith("InventoryIndices"));
				if (shown != null)
					foreach (int i in Enum.GetValues(shown))
						if (i >= 0) Get<JoystickNavContainer>(menu, "inventoryMenus").invs.Add(InventoryGrid(menu.transform, i));
			}
			// the assembler's recipe picker
			foreach (AssemblerUI assembler in root.GetComponentsInChildren<AssemblerUI>(true))
			{
				PickerResourceGrid picker = Add<PickerResourceGrid>(Obj("Recipe Picker Grid", assembler.transform, true));
				Fill(picker, UIDepth);
				Get<JoystickNavContainer>(assembler, "pickerMenus").invs.Add(picker);
			}
			foreach (Component prompts in root.GetComponentsInChildren<ControllerInventoryButtonPrompts>(true).Concat<Component>(root.GetComponentsInChildren<MKBInventoryButtonPrompts>(true)))
				Add<FastLayoutGroup>(prompts.gameObject);
			foreach (RecipePageUI page in root.GetComponentsInChildren<RecipePageUI>(true)) RecipeTabs(page);
			foreach (TechTreeUI tech in root.GetComponentsInChildren<TechTreeUI>(true))
			{
				// a production terminal's group, laid out in the tree's scroll view
				GameObject group = Get<GameObject>(tech, "productionTerminalGroupPrefab");
				group.AddComponent<RectTransform>();
				Fill(group.AddComponent<TechTreePTGroup>(), 1);
				ScrollRect view = Add<ScrollRect>(tech.GridUI.gameObject);
				view.viewport = Get<RectTransform>(tech.GridUI, "viewport");
				view.content = Get<RectTransform>(tech.GridUI, "scrollContent");
				Get<RectTransform>(tech, "productionTerinalGroupParent").SetParent(view.content, false);
			}
			// the journal's task card shows its pin as an image
			foreach (JournalUI journal in root.GetComponentsInChildren<JournalUI>(true))
				Get<CanvasGroup>(Get<JournalTaskEntryCard>(journal, "entryCardPrefab"), "pinnedImage").gameObject.AddComponent<Image>();
			// the pause menu's list of a custom game's overrides: a row (backdrop, name, value) and the list's scrollbar
			foreach (OverriddenGameModeSettingsUI overrides in root.GetComponentsInChildren<OverriddenGameModeSettingsUI>(true))
			{
				GameObject row = Get<GameObject>(overrides, "m_itemPrefab");
				row.AddComponent<RectTransform>();
				row.AddComponent<Image>();
				foreach (string label in new[] { "Name", "Value" }) Obj(label, row.transform, true).AddComponent<TextMeshProUGUI>();
				ScrollRect scroll = Get<ScrollRect>(overrides, "m_scrollRect");
				scroll.verticalScrollbar = Add<Scrollbar>(Obj("Scrollbar", scroll.transform, true));
			}
			// the M.O.L.E.'s mode menu: a row (label, its buttons' layout group) and a button (image, label)
			foreach (MoleUI mole in root.GetComponentsInChildren<MoleUI>(true))
			{
				mole.rowPrefab.AddComponent<RectTransform>();
				Obj("Label", mole.rowPrefab.transform, true).AddComponent<TextMeshProUGUI>();
				Obj("Buttons", mole.rowPrefab.transform, true).AddComponent<HorizontalLayoutGroup>();
				mole.buttonPrefab.AddComponent<RectTransform>();
				mole.buttonPrefab.AddComponent<Button>().image = mole.buttonPrefab.AddComponent<Image>();
				Obj("Label", mole.buttonPrefab.transform, true).AddComponent<TextMeshProUGUI>();
			}
			// the HUD inspector's panels: the label and value rows and the meters their code indexes
			foreach (InspectorUI hud in root.GetComponentsInChildren<InspectorUI>(true))
			{
				foreach ((string panel, int rows) in new[] { ("inserterInspector", 3), ("generatorInspector", 3), ("waterWheelInspector", 2), ("monorailDepotInspector", 2) })
					foreach (string texts in new[] { "labels", "values" }) FillArray(Get<Component>(hud, panel), texts, rows, UIDepth);
				foreach (Component meter in new[] { Get<Component>(hud, "monorailDepotInspector"), Get<AccumulatorInspector>(hud, "accumulatorInspector").machineStats })
				{
					Field(meter, "meters", new[] { Obj("Meter", meter.transform, true) });
					FillArray(meter, "meterFills", 1, UIDepth);
				}
			}
			root.SetActive(true);
		}

		/// <summary>A scene from the UI scene list: menus loaded beside the game (none is needed by the flow).</summary>
		static void BuildExtraUIScene(string name)
		{
			GameObject root = Obj(name + " Root");
			root.AddComponent<RectTransform>();
			root.SetActive(true);
		}

		static InventoryGridUI PlayerGrid(Transform parent) { return InventoryGrid(parent, Inventory.PLAYER_INV_IND); }

		/// <summary>A grid of one inventory (by its index: the player's, or one of a machine's).</summary>
		static InventoryGridUI InventoryGrid(Transform parent, int index)
		{
			InventoryGridUI grid = Add<InventoryGridUI>(Obj("Inventory Grid " + index, parent, true));
			Field(grid, "_inventoryIndex", index);
			Fill(grid, UIDepth);
			return grid;
		}

		/// <summary>The recipe page's category tabs: one per recipe header, in the headers' order (a tab's index is its header's).</summary>
		static void RecipeTabs(RecipePageUI page)
		{
			System.Collections.IList units = Get<System.Collections.IList>(Get<TabFilterUI>(page, "filterUI"), "filterUnits");
			foreach (SchematicsHeader header in GameAssets.One<GameDefines>().schematicsHeaderEntries.OrderBy(h => h.order))
			{
				GameObject tab = Obj(header.title + " Tab", page.transform, true);
				object unit = Activator.CreateInstance(units.GetType().GetGenericArguments()[0], true);
				Field(unit, "filterType", header);
				Field(unit, "_mainXfm", tab.transform);
				Field(unit, "_mouseInteraction", Add<MouseInteraction>(tab));
				foreach (string mask in new[] { "selectedMask", "leftUnselectedMask", "rightUnselectedMask" }) Field(unit, mask, Add<CanvasGroup>(Obj(mask, tab.transform, true)));
				units.Add(unit);
			}
		}

		static CarouselMenu.CarouselMenuType CarouselType(Type menu)
		{
			if (menu == typeof(InventoryAndCraftingUI)) return CarouselMenu.CarouselMenuType.Crafting;
			if (menu == typeof(MapMenuUI)) return CarouselMenu.CarouselMenuType.Echosketch;
			foreach (CarouselMenu.CarouselMenuType k in Enum.GetValues(typeof(CarouselMenu.CarouselMenuType)))
				if (k != CarouselMenu.CarouselMenuType.None && menu.Name.StartsWith(k.ToString())) return k;
			return CarouselMenu.CarouselMenuType.Guide;
		}

		/// <summary>How deep the interface's own nested views are made (menus hold pages hold rows hold slots).</summary>
		const int UIDepth = 5;

		// ----- Level scenes: the biome (terrain extent, biome and voxel data) and the spawn points -----

		static void BuildLevelScene(LevelDefinition level, string sceneName, bool main)
		{
			if (!main)
			{
				Obj(sceneName + " Root", null, true);
				return;
			}
			// the scene's objects as the level's data lists them (assets/Level/<scene>SceneObjects.txt): the biome (terrain size,
			// biome and voxel data), the spawn point and the prebuilt machines, each component's fields applied as the loader reads them
			List<GameObject> objects = new List<GameObject>();
			using (System.Text.Json.JsonDocument doc = System.Text.Json.JsonDocument.Parse(AssetLoader.Load<TextAsset>(sceneName + "SceneObjects").text))
				foreach (System.Text.Json.JsonElement o in doc.RootElement.GetProperty("objects").EnumerateArray())
				{
					GameObject go = Obj(o.GetProperty("name").GetString());
					go.transform.position = JsonUtility.FromJson<Vector3>(o.GetProperty("position").GetRawText());
					foreach (System.Text.Json.JsonElement c in o.GetProperty("components").EnumerateArray())
					{
						Component component = go.AddComponent(GameAssets.FindType(c.GetProperty("$type").GetString()));
						Defaults(component);
						AssetLoader.Apply(component, c.GetRawText());
					}
					objects.Add(go);
				}
			Vector3 spawn = objects.First(go => go.GetComponent<PlayerSpawnLocation>() != null).transform.position;
			ScanProps.Build(spawn);
			// A protected area (the terrain tools and explosives leave it be): x and z 40..49, y 10..29.
			GameObject zoneGo = Obj("Protected Area");
			zoneGo.transform.position = new Vector3(45f, 20f, 45f);
			zoneGo.transform.localScale = new Vector3(10f, 20f, 10f);
			Add<ProtectionZone>(zoneGo);

			foreach (ResourceGatePlacement gate in objects.Select(go => go.GetComponent<ResourceGatePlacement>()).Where(g => g != null)) LevelObjects.GatePanel(gate);
			foreach (GameObject go in objects) go.SetActive(true);
			zoneGo.SetActive(true);
			LevelObjects.Build(spawn);
		}
	}
}
