// Stands in for Triangle.NET's meshing (TriangleNet.Meshing): a mesher that Delaunay-triangulates a polygon's points (Bowyer-Watson). Segment constraints and quality refinement are not applied.
using System;
using System.Collections.Generic;
using TriangleNet.Geometry;

namespace TriangleNet.Meshing
{
	/// <summary>Segment and hull constraints (not applied by this mesher).</summary>
	public class ConstraintOptions
	{
	}

	/// <summary>Quality refinement (not applied by this mesher).</summary>
	public class QualityOptions
	{
	}

	public interface IMesh
	{
		ICollection<Vertex> Vertices { get; }
		ICollection<ITriangle> Triangles { get; }
	}

	public interface ITriangulator
	{
		IMesh Triangulate(IList<Vertex> points);
	}

	class Triangle : ITriangle
	{
		public readonly Vertex[] v;

		public Triangle(Vertex a, Vertex b, Vertex c)
		{
			v = new[] { a, b, c };
		}

		public Vertex GetVertex(int index) => v[index];

		public bool CircumcircleContains(Point p)
		{
			double ax = v[0].X - p.X, ay = v[0].Y - p.Y;
			double bx = v[1].X - p.X, by = v[1].Y - p.Y;
			double cx = v[2].X - p.X, cy = v[2].Y - p.Y;
			double det = (ax * ax + ay * ay) * (bx * cy - cx * by) - (bx * bx + by * by) * (ax * cy - cx * ay) + (cx * cx + cy * cy) * (ax * by - bx * ay);
			double orient = (v[1].X - v[0].X) * (v[2].Y - v[0].Y) - (v[2].X - v[0].X) * (v[1].Y - v[0].Y);
			return orient > 0 ? det > 0 : det < 0;
		}
	}

	class Mesh : IMesh
	{
		public ICollection<Vertex> Vertices { get; } = new List<Vertex>();
		public ICollection<ITriangle> Triangles { get; } = new List<ITriangle>();
	}

	/// <summary>Bowyer-Watson: add the points one by one to a triangulation inside a super triangle.</summary>
	class BowyerWatson : ITriangulator
	{
		public IMesh Triangulate(IList<Vertex> points)
		{
			Mesh mesh = new Mesh();
			if (points.Count < 3)
				return mesh;
			double minX = double.MaxValue, minY = double.MaxValue, maxX = -double.MaxValue, maxY = -double.MaxValue;
			foreach (Vertex p in points)
			{
				minX = Math.Min(minX, p.X); minY = Math.Min(minY, p.Y);
				maxX = Math.Max(maxX, p.X); maxY = Math.Max(maxY, p.Y);
			}
			double d = Math.Max(maxX - minX, maxY - minY) * 20 + 1, mx = (minX + maxX) / 2, my = (minY + maxY) / 2;
			Vertex s0 = new Vertex(mx - d, my - d), s1 = new Vertex(mx + d, my - d), s2 = new Vertex(mx, my + d);
			List<Triangle> tris = new List<Triangle> { new Triangle(s0, s1, s2) };
			foreach (Vertex p in points)
			{
				List<Triangle> bad = tris.FindAll(t => t.CircumcircleContains(p));
				List<(Vertex, Vertex)> edges = new List<(Vertex, Vertex)>();
				foreach (Triangle t in bad)
					for (int i = 0; i < 3; i++)
					{
						Vertex a = t.v[i], b = t.v[(i + 1) % 3];
						int shared = edges.FindIndex(e => (e.Item1 == b && e.Item2 == a) || (e.Item1 == a && e.Item2 == b));
						if (shared >= 0) edges.RemoveAt(shared); else edges.Add((a, b));
					}
				tris.RemoveAll(t => bad.Contains(t));
				foreach ((Vertex a, Vertex b) in edges)
					tris.Add(new Triangle(a, b, p));
				mesh.Vertices.Add(p);
			}
			foreach (Triangle t in tris)
				if (Array.IndexOf(t.v, s0) < 0 && Array.IndexOf(t.v, s1) < 0 && Array.IndexOf(t.v, s2) < 0)
					mesh.Triangles.Add(t);
			return mesh;
		}
	}

	public class GenericMesher
	{
		readonly ITriangulator triangulator;

		public GenericMesher() : this(new BowyerWatson())
		{
		}

		public GenericMesher(ITriangulator triangulator)
		{
			this.triangulator = triangulator;
		}

		public IMesh Triangulate(IPolygon polygon, ConstraintOptions options, QualityOptions quality)
		{
			return triangulator.Triangulate(polygon.Points);
		}
	}
}
