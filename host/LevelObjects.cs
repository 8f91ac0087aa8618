// The level's interactables: what the level scene holds for the player to pick up, open and use.
using System.Collections.Generic;
using UnityEngine;
using static Host.Wiring;

namespace Host
{
	/// <summary>
	/// The world objects of the level's first scene that the player interacts with: a pickup, a door opened with a key
	/// item, and a research pedestal. Each near the spawn point, made inactive and activated with the scene.
	/// </summary>
	public static class LevelObjects
	{
		public const string PICKUP_ID = "Valley Scrap Pickup", DOOR_ID = "Valley Door";

		public static void Build(Vector3 spawn)
		{
			GameObject pickupGo = Obj("Scrap Pickup");
			pickupGo.transform.position = spawn + new Vector3(2, 0, 0);
			Add<SphereCollider>(pickupGo);
			Interaction pickup = Add<Interaction>(pickupGo);
			Fill(pickup, 1);
			pickup.registeredID = PICKUP_ID;
			Field(pickup, "_interactionType", Interaction.InteractionType.Pickup);
			Field(pickup, "_rewards", new List<Reward> { new Reward { info = AssetLoader.Load<ResourceInfo>("Scrap Ore"), quantity = 3 } });

			GameObject doorGo = Obj("Door");
			doorGo.transform.position = spawn + new Vector3(0, 0, 4);
			Add<BoxCollider>(doorGo);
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
			PedestalInteraction pedestal = Add<PedestalInteraction>(pedestalGo);
			Fill(pedestal, 1);
			// the pedestal's mesh with its glow material slot
			Get<MeshRenderer>(pedestal, "pedestalMR").materials = new Material[1];

			pickupGo.SetActive(true);
			doorGo.SetActive(true);
			pedestalGo.SetActive(true);
		}
	}
}
