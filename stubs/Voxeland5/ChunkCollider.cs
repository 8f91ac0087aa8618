// Stands in for the Voxeland 5 plug-in's chunk colliders: the terrain's surface as the physics queries meet it.
using UnityEngine;

namespace Voxeland5
{
	/// <summary>
	/// The collision surface of a terrain's chunks, on the terrain's object (its layer and tag): every solid block as a
	/// unit cube (block x spans x..x+1 from the terrain's position), met from the empty side only, as a surface mesh is.
	/// A moving sphere stops its radius short of the face it meets; an overlap meets any solid block.
	/// </summary>
	public class ChunkCollider : MeshCollider
	{
		/// <summary>How far a query walks the blocks at most.</summary>
		const float k_MaxWalk = 512f;

		internal override Bounds LocalBox()
		{
			Voxeland land = GetComponent<Voxeland>();
			float size = land != null ? land.terrainSize : 0f;
			return new Bounds(new Vector3(size, size, size) * 0.5f, new Vector3(size, size, size));
		}

		internal override bool Cast(Vector3 origin, Vector3 dir, float radius, float maxDistance, out float distance, out Vector3 point, out Vector3 normal, out bool inside)
		{
			distance = 0f; point = origin; normal = Vector3.zero; inside = false;
			Voxeland land = GetComponent<Voxeland>();
			if (land == null || land.data == null) return false;
			Vector3 o = origin - transform.position;
			int x = Mathf.FloorToInt(o.x), y = Mathf.FloorToInt(o.y), z = Mathf.FloorToInt(o.z);
			int sx = dir.x > 0 ? 1 : dir.x < 0 ? -1 : 0, sy = dir.y > 0 ? 1 : dir.y < 0 ? -1 : 0, sz = dir.z > 0 ? 1 : dir.z < 0 ? -1 : 0;
			float nx = Next(o.x, x, sx, dir.x), ny = Next(o.y, y, sy, dir.y), nz = Next(o.z, z, sz, dir.z);
			float dx = sx == 0 ? float.PositiveInfinity : Mathf.Abs(1f / dir.x), dy = sy == 0 ? float.PositiveInfinity : Mathf.Abs(1f / dir.y), dz = sz == 0 ? float.PositiveInfinity : Mathf.Abs(1f / dir.z);
			bool wasSolid = land.data.GetBlock(x, y, z) < Data.emptyByte;
			float limit = Mathf.Min(maxDistance + radius * 2f, k_MaxWalk);
			while (true)
			{
				float t;
				Vector3 n;
				if (nx <= ny && nx <= nz) { x += sx; t = nx; nx += dx; n = new Vector3(-sx, 0, 0); }
				else if (ny <= nz) { y += sy; t = ny; ny += dy; n = new Vector3(0, -sy, 0); }
				else { z += sz; t = nz; nz += dz; n = new Vector3(0, 0, -sz); }
				if (t > limit) return false;
				bool solid = land.data.GetBlock(x, y, z) < Data.emptyByte;
				if (solid && !wasSolid)
				{
					float stop = Mathf.Max(0f, t - radius / Mathf.Max(1e-4f, -Vector3.Dot(n, dir)));
					if (stop > maxDistance) return false;
					distance = stop;
					point = origin + dir * t;
					normal = n;
					return true;
				}
				wasSolid = solid;
			}
		}

		/// <summary>Against the solid blocks (unit cubes, as Cast meets them) in the query's bounds.</summary>
		internal override bool Overlaps(OverlapShape s)
		{
			Voxeland land = GetComponent<Voxeland>();
			if (land == null || land.data == null) return false;
			Vector3 o = transform.position;
			Bounds b = s.bounds;
			Vector3Int min = Vector3Int.FloorToInt(b.min - o), max = Vector3Int.FloorToInt(b.max - o);
			for (int x = min.x; x <= max.x; x++)
				for (int y = min.y; y <= max.y; y++)
					for (int z = min.z; z <= max.z; z++)
					{
						if (land.data.GetBlock(x, y, z) >= Data.emptyByte) continue;
						Bounds cube = new Bounds(o + new Vector3(x + 0.5f, y + 0.5f, z + 0.5f), Vector3.one);
						if (s.Meets(cube.ClosestPoint)) return true;
					}
			return false;
		}

		static float Next(float origin, int cell, int step, float direction)
		{
			if (step == 0) return float.PositiveInfinity;
			return ((step > 0 ? cell + 1 : cell) - origin) / direction;
		}
	}
}
