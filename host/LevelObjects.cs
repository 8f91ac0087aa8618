// The level's interactables: what the level scene holds for the player to pick up, open and use.
using System.Collections.Generic;
using UnityEngine;
using static Host.Wiring;

namespace Host
{
	/// <summary>
	/// The world objects of the level's first scene that the player interacts with: a pickup, a door opened with a key
	/// item, and a research pedestal near the spawn point, tagged as the player's aim looks for; a solar crystal, the
	/// lightning bounds, the panels of the level's gates, a hatch and a log terminal, and a pond.
	/// Each made inactive and activated with the scene.
	/// </summary>
	public static class LevelObjects
	{
		public const string PICKUP_ID = "Valley Scrap Pickup", DOOR_ID = "Valley Door", HATCH_ID = "Valley Hatch", LOG_ID = "Valley Log Terminal";

		public static void Build(Vector3 spawn)
		{
			GameObject pickupGo = Obj("Scrap Pickup");
			pickupGo.transform.position = spawn + new Vector3(2, 0, 0);
			Add<SphereCollider>(pickupGo);
			pickupGo.tag = "IInteractable";
			Interaction pickup = Add<Interaction>(pickupGo);
			Fill(pickup, 1);
			pickup.registeredID = PICKUP_ID;
			Field(pickup, "_interactionType", Interaction.InteractionType.Pickup);
			Field(pickup, "_rewards", new List<Reward> { new Reward { info = AssetLoader.Load<ResourceInfo>("Scrap Ore"), quantity = 3 } });

			GameObject doorGo = Obj("Door");
			doorGo.transform.position = spawn + new Vector3(0, 0, 4);
			Add<BoxCollider>(doorGo);
			doorGo.tag = "IInteractable";
			Interaction door = Add<Interaction>(doorGo);
			Fill(door, 1);
			door.registeredID = DOOR_ID;
			Field(door, "_interactionType", Interaction.InteractionType.ToggleObject);
			Field(door, "_toggleObject", Obj("Door Panel", doorGo.transform, true));
			door.keyItemRequired = AssetLoader.Load<KeyItemData>("Key Elevator Pass");
			door.consumesKeyItem = true;

			GameObject pedestalGo = Obj("Research Pedestal");
			pedestalGo.transform.position = spawn + new Vector3(-3, 0, 0);
			Add<BoxCollider>(pedestalGo);
			pedestalGo.tag = "IInteractable";
			PedestalInteraction pedestal = Add<PedestalInteraction>(pedestalGo);
			Fill(pedestal, 1);
			// the pedestal's mesh with its glow material slot
			Get<MeshRenderer>(pedestal, "pedestalMR").materials = new Material[1];
			// its hum is an FMOD event (an art-less one)
			Get<SyncAudioSource>(pedestal, "humLoop").audioParams.eventReference = new FMODUnity.EventReference { Guid = new FMOD.GUID { Data1 = 1 } };

			// a hatch whose animator the player toggles, and a log terminal that plays a dialogue
			Field(Interactable("Hatch", HATCH_ID, Interaction.InteractionType.ToggleAnimator, spawn + new Vector3(0, 0, -4)), "_toggleAnimator", Obj("Hatch Lid", null, true).AddComponent<Animator>());
			Field(Interactable("Log Terminal", LOG_ID, Interaction.InteractionType.TriggerDialogue, spawn + new Vector3(5, 0, 0)), "_dialogue", AssetLoader.Load<NarrativeEntryData>("Narrative Crash Log"));

			Prop("Boulders", "Destructible Boulder", 1, spawn + new Vector3(4, 0, 4));
			Prop("Kindlevine Plants", "Destructible Kindlevine Plant", 2, spawn + new Vector3(-4, 0, 4));

			// a solar crystal: solar panels within its radius make power
			GameObject crystalGo = Obj("Solar Crystal");
			crystalGo.transform.position = new Vector3(18f, 21f, 18f); // on the ground (y 20)
			SolarEntity crystal = Add<SolarEntity>(crystalGo);
			crystal.powerRadius = 6f;
			crystal.powerOutput = 40f;

			// the box lightning strikes in (its scale in voxels): x 50..59, y 15..34, z 20..29
			GameObject stormGo = Obj("Lightning Bounds");
			stormGo.transform.position = new Vector3(55f, 25f, 25f);
			stormGo.transform.localScale = new Vector3(10f, 20f, 10f);
			Fill(Add<LightningBounds>(stormGo), 1);

			// a pond for water wheels: a layer of water on the ground (y 20) over x 32..37, z 54..59, registered with the grid
			// before it stamps the level's water (GridManager.Init)
			LakePolygon pond = Add<LakePolygon>(Obj("Pond", null, true));
			for (int x = 32; x <= 37; x++)
				for (int z = 54; z <= 59; z++) pond.waterVoxels.Add(new Vector3Int(x, 20, z));
			GridManager.instance.RegisterLake(pond);

			pickupGo.SetActive(true);
			doorGo.SetActive(true);
			pedestalGo.SetActive(true);
			crystalGo.SetActive(true);
			stormGo.SetActive(true);
		}

		/// <summary>An interactable of that kind the player's aim finds (tagged, with a collider), active.</summary>
		static Interaction Interactable(string name, string id, Interaction.InteractionType type, Vector3 pos)
		{
			GameObject go = Obj(name);
			go.transform.position = pos;
			Add<BoxCollider>(go);
			go.tag = "IInteractable";
			Interaction interaction = Add<Interaction>(go);
			Fill(interaction, 1);
			interaction.registeredID = id;
			Field(interaction, "_interactionType", type);
			go.SetActive(true);
			return interaction;
		}

		/// <summary>
		/// A gate machine of the level's scene objects (its PreBuiltMachine, built as the level loads, configured by its
		/// ResourceGatePlacement): the two linked as the editor links them (OnValidate), and the panel in front of it the
		/// player presses to open the gate's menu.
		/// </summary>
		public static void GatePanel(ResourceGatePlacement placement)
		{
			Call(placement, "OnValidate");
			GameObject panel = Obj(placement.name + " Panel", null, true);
			panel.transform.position = placement.prebuilt.pos + new Vector3(0.5f, 1.5f, -0.5f);
			Add<BoxCollider>(panel);
			panel.tag = "IInteractable";
			placement.interactions = new List<MachineMenuInteraction> { Add<MachineMenuInteraction>(panel) };
		}

		/// <summary>One box collider of that size and centre, on the prop (the prop's own matrix places it in the world).</summary>
		internal static StreamableData.ColliderData[] Box(Vector3 size, Vector3 center)
		{
			return new[] { new StreamableData.ColliderData { colliderType = 0, colliderSize = size, colliderOffset = center, matrix = Matrix4x4.identity, rot = Quaternion.identity, scale = Vector3.one } };
		}

		/// <summary>One destructible prop of that data, placed in the streamed props as a level's baked frill data is.</summary>
		static void Prop(string name, string destructible, ushort typeId, Vector3 pos)
		{
			GameObject go = Obj(name);
			StreamableData data = Add<StreamableData>(go);
			data.displayName = name;
			data.uniqueID = typeId;
			data.isDestructible = true;
			data.destructibleData = AssetLoader.Load<DestructibleData>(destructible);
			data.hasFrobbable = true;
			data.boundsSize = data.destructibleData.boundsSize;
			data.boundsCenter = data.destructibleData.boundsCenter;
			Matrix4x4 matrix = Matrix4x4.TRS(pos, Quaternion.identity, Vector3.one);
			data.collisionData = Box(data.boundsSize, data.boundsCenter);
			int chunk = VoxelManager.GetChunkId(pos);
			data.registeredID = "Valley " + name;
			data.spawnDataCollections = new[] { new PropStreaming.SpawnDataCollection {
				spawnData = new[] { new PropStreaming.SpawnData { matrix = matrix, rot = Quaternion.identity, scale = 1f,
					lookup = new PropStreaming.InstanceLookup { chunkID = chunk, typeID = typeId, instanceIndex = 0 },
					// it stands on the voxel below it (digging that breaks it too) and fills the voxels of its bounds (as a frill's are found)
					voxelAssoc = new VoxelAssociations { surfaceVoxels = new[] { Vector3Int.FloorToInt(pos) + Vector3Int.down }, buildVoxels = new List<Vector3Int>(VoxelManager.GetVoxelsInBounds(data.GetBounds(matrix, 1f), 0.5f)).ToArray() } } },
				propStates = new[] { new PropStreaming.PropState { currentHealth = (byte)data.destructibleData.startHealth, isAlive = true } },
				streamableData = data,
				chunkIDs = new[] { chunk } } };
			go.SetActive(true);
		}
	}
}
