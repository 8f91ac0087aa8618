/*
 * Extension helpers for meshing and triangle geometry. Every Triangulate overload builds a new
 * GenericMesher and forwards the polygon, passing null for any constraint or quality options it
 * does not take. Contains runs a point-in-triangle test on the triangle's three vertices, and
 * Bounds grows a rectangle to cover them.
 */
using TriangleNet.Meshing;

namespace TriangleNet.Geometry
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// A fresh mesher is created per call, so no state carries over between triangulations.
        /// </summary>
        public static IMesh Triangulate(this IPolygon polygon)
        {
            var mesher = new GenericMesher();

            return mesher.Triangulate(polygon, null, null);
        }

        public static IMesh Triangulate(this IPolygon polygon,
            ConstraintOptions options)
        {
            var mesher = new GenericMesher();

            return mesher.Triangulate(polygon, options, null);
        }

        public static IMesh Triangulate(this IPolygon polygon,
            QualityOptions quality)
        {
            var mesher = new GenericMesher();

            return mesher.Triangulate(polygon, null, quality);
        }

        public static IMesh Triangulate(this IPolygon polygon,
            ConstraintOptions options, QualityOptions quality)
        {
            var mesher = new GenericMesher();

            return mesher.Triangulate(polygon, options, quality);
        }

        public static IMesh Triangulate(this IPolygon polygon,
            ConstraintOptions options, QualityOptions quality, ITriangulator triangulator)
        {
            // Only this overload hands a caller-chosen triangulator to the mesher's constructor.
            var mesher = new GenericMesher(triangulator);

            return mesher.Triangulate(polygon, options, quality);
        }

        // http://stackoverflow.com/questions/2049582/how-to-determine-a-point-in-a-2d-triangle
        public static bool Contains(this ITriangle triangle, Point p)
        {
            return triangle.Contains(p.X, p.Y);
        }

        // http://stackoverflow.com/questions/2049582/how-to-determine-a-point-in-a-2d-triangle
        public static bool Contains(this ITriangle triangle, double x, double y)
        {
            Vertex p0 = triangle.GetVertex(0);
            Vertex p1 = triangle.GetVertex(1);
            Vertex p2 = triangle.GetVertex(2);

            var ab = new Point(p1.X - p0.X, p1.Y - p0.Y);
            var ac = new Point(p2.X - p0.X, p2.Y - p0.Y);
            var ap = new Point(x - p0.X, y - p0.Y);

            var nAb = new Point(-ab.Y, ab.X);
            var nAc = new Point(-ac.Y, ac.X);

            // Writing ap = v·ab + w·ac and dotting with nAc, which is perpendicular to ac, removes
            // the w term, and likewise for w. Example: vertices (0,0),(1,0),(0,1) and point
            // (0.25,0.25) give v = -0.25/-1 = 0.25 and w = 0.25/1 = 0.25.
            double v = DotProduct(ap, nAc) / DotProduct(ab, nAc);
            double w = DotProduct(ap, nAb) / DotProduct(ac, nAb);

            // The comparisons are inclusive, so points on an edge or corner count as inside; the
            // example's v+w = 0.5 passes.
            return v >= 0 && w >= 0 && (v + w) <= 1;
        }

        public static Rectangle Bounds(this ITriangle triangle)
        {
            var result = new Rectangle();

            for (int i = 0; i < 3; ++i)
            {
                // The rectangle is expanded by each of the three vertices in turn.
                result.Expand(triangle.GetVertex(i));
            }

            return result;
        }

        internal static double DotProduct(Point p, Point q)
        {
            return p.X * q.X + p.Y * q.Y;
        }
    }
}
