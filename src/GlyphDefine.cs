/// <summary>
/// Names the sprite in a controller's glyph atlas that shows one of its input elements
/// (elementId; a negative id matches none).
/// </summary>
[System.Serializable]
public struct GlyphDefine
{
	public string glyphName;

	public int elementId;
}
