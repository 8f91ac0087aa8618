// The level's scannable props: a tech scan and a recipe fragment, as a level's baked streamed props are.
using UnityEngine;
using static Host.Wiring;

namespace Host
{
	/// <summary>Two scannable props near the spawn point (type ids 3 and 4), each with the scannable data of that name.</summary>
	public static class ScanProps
	{
		public const ushort TECH_TYPE = 3, FRAGMENT_TYPE = 4;

		/// <summary>Where each prop stands in the streamed props (set when the level scene is built).</summary>
		public static PropStreaming.InstanceLookup techLookup, fragmentLookup;

		public static void Build(Vector3 spawn)
		{
			techLookup = Prop("Inventory Tech Scan", "Scannable Inventory Tech", TECH_TYPE, spawn + new Vector3(3, 0, -3));
			fragmentLookup = Prop("Lightning Rod Fragment", "Scannable Lightning Rod Fragment", FRAGMENT_TYPE, spawn + new Vector3(-3, 0, -3));
		}

		static PropStreaming.InstanceLookup Prop(string name, string scannable, ushort typeId, Vector3 pos)
		{
			GameObject go = Obj(name);
			StreamableData data = Add<StreamableData>(go);
			data.displayName = name;
			data.uniqueID = typeId;
			data.hasFrobbable = true;
			data.isScannable = true;
			data.scannableData = AssetLoader.Load<ScannableData>(scannable);
			// the frob a held scan meets: a box of the scannable's bounds
			data.collisionData = LevelObjects.Box(data.scannableData.boundsSize, data.scannableData.boundsCenter);
			Matrix4x4 matrix = Matrix4x4.TRS(pos, Quaternion.identity, Vector3.one);
			int chunk = VoxelManager.GetChunkId(pos);
			data.registeredID = "Valley " + name;
			data.spawnDataCollections = new[] { new PropStreaming.SpawnDataCollection {
				spawnData = new[] { new PropStreaming.SpawnData { matrix = matrix, rot = Quaternion.identity, scale = 1f,
					lookup = new PropStreaming.InstanceLookup { chunkID = chunk, typeID = typeId, instanceIndex = 0 },
					voxelAssoc = new VoxelAssociations { surfaceVoxels = new Vector3Int[0], buildVoxels = new Vector3Int[0] } } },
				propStates = new[] { new PropStreaming.PropState { isAlive = true } },
				streamableData = data,
				chunkIDs = new[] { chunk } } };
			go.SetActive(true);
			return data.spawnDataCollections[0].spawnData[0].lookup;
		}
	}
}
