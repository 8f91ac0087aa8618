// Stands in for TextMesh Pro's TMPro.TMP_FontAsset (a font asset, referenced by name; no glyphs headless).
using UnityEngine;

namespace TMPro
{
	public class TMP_FontAsset : ScriptableObject
	{
	}
}
