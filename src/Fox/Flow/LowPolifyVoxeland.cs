/*
 * Reshapes the vertex array of a Voxeland chunk mesh in place to give it a low-poly look, using
 * settings from the component registered for that Voxeland. Each enabled component registers
 * itself and its Voxeland's current rotation in two static dictionaries. The external hook
 * LowPolyMesh looks the component up and runs two passes over the faces. The first pass pushes
 * chosen corners of upward faces in or out and records their new positions. The second pass uses
 * those positions to move side and center vertices back onto straight lines between the corners.
 * The second pass depends on the complete set from the first, so the passes cannot be merged.
 */
using System.Collections.Generic;
using UnityEngine;
using Voxeland5;

namespace Fox.Flow
{
	/// <summary>
	/// Runs in edit mode as well, so the registry and rotations also stay current while editing.
	/// </summary>
	[ExecuteInEditMode]
	public class LowPolifyVoxeland : MonoBehaviour
	{
		#region Variables
		#region private

		/// <summary>
		/// When false, LowPolyMesh returns at once and the vertex array is left untouched.
		/// </summary>
		[Header("Settings")]
		[Tooltip("Makes Enable the whole transformation")]
		[SerializeField]
		private bool UseLowPolyMesh = true;
		/// <summary>
		/// Added to the sum of a face's x, y and z coordinates before each modulo test, so the same
		/// coordinates always give the same choice.
		/// </summary>
		[Space]
		[Tooltip("The Seed for the Randomization, if any Randomization is used")]
		[SerializeField]
		private int HighPolyIncreaseRandomizationSeed = 123456;

		[Header("Edges")]
		[Tooltip("If using Edge Transformation the Edges gets transformed outside or inside of the blocks")]
		[SerializeField]
		private bool UseEdgesTransformation = true;
		/// <summary>
		/// A face qualifies when (coords + seed) % value == 0, and 0 means every face qualifies.
		/// With 1, every face qualifies; with 2, about half.
		/// </summary>
		[Tooltip("Lower means more chance of edges having a Introverted or Extroverted shape")]
		[SerializeField]
		[Range(0, 6)]
		private byte HighPolyIncreaseEdges = 1;
		/// <summary>
		/// Flags that select which corners (a, b, c, d) of a qualifying upward face may be moved.
		/// </summary>
		[Space]
		[Tooltip("Edges which are gets effected by the Edge Transformation")]
		[SerializeField]
		private Edges RelativeEdges = Edges.C;
		[Tooltip("Multiplier to create Edges which goes inside the shape")]
		[SerializeField]
		[Range(0, 1.5f)]
		private float IntrovertedEdgeValueMultiplier = .5f;
		[Tooltip("Multiplier to create Edges which goes outside the shape")]
		[SerializeField]
		[Range(0, 3f)]
		private float ExtrovertedEdgeValueMultiplier = 1;

		[Header("Flat Look")]
		[Tooltip("If using Flat Surface the faces are not rounded anymore")]
		[SerializeField]
		private bool UseFlatSurface = true;
		/// <summary>
		/// The default of 0 makes every face pass the flat-surface test in the second pass.
		/// </summary>
		[Tooltip("Lower means more chance of having a flat surface on the blocks")]
		[SerializeField]
		[Range(0, 6)]
		private byte HighPolyIncreaseFlatSurface;

		// Used for instanced Voxeland the target to work on consinstently
		[HideInInspector]
		public Voxeland _voxeland;

		/// <summary>
		/// Powers of two, so values can be combined and tested with HasFlag.
		/// </summary>
		[System.Flags]
		public enum Edges
		{
			A = 1,
			B = 2,
			C = 4,
			D = 8
		}
		#endregion


		#region Static Variables

		/// <summary>
		/// Both dictionaries are keyed by the same Voxeland and are added to and removed from
		/// together, so a key in instances always has a rotation.
		/// </summary>
		private static Dictionary<Voxeland, LowPolifyVoxeland> instances = new Dictionary<Voxeland, LowPolifyVoxeland>();
		private static Dictionary<Voxeland, Quaternion> voxelandRotations = new Dictionary<Voxeland, Quaternion>();

		#endregion
		#endregion


		#region Unity Methods
		protected void Awake()
		{
			CheckForInstances();
		}
		protected void OnEnable()
		{
			CheckForInstances();
		}
		/// <summary>
		/// OnDisable and OnDestroy both unregister, and the next OnEnable or LateUpdate registers
		/// again.
		/// </summary>
		protected void OnDisable()
		{
			RemoveInstance();
		}
		protected void OnDestroy()
		{
			RemoveInstance();
		}
		/// <summary>
		/// Runs every frame so the stored rotation follows the Voxeland's transform and a destroyed
		/// registrant gets replaced.
		/// </summary>
		protected void LateUpdate()
		{
			CheckForInstances();
		}
		#endregion


		#region Custom Functions
		/// <summary>
		/// Function to add instances of this class stored in a static dictionary which makes it accesabile by any inherited class
		/// </summary>
		private void CheckForInstances()
		{
			// Checking for Instances
			if (this._voxeland == null)
			{
				// Prefers a Voxeland on the same GameObject and falls back to the first one found
				// in the scene.
				this._voxeland = this.GetComponent<Voxeland>();
				if (this._voxeland == null)
				{
					this._voxeland = FindObjectOfType<Voxeland>();
				}
			}

			if (this._voxeland != null && instances.ContainsKey(this._voxeland) == false)
			{
				instances.Add(this._voxeland, this);
				voxelandRotations.Add(this._voxeland, this._voxeland.transform.rotation);
			}
			else if (this._voxeland != null && instances.ContainsKey(this._voxeland) == true)
			{
				// Unity's null check is also true for a destroyed component, so a dead entry is
				// taken over. A live entry from another component is kept.
				if (instances[this._voxeland] == null)
				{
					instances[this._voxeland] = this;
				}

				// The rotation is refreshed even when another component owns the entry.
				voxelandRotations[this._voxeland] = this._voxeland.transform.rotation;
			}
		}
		/// <summary>
		/// Remmoving an instance from the static Dictionary
		/// </summary>
		private void RemoveInstance()
		{
			// With no Voxeland found there is no key to remove.
			if (this._voxeland == null)
			{
				return;
			}

			if (instances.ContainsKey(this._voxeland) == true)
			{
				instances.Remove(this._voxeland);
			}
			if (voxelandRotations.ContainsKey(this._voxeland) == true)
			{
				voxelandRotations.Remove(this._voxeland);
			}
		}
		/// <summary>
		/// Returns null when no component is registered for the given Voxeland.
		/// </summary>
		public static LowPolifyVoxeland GetValidInstance(Voxeland voxeland)
		{
			if (instances.ContainsKey(voxeland))
			{
				return instances[voxeland];
			}

			return null;
		}

		// Function for creating a lp mesh
		public static void LowPolyMesh(ChunkMesh.Face[] faces, Vector3[] verts, Voxeland voxeland)
		{
			LowPolifyVoxeland currentLPV = GetValidInstance(voxeland);

			// Unity's null check also covers a registered component that has since been destroyed.
			if (currentLPV == null ||
				(currentLPV != null && currentLPV.UseLowPolyMesh == false))
			{
				return;
			}

			// The lookup cannot fail, because any key in instances also has a rotation.
			currentLPV.LPFaceCalulation(faces, verts, voxelandRotations[voxeland]);
		}

		private void LPFaceCalulation(ChunkMesh.Face[] faces, Vector3[] verts, Quaternion voxelandRotation)
		{
			// Each quaternion turns Vector3.forward into one axis direction rotated with the
			// Voxeland, so faces of a rotated terrain are offset along its own axes.
			Quaternion up = voxelandRotation * Quaternion.LookRotation(Vector3.up);
			Quaternion down = voxelandRotation * Quaternion.LookRotation(Vector3.down);
			Quaternion right = voxelandRotation * Quaternion.LookRotation(Vector3.right);
			Quaternion left = voxelandRotation * Quaternion.LookRotation(Vector3.left);
			Quaternion forward = voxelandRotation * Quaternion.LookRotation(Vector3.forward);
			Quaternion backward = voxelandRotation * Quaternion.LookRotation(-Vector3.forward);
			// The editeTrianges are used to identify if it has already has been edited
			HashSet<Vector3> editedTriangles = new HashSet<Vector3>(); 

			// first round for the curves on the edges
			for (int i = 0; i < faces.Length; i++)
			{
				ChunkMesh.Face currentFace = faces[i];

				// Getting the always same rotation for corriction
				Quaternion faceRotation;
				this.CalculateRotations(currentFace, out faceRotation, up, down, right, left, forward, backward);


				bool isRatio;
				Vector3 faceCenter;
				// Editing the Traingles and Edges
				this.EditTrianglesEdges(currentFace, verts, editedTriangles, faceRotation, out isRatio, out faceCenter);
			}

			// second round for the faces to be flat and editing the center
			for (int i = 0; i < faces.Length; i++)
			{
				// Runs only after every face has finished the first pass, because a corner may be
				// moved by a neighbouring face that comes later in the array.
				ChunkMesh.Face currentFace = faces[i];

				// Editing Edges sides and making it flat and editing the center
				bool isRatio;
				this.EditEdgeSidesAndCenters(currentFace, verts, editedTriangles, out isRatio);
			}
		}

		/// <summary>
		/// Maps dir 0 to 5 onto up, down, right, left, forward and backward. Any other value leaves
		/// the identity rotation.
		/// </summary>
		private void CalculateRotations(ChunkMesh.Face face, out Quaternion faceRotation, Quaternion up, Quaternion down, Quaternion right, Quaternion left, Quaternion forward, Quaternion backward)
		{
			// Getting the always same rotation for corriction
			faceRotation = Quaternion.identity;
			// Up is correct
			if (face.coord.dir == 0)
			{
				faceRotation = up;
			}
			// Down is correct
			if (face.coord.dir == 1)
			{
				faceRotation = down;
			}
			// Right is correct
			if (face.coord.dir == 2)
			{
				faceRotation = right;
			}
			// Left forward is correct
			if (face.coord.dir == 3)
			{
				faceRotation = left;
			}
			// Foward is correct
			if (face.coord.dir == 4)
			{
				faceRotation = forward;
			}
			// Back is correct
			if (face.coord.dir == 5)
			{
				faceRotation = backward;
			}
		}
		private void EditTrianglesEdges(ChunkMesh.Face face, Vector3[] verts, HashSet<Vector3> editedTriangles, Quaternion faceRot, out bool IsRatio, out Vector3 faceCenter)
		{
			// The corners' mean distance from their centroid, scaled by 0.001. For a unit square
			// this is 0.707 * 0.001 = 0.000707.
			float adjustedDistance = this.getAverageDistanceToMidPoint(verts[face.cornerNums.a], verts[face.cornerNums.b], verts[face.cornerNums.c], verts[face.cornerNums.d]) * 0.001f;

			// Making sure that the distance is not too small and lets the sides disappear
			if (adjustedDistance < 0.05f)
			{
				// Any result below 0.05 becomes 0.15. The mean distance must be at least 50 to
				// keep its scaled value, so for small faces the offset is fixed at 0.15.
				adjustedDistance = 0.15f;
			}

			// Simplifying to get the center exactly in the middle while able to stil use sub blocks
			faceCenter = verts[face.centerNum] + faceRot * (-Vector3.forward * adjustedDistance);

			// This is not the actual coord, but slighty modified, to randomise it in a repetitive way
			int coords = (face.coord.x + face.coord.y + face.coord.z);

			// The zero check short-circuits before the modulo, which would otherwise divide by
			// zero. Example: coord (3,0,4) gives 7, and 7 + 123456 = 123463. With
			// HighPolyIncreaseEdges 1 the face qualifies; with 2 it does not (remainder 1).
			IsRatio = (HighPolyIncreaseEdges == 0 || ((coords + HighPolyIncreaseRandomizationSeed) % HighPolyIncreaseEdges == 0));
			if (UseEdgesTransformation == false)
			{
				return;
			}

			// Edges are going inside or ouside, Round 1
			bool extrovert = (coords + HighPolyIncreaseRandomizationSeed) % 2 == 0;

			// Parity of the same sum picks the direction: 123463 is odd, so that face is
			// introverted.
			if (IsRatio)
			{
				// Checking if the selected condition for edges
				if (extrovert == true && this.ExtrovertedEdgeValueMultiplier < 0.01f ||
					extrovert == false && this.IntrovertedEdgeValueMultiplier < 0.01f)
				{
					return;
				}

				// Only faces with dir 0 have their corners moved.
				if (face.coord.dir != 0)
				{
					return;
				}

				// Checking for existing Edge in StaticList
				if (this.RelativeEdges.HasFlag(Edges.A) == true && editedTriangles.Contains(verts[face.cornerNums.a]) == false)
				{
					// The corner's distance to the offset face center, plus 0.001.
					float extrovertedEdge = Vector3.Distance(verts[face.cornerNums.a], faceCenter) + 0.001f;

					// Rotating forward by this look rotation gives the unit direction from the
					// center to the corner.
					Quaternion lookRot = Quaternion.LookRotation(verts[face.cornerNums.a] - faceCenter);
					// The corner moves by distance * multiplier * 0.5, outward when extroverted
					// and inward when introverted. Example: distance 0.8 with multiplier 1 moves
					// it 0.4005 outward. With multiplier 0.5 it moves about 0.2 inward.
					verts[face.cornerNums.a] += lookRot * (Vector3.forward * (extrovertedEdge * (extrovert ? this.ExtrovertedEdgeValueMultiplier : this.IntrovertedEdgeValueMultiplier)) * (extrovert ? .5f : -.5f));
					// Stores the moved position. A neighbouring face that shares this vertex sees
					// that exact position already in the set and skips it, so each shared corner
					// moves only once.
					editedTriangles.Add(verts[face.cornerNums.a]);
				}
				if (this.RelativeEdges.HasFlag(Edges.B) == true && editedTriangles.Contains(verts[face.cornerNums.b]) == false)
				{
					float extrovertedEdge = Vector3.Distance(verts[face.cornerNums.b], faceCenter) + 0.001f;

					Quaternion lookRot = Quaternion.LookRotation(verts[face.cornerNums.b] - faceCenter);
					verts[face.cornerNums.b] += lookRot * (Vector3.forward * (extrovertedEdge * (extrovert ? this.ExtrovertedEdgeValueMultiplier : this.IntrovertedEdgeValueMultiplier)) * (extrovert ? .5f : -.5f));
					editedTriangles.Add(verts[face.cornerNums.b]);
				}
				if (this.RelativeEdges.HasFlag(Edges.C) == true && editedTriangles.Contains(verts[face.cornerNums.c]) == false)
				{
					float extrovertedEdge = Vector3.Distance(verts[face.cornerNums.c], faceCenter) + 0.001f;

					Quaternion lookRot = Quaternion.LookRotation(verts[face.cornerNums.c] - faceCenter);
					verts[face.cornerNums.c] += lookRot * (Vector3.forward * (extrovertedEdge * (extrovert ? this.ExtrovertedEdgeValueMultiplier : this.IntrovertedEdgeValueMultiplier)) * (extrovert ? .5f : -.5f));
					editedTriangles.Add(verts[face.cornerNums.c]);
				}
				if (this.RelativeEdges.HasFlag(Edges.D) == true && editedTriangles.Contains(verts[face.cornerNums.d]) == false)
				{
					float extrovertedEdge = Vector3.Distance(verts[face.cornerNums.d], faceCenter) + 0.001f;

					Quaternion lookRot = Quaternion.LookRotation(verts[face.cornerNums.d] - faceCenter);
					verts[face.cornerNums.d] += lookRot * (Vector3.forward * (extrovertedEdge * (extrovert ? this.ExtrovertedEdgeValueMultiplier : this.IntrovertedEdgeValueMultiplier)) * (extrovert ? .5f : -.5f));
					editedTriangles.Add(verts[face.cornerNums.d]);
				}
			}
		}
		private void EditEdgeSidesAndCenters(ChunkMesh.Face face, Vector3[] verts, HashSet<Vector3> editedTriangles, out bool IsRatio)
		{
			// A corner counts as edited when its current position exactly matches one recorded in
			// the first pass. This also holds for faces other than the one that moved it.
			bool hasA = editedTriangles.Contains(verts[face.cornerNums.a]);
			bool hasB = editedTriangles.Contains(verts[face.cornerNums.b]);
			bool hasC = editedTriangles.Contains(verts[face.cornerNums.c]);
			bool hasD = editedTriangles.Contains(verts[face.cornerNums.d]);

			int coords = (face.coord.x + face.coord.y + face.coord.z);
			// Same test as the edge ratio but with HighPolyIncreaseFlatSurface. Edited corners
			// still straighten their two adjacent sides when the test fails.
			IsRatio = (HighPolyIncreaseFlatSurface == 0 || ((coords + HighPolyIncreaseRandomizationSeed) % HighPolyIncreaseFlatSurface == 0));
			// Edges need to be flat as well
			if (hasA == true)
			{
				// Side a lies between corners a and b, b between b and c, c between c and d, and d
				// between d and a. Each one is reset to the midpoint of its two corners.
				verts[face.sideNums.a] = this.flattenSideNumber(verts[face.cornerNums.a], verts[face.cornerNums.b]);
				verts[face.sideNums.d] = this.flattenSideNumber(verts[face.cornerNums.d], verts[face.cornerNums.a]);

				if (this.UseFlatSurface && IsRatio)
				{
					verts[face.centerNum] = this.middleCenterNumber(verts[face.cornerNums.a], verts[face.cornerNums.b], verts[face.cornerNums.c], verts[face.cornerNums.d]);

					// When the opposite corner was not edited, its two sides are also straightened
					// here, because its own branch will not run.
					if (hasC == false)
					{
						verts[face.sideNums.b] = this.flattenSideNumber(verts[face.cornerNums.b], verts[face.cornerNums.c]);
						verts[face.sideNums.c] = this.flattenSideNumber(verts[face.cornerNums.c], verts[face.cornerNums.d]);
					}
				}
			}
			if (hasB == true)
			{
				verts[face.sideNums.b] = this.flattenSideNumber(verts[face.cornerNums.b], verts[face.cornerNums.c]);
				verts[face.sideNums.a] = this.flattenSideNumber(verts[face.cornerNums.a], verts[face.cornerNums.b]);

				if (this.UseFlatSurface && IsRatio)
				{
					verts[face.centerNum] = this.middleCenterNumber(verts[face.cornerNums.a], verts[face.cornerNums.b], verts[face.cornerNums.c], verts[face.cornerNums.d]);

					if (hasD == false)
					{
						verts[face.sideNums.c] = this.flattenSideNumber(verts[face.cornerNums.c], verts[face.cornerNums.d]);
						verts[face.sideNums.d] = this.flattenSideNumber(verts[face.cornerNums.d], verts[face.cornerNums.a]);
					}
				}
			}
			if (hasC == true)
			{
				verts[face.sideNums.c] = this.flattenSideNumber(verts[face.cornerNums.c], verts[face.cornerNums.d]);
				verts[face.sideNums.b] = this.flattenSideNumber(verts[face.cornerNums.b], verts[face.cornerNums.c]);

				if (this.UseFlatSurface && IsRatio)
				{
					verts[face.centerNum] = this.middleCenterNumber(verts[face.cornerNums.a], verts[face.cornerNums.b], verts[face.cornerNums.c], verts[face.cornerNums.d]);

					if (hasA == false)
					{
						verts[face.sideNums.d] = this.flattenSideNumber(verts[face.cornerNums.d], verts[face.cornerNums.a]);
						verts[face.sideNums.a] = this.flattenSideNumber(verts[face.cornerNums.a], verts[face.cornerNums.b]);
					}
				}
			}
			if (hasD == true)
			{
				verts[face.sideNums.d] = this.flattenSideNumber(verts[face.cornerNums.d], verts[face.cornerNums.a]);
				verts[face.sideNums.c] = this.flattenSideNumber(verts[face.cornerNums.c], verts[face.cornerNums.d]);

				if (this.UseFlatSurface && IsRatio)
				{
					verts[face.centerNum] = this.middleCenterNumber(verts[face.cornerNums.a], verts[face.cornerNums.b], verts[face.cornerNums.c], verts[face.cornerNums.d]);

					if (hasB == false)
					{
						verts[face.sideNums.a] = this.flattenSideNumber(verts[face.cornerNums.a], verts[face.cornerNums.b]);
						verts[face.sideNums.b] = this.flattenSideNumber(verts[face.cornerNums.b], verts[face.cornerNums.c]);
					}
				}
			}

			// A face with no edited corners is fully flattened only when flat surfaces are on and
			// the face passes the ratio test.
			if (this.UseFlatSurface && IsRatio && hasA == false && hasB == false && hasC == false && hasD == false)
			{
				verts[face.sideNums.a] = this.flattenSideNumber(verts[face.cornerNums.a], verts[face.cornerNums.b]);
				verts[face.sideNums.b] = this.flattenSideNumber(verts[face.cornerNums.b], verts[face.cornerNums.c]);
				verts[face.sideNums.c] = this.flattenSideNumber(verts[face.cornerNums.c], verts[face.cornerNums.d]);
				verts[face.sideNums.d] = this.flattenSideNumber(verts[face.cornerNums.d], verts[face.cornerNums.a]);
				// The center becomes the midpoint of the a–c diagonal rather than the mean of all
				// four corners.
				verts[face.centerNum] = this.flattenSideNumber(verts[face.cornerNums.a], verts[face.cornerNums.c]);
			}
		}
		/// <summary>
		/// Returns the midpoint of the two points, e.g. (0,0,0) and (2,0,0) give (1,0,0). When they
		/// are 0.001 or closer it returns edgeA, so LookRotation never gets a zero vector.
		/// </summary>
		private Vector3 flattenSideNumber(Vector3 edgeA, Vector3 edgeB)
		{
			float distance = Vector3.Distance(edgeA, edgeB);
			if (distance > 0.001f)
			{
				Quaternion lookRot = Quaternion.LookRotation(edgeB - edgeA);
				return edgeA + lookRot * Vector3.forward * distance * .5f;
			}

			return edgeA;
		}
		private Vector3 middleCenterNumber(Vector3 edgeA, Vector3 edgeB, Vector3 edgeC, Vector3 edgeD)
		{
			return this.calculateAverageVector(new Vector3[] { edgeA, edgeB, edgeC, edgeD });
		}
		/// <summary>
		/// The component-wise mean of the points. An empty array returns Vector3.zero instead of
		/// dividing by zero.
		/// </summary>
		private Vector3 calculateAverageVector(Vector3[] vArray)
		{
			if (vArray.Length == 0)
			{
				return Vector3.zero;
			}

			float x = 0;
			float y = 0;
			float z = 0;

			for (int i = 0; i < vArray.Length; i++)
			{
				x += vArray[i].x;
				y += vArray[i].y;
				z += vArray[i].z;
			}

			return new Vector3(x / vArray.Length, y / vArray.Length, z / vArray.Length);
		}
		/// <summary>
		/// The mean of the four corners' distances to their centroid. It sets how far the face
		/// center is offset in the first pass.
		/// </summary>
		private float getAverageDistanceToMidPoint(Vector3 edgeA, Vector3 edgeB, Vector3 edgeC, Vector3 edgeD)
		{
			Vector3 to = this.calculateAverageVector(new Vector3[] { edgeA, edgeB, edgeC, edgeD });

			return (Vector3.Distance(edgeA, to) + Vector3.Distance(edgeB, to) + Vector3.Distance(edgeC, to) + Vector3.Distance(edgeD, to)) / 4; ;
		}

		#endregion
	}
}
