/*
 * Serializable settings for one grass type: blade size and random variation, meshes, textures with
 * a UV rectangle, placement options, color tint, and specular and gloss multiplier/variation
 * pairs.
 */
using UnityEngine;
using System;

namespace Voxeland5
{
	[Serializable]
	public class GrassType
	{
		public string name = "Grass";

		public float height = 1;
		public float width = 1;
		public float incline = 0.1f;
		public float random = 0.1f;

		public Texture2D icon;

		public MeshWrapper[] meshes;

		public Texture2D mainTex;
		public Vector4 uvRect = new Vector4(0, 0, 1, 1);
		public Texture2D bumpMap;
		public Texture2D specSmoothMap;
		public Texture2D sssVanishMap;

		public float elevation;

		public bool onlyTopLevel = true;

		public float heightRandom = 0.1f;
		public float uniformSizeRandom = 0.1f;

		public bool normalsFromTerrain;
		public Color colorTint = Color.white;

		public float specularM = 1;
		public float specularV;
		public float glossinessM = 1;
		public float glossinessV;
	}
}
