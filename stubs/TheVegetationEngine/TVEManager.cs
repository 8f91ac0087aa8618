// Stands in for The Vegetation Engine's TVEManager (TheVegetationEngine): the vegetation volume holds its rebuild request; nothing is drawn.
using UnityEngine;

namespace TheVegetationEngine
{
	public class TVEGlobalVolume
	{
		/// <summary>Set when the instanced elements must be gathered again.</summary>
		public bool rebuildInstancedElements;
	}

	public class TVEManager
	{
		static TVEManager s_Instance;

		public static TVEManager Instance => s_Instance ??= new TVEManager();

		public TVEGlobalVolume globalVolume = new TVEGlobalVolume();
	}
}
