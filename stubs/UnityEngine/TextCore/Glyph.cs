// Stands in for Unity's UnityEngine.TextCore (GlyphMetrics, GlyphRect): glyph sizes that are held as set.
namespace UnityEngine.TextCore
{
	public struct GlyphMetrics
	{
		public float width { get; set; }
		public float height { get; set; }
		public float horizontalBearingX { get; set; }
		public float horizontalBearingY { get; set; }
		public float horizontalAdvance { get; set; }

		public GlyphMetrics(float width, float height, float bearingX, float bearingY, float advance)
		{
			this.width = width;
			this.height = height;
			horizontalBearingX = bearingX;
			horizontalBearingY = bearingY;
			horizontalAdvance = advance;
		}
	}

	public struct GlyphRect
	{
		public int x { get; set; }
		public int y { get; set; }
		public int width { get; set; }
		public int height { get; set; }

		public GlyphRect(int x, int y, int width, int height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}
}
