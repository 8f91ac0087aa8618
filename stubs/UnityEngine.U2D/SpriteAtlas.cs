// Stands in for Unity's UnityEngine.U2D.SpriteAtlas (a set of sprites looked up by name).
using System.Collections.Generic;

namespace UnityEngine.U2D
{
	public class SpriteAtlas : Object
	{
		[SerializeField] List<Sprite> m_PackedSprites = new List<Sprite>();

		// The atlas's sprite with that name, or null when it holds none.
		public Sprite GetSprite(string name)
		{
			foreach (Sprite s in m_PackedSprites)
				if (s != null && s.name == name) return s;
			return null;
		}
	}
}
