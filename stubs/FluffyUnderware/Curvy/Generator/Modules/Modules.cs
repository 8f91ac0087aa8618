// Stands in for Curvy Splines' generator modules (FluffyUnderware.Curvy.Generator.Modules): rasterized path, volume spots and created game objects; each holds its output.
using System.Collections.Generic;
using UnityEngine;

namespace FluffyUnderware.Curvy.Generator.Modules
{
	public class BuildRasterizedPath : MonoBehaviour
	{
		public CGPath Path = new CGPath();
	}

	public class BuildVolumeSpots : MonoBehaviour
	{
		public CGSpots SimulatedSpots = new CGSpots();
	}

	public class CGGameObjectResourceCollection
	{
		public List<Transform> Items = new List<Transform>();
	}

	public class CreateGameObject : MonoBehaviour
	{
		public CGGameObjectResourceCollection GameObjects = new CGGameObjectResourceCollection();
	}
}
