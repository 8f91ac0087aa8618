// Stands in for Unity's UnityEngine.LayerMask (layer bit masks and the project's layer names).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public partial struct LayerMask
	{
		[SerializeField] int m_Bits;

		// The engine's built-in layers and the game's layers (UsedLayers in src/); other names get a free slot when first asked for.
		static readonly string[] s_Names = new string[32];
		static readonly object s_Lock = new object();

		static LayerMask()
		{
			s_Names[0] = "Default";
			s_Names[1] = "TransparentFX";
			s_Names[2] = "Ignore Raycast";
			s_Names[4] = "Water";
			s_Names[5] = "UI";
			s_Names[8] = "Player";
			s_Names[11] = "Interactable";
			s_Names[12] = "CSG";
			s_Names[21] = "Constructable";
			s_Names[25] = "Player Ignored Destructible";
			s_Names[26] = "Snap";
			s_Names[29] = "Destructible";
		}

		public int value { get { return m_Bits; } set { m_Bits = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Bits; }
		public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Bits = intVal; return m; }

		public static string LayerToName(int layer)
		{
			if (layer < 0 || layer > 31) return "";
			lock (s_Lock) return s_Names[layer] ?? "";
		}

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			lock (s_Lock)
			{
				for (int i = 0; i < 32; i++) if (s_Names[i] == layerName) return i;
				for (int i = 8; i < 32; i++)
				{
					if (s_Names[i] == null)
					{
						s_Names[i] = layerName;
						return i;
					}
				}
			}
			return -1;
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames)
			{
				int layer = NameToLayer(n);
				if (layer != -1) mask |= 1 << layer;
			}
			return mask;
		}
	}
}
