/*
 * Builds a tube mesh and a chain of capsule colliders along a cubic Bezier curve whose four
 * control points are kept in local space. RebuildForHandles stores the points, then rewrites
 * vertex positions and normals and moves the colliders; both steps sample the curve through
 * GetBezierPt. CreateMesh builds the index buffer and UVs once, lazily, on the first vertex
 * update. Later updates rewrite only positions, normals and bounds, and the vertex and triangle
 * counts stay fixed from creation.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class BezierCableMesh : MonoBehaviour
{
    [SerializeField] private float wireRadius = 0.05f;
    [SerializeField] private int numBezierSegments = 20;
    [SerializeField] private int numberFacesAround = 6;

    /// <summary>
    /// The curve's control points, in this object's local space. Every sampling method reads them,
    /// so they must be set before the mesh or colliders are updated.
    /// </summary>
    private Vector3 nodeA, nodeB, nodeAHandle, nodeBHandle;

    [SerializeField] private MeshFilter meshFilter;
    public MeshRenderer renderer;
    public CapsuleCollider[] colliders;
    private Mesh mesh;
    /// <summary>
    /// Set in CreateMesh and reused by UpdateMeshVerts. After changing the segment or face counts,
    /// the mesh must be recreated so these counts match.
    /// </summary>
    private int numVerts;
    private int numTris;

    public void RebuildForHandles(Vector3 start, Vector3 startHandle, Vector3 endHandle, Vector3 end)
    {
        nodeA = start;
        nodeAHandle = startHandle;
        nodeBHandle = endHandle;
        nodeB = end;
        // Mesh first, then colliders; both read the points stored just above.
        UpdateMeshVerts();
        UpdateColliders();
    }

    /// <summary>
    /// Interpolation runs from 0 at the start point to 1 at the end point, as the mesh and collider
    /// code use it.
    /// </summary>
    public Vector3 GetBezierPt(float interpolation, out Vector3 tangent)
    {
        tangent = nodeA.BezierTangent(nodeAHandle, nodeBHandle, nodeB, interpolation);
        return nodeA.Bezier(nodeAHandle, nodeBHandle, nodeB, interpolation);
    }
    
    public Vector3 GetBezierPt(float interpolation)
    {
        return nodeA.Bezier(nodeAHandle, nodeBHandle, nodeB, interpolation);
    }

    /// <summary>
    /// Splits the 0..1 interpolation range evenly among the colliders and widens each span so that
    /// neighbours overlap.
    /// </summary>
    private void UpdateColliders()
    {
        // The straight distance between the end points stands in for the curve length when the
        // radius is turned into an interpolation amount.
        var totalPathLength = WELVEREL_Utils.Distance(nodeA, nodeB);
        var wireRadiusAsFloatInterpolation = wireRadius / totalPathLength;

        for (var i = 0; i < colliders.Length; i++)
        {
            // Example: a length of 10, a radius of 0.05 and 4 colliders give 0.005, so collider 1
            // spans 0.2475 to 0.5025. Clamping keeps the first and last spans inside 0..1.
            var start = Mathf.Clamp01(((float)i / colliders.Length) - wireRadiusAsFloatInterpolation * 0.5f);
            var end = Mathf.Clamp01(((i + 1.0f) / colliders.Length) + wireRadiusAsFloatInterpolation * 0.5f);

            // Sampled points are local, so they are moved to world space before the collider
            // transforms are placed.
            var point1 = transform.TransformPoint(this.GetBezierPt(start));
            var point2 = transform.TransformPoint(this.GetBezierPt(end));


            // Each capsule sits at the midpoint of its chord, turns its forward axis along that
            // chord and is as tall as the chord is long.
            var midpoint = point1.LerpUnclamped(point2, 0.5f);
            var dir = point1.DirectionTo(point2);
            var height = WELVEREL_Utils.Distance(point1, point2);

            var col = colliders[i];

            col.transform.position = midpoint;
            col.transform.forward = dir;
            col.height = height;
            col.radius = wireRadius;
        }
    }

    public void SetColliderRefs(in GenericMachineInstanceRef newRef)
    {
        foreach (var col in colliders)
        {
            // Indexer assignment, so calling again replaces the entry for each collider instead of
            // failing on a duplicate key.
            PropStreaming.MachineColliderManager.gameObjectToColliderInformation[col.gameObject] = new PropStreaming.ColliderInformation()
            {
                InteractionType = InteractableType.None,
                MachineInstanceRef = newRef,
                SoundType = SoundType.Default
            };
        }
    }

    private void CreateMesh()
    {
        mesh = new Mesh();

        // Each ring has one extra vertex so the seam gets both u = 0 and u = 1. With 20 segments
        // and 6 faces that is 21 × 7 = 147 vertices and 720 indices, or 240 triangles.
        numVerts = (numBezierSegments + 1) * (numberFacesAround + 1);
        numTris = 6 * numBezierSegments * (numberFacesAround);

        var verts = new Vector3[numVerts];
        var tris = new int[numTris];
        var uvs = new Vector2[numVerts];
        var ptr = 0;
        var triangle = 0;
        int v0, v1, v2, v3;
        for (var i = 0; i <= numBezierSegments; i++)
        {
            var interpolation = i / ((float)numBezierSegments);

            for (var j = 0; j <= numberFacesAround; j++)
            {
                var uv = new Vector2((float)j / numberFacesAround, interpolation);
                uvs[ptr++] = uv;

                // A quad is emitted for each vertex after the first ring, except the seam
                // duplicate, joining it to the matching vertex of the previous ring.
                if (i > 0 && j < numberFacesAround)
                {
                    // v1 is the vertex just written and v0 is the same column one ring back; v2
                    // and v3 are the next column on each of those rings.
                    v0 = ptr - numberFacesAround - 2;
                    v1 = ptr - 1;
                    v2 = v0 + 1;
                    v3 = ptr;

                    tris[triangle++] = v1;
                    tris[triangle++] = v2;
                    tris[triangle++] = v0;
                    tris[triangle++] = v1;
                    tris[triangle++] = v3;
                    tris[triangle++] = v2;
                }
            }
        }

        // Positions are still all zero here; UpdateMeshVerts below fills them in.
        mesh.SetVertices(verts);
        mesh.SetTriangles(tris, 0);
        mesh.SetUVs(0, uvs);

        // mesh is non-null by now, so this takes the update branch and does not call CreateMesh
        // again.
        UpdateMeshVerts();

        meshFilter.mesh = mesh;
    }

    [ContextMenu("Clear Mesh And Rebuild")]
    private void ClearMeshAndRebuild()
    {
        mesh = null;
        CreateMesh();
    }

    [ContextMenu("Refresh Verts")]
    private void UpdateMeshVerts()
    {
        if (mesh == null)
        {
            CreateMesh();
        }

        else
        {
            var verts = new Vector3[numVerts];
            var norms = new Vector3[numVerts];
            var ptr = 0;

            float angle;
            for (var i = 0; i <= numBezierSegments; i++)
            {
                var interpolation = i / ((float)numBezierSegments);
                var ptPos = GetBezierPt(interpolation, out var tangent);

                for (var j = 0; j <= numberFacesAround; j++)
                {
                    // The ring's frame is built at right angles to the tangent, with world up as
                    // reference.
                    var faceXDir = Vector3.Cross(tangent, Vector3.up).normalized;
                    var faceYDir = Vector3.Cross(faceXDir, tangent).normalized;

                    // At j = numberFacesAround the angle is 2π, which puts the seam vertex on top
                    // of the first one in the ring.
                    angle = Mathf.PI * 2 * j / numberFacesAround;
                    var vertDirIn = faceXDir * Mathf.Cos(angle) + faceYDir * Mathf.Sin(angle);

                    // Normals point straight out from the curve, so the surface shades as a round
                    // tube.
                    norms[ptr] = vertDirIn;

                    var vertPtPos = ptPos + wireRadius * vertDirIn;

                    verts[ptr++] = vertPtPos;
                }

            }

            mesh.SetVertices(verts);
            mesh.SetNormals(norms);
            // Positions changed while the topology did not, so bounds must be refreshed for
            // culling.
            mesh.RecalculateBounds();
        }
    }
}
