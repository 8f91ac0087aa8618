// Stands in for the Voxeland 5 plug-in (Voxeland).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Voxeland5
{
	/// <summary>
	/// A voxel terrain. Its blocks are kept in data (block coordinates are relative to the
	/// object's position); chunks are reported loaded as soon as they are asked for, and no mesh
	/// is built: the chunks' colliders are one ChunkCollider that the physics queries walk.
	/// </summary>
	public class Voxeland : MonoBehaviour
	{
		public enum SizeMode { Static, DynamicInfinite }

		public static List<Voxeland> instances = new List<Voxeland>();

		public Data data;
		public Material material;
		public BlockTypeList landTypes = new BlockTypeList();
		/// <summary>The game's Biome this terrain belongs to (a game type, so held as dynamic).</summary>
		public dynamic biome;
		public Highlight highlight;
		public bool isEditorMode;

		public SizeMode playmodeSizeMode = SizeMode.Static;
		public float terrainSize = 1000;
		public int chunkSize = 30;

		public int relaxIterations = 2;
		public float relaxStrength = 1;

		public bool genAroundPlayer;
		public bool guiDistancesFullControl;
		public int guiDistancesMax = 250;
		public int areaGenerateRange = 150;
		public int areaRemoveRange = 200;
		public int createRange = 150;
		public int removeRange = 200;
		public int voxelHiRange = 50;
		public int voxelLoRange = 150;
		public int voxelRemoveRange = 200;
		public int collisionRange = 50;
		/// <summary>Set to have the next Update switch every rebuilt chunk in at once.</summary>
		public bool forceImmediateSwitch;

		Dictionary<Coord, Chunk> chunks = new Dictionary<Coord, Chunk>();

		void Awake()
		{
			// A copy made by Instantiate keeps the data and settings but gets its own chunks and block type list.
			chunks = new Dictionary<Coord, Chunk>();
			landTypes = landTypes == null ? new BlockTypeList() : landTypes.Copy();
			if (GetComponent<ChunkCollider>() == null) gameObject.AddComponent<ChunkCollider>();
			// a terrain outlives the scene it was made in (the loading screen's); its owner destroys the ones left over
			DontDestroyOnLoad(gameObject);
		}

		void OnEnable()
		{
			if (!instances.Contains(this))
				instances.Add(this);
		}

		void OnDisable()
		{
			instances.Remove(this);
		}

		/// <summary>Runs the finished work's callbacks; rebuilt chunks need no switching in, as none is drawn.</summary>
		public void Update()
		{
			forceImmediateSwitch = false;
			ThreadWorker.CheckForCallback();
		}

		/// <summary>Marks every chunk rebuilt from data.</summary>
		public void Rebuild()
		{
			foreach (var chunk in chunks.Values)
				chunk.version++;
			ThreadWorker.WorkDone();
		}

		/// <summary>Marks the chunks over the blocks min..max (inclusive) rebuilt from data.</summary>
		public void RefreshWithinBounds(Vector3Int min, Vector3Int max)
		{
			foreach (var chunk in ChunksWithin(min, max))
				chunk.version++;
			ThreadWorker.WorkDone();
		}

		/// <summary>Whether every chunk over the blocks min..max (inclusive) is loaded; they load as soon as they are asked for.</summary>
		public bool CheckIfLoadedWithinBounds(Vector3Int min, Vector3Int max)
		{
			foreach (var chunk in ChunksWithin(min, max))
			{
				if (!chunk.loaded)
					return false;
			}
			return true;
		}

		/// <summary>
		/// The first solid block the ray meets (in block coordinates) and the face it enters by;
		/// dir above 5 when none is met within removeRange. Blocks are tested in data, not against
		/// colliders, so the layer mask plays no part.
		/// </summary>
		public CoordDir PointOut(Ray ray, int layerMask)
		{
			if (data == null)
				return new CoordDir(false);
			Vector3 origin = ray.origin - transform.position;
			Vector3 direction = ray.direction;
			int x = Mathf.FloorToInt(origin.x), y = Mathf.FloorToInt(origin.y), z = Mathf.FloorToInt(origin.z);
			int stepX = Math.Sign(direction.x), stepY = Math.Sign(direction.y), stepZ = Math.Sign(direction.z);
			float nextX = Boundary(origin.x, x, stepX, direction.x), nextY = Boundary(origin.y, y, stepY, direction.y), nextZ = Boundary(origin.z, z, stepZ, direction.z);
			float deltaX = stepX == 0 ? float.PositiveInfinity : Math.Abs(1 / direction.x);
			float deltaY = stepY == 0 ? float.PositiveInfinity : Math.Abs(1 / direction.y);
			float deltaZ = stepZ == 0 ? float.PositiveInfinity : Math.Abs(1 / direction.z);
			byte face = CoordDir.none;
			float travelled = 0;
			while (travelled <= Math.Max(removeRange, 1))
			{
				if (data.GetBlock(x, y, z) < Data.emptyByte)
					return new CoordDir(x, y, z, face);
				if (nextX <= nextY && nextX <= nextZ)
				{
					x += stepX;
					travelled = nextX;
					nextX += deltaX;
					face = stepX > 0 ? (byte)3 : (byte)2;
				}
				else if (nextY <= nextZ)
				{
					y += stepY;
					travelled = nextY;
					nextY += deltaY;
					face = stepY > 0 ? (byte)1 : (byte)0;
				}
				else
				{
					z += stepZ;
					travelled = nextZ;
					nextZ += deltaZ;
					face = stepZ > 0 ? (byte)5 : (byte)4;
				}
			}
			return new CoordDir(false);
		}

		static float Boundary(float origin, int cell, int step, float direction)
		{
			if (step == 0)
				return float.PositiveInfinity;
			float edge = step > 0 ? cell + 1 : cell;
			return (edge - origin) / direction;
		}

		IEnumerable<Chunk> ChunksWithin(Vector3Int min, Vector3Int max)
		{
			int size = Math.Max(chunkSize, 1);
			int minX = FloorDiv(Math.Min(min.x, max.x), size), maxX = FloorDiv(Math.Max(min.x, max.x), size);
			int minZ = FloorDiv(Math.Min(min.z, max.z), size), maxZ = FloorDiv(Math.Max(min.z, max.z), size);
			var result = new List<Chunk>();
			for (int cx = minX; cx <= maxX; cx++)
			{
				for (int cz = minZ; cz <= maxZ; cz++)
				{
					var coord = new Coord(cx, 0, cz);
					if (!chunks.TryGetValue(coord, out Chunk chunk))
					{
						chunk = new Chunk(coord, size);
						chunks.Add(coord, chunk);
					}
					result.Add(chunk);
				}
			}
			return result;
		}

		static int FloorDiv(int v, int size)
		{
			return v >= 0 ? v / size : (v - size + 1) / size;
		}
	}
}
