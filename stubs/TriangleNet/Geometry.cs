// Stands in for Triangle.NET's geometry types (TriangleNet.Geometry): points, vertices, rectangles, polygons and triangles; the rest of the namespace (ExtensionMethods) is in src/TriangleNet.
using System.Collections.Generic;

namespace TriangleNet.Geometry
{
	public class Point
	{
		public double X;
		public double Y;

		public Point(double x, double y)
		{
			X = x;
			Y = y;
		}
	}

	public class Vertex : Point
	{
		public Vertex(double x, double y) : base(x, y)
		{
		}
	}

	/// <summary>An axis-aligned box; a new one is empty and grows to take in the points given to Expand.</summary>
	public class Rectangle
	{
		public double Left = double.MaxValue;
		public double Bottom = double.MaxValue;
		public double Right = -double.MaxValue;
		public double Top = -double.MaxValue;

		public void Expand(Point p)
		{
			if (p.X < Left) Left = p.X;
			if (p.X > Right) Right = p.X;
			if (p.Y < Bottom) Bottom = p.Y;
			if (p.Y > Top) Top = p.Y;
		}
	}

	public interface IPolygon
	{
		List<Vertex> Points { get; }
	}

	public interface ITriangle
	{
		Vertex GetVertex(int index);
	}
}
