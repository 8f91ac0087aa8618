/*
 * A box-shaped zone defined by the object's transform as a unit cube centred on its origin. Start
 * waits in a coroutine until the player instance exists, then runs LateStart and registers the
 * zone with the zone updater; disabling unregisters it. Subclasses override the enter, exit and
 * late-start hooks. They can also test which side of the box the player camera is on with
 * DirectionMatch. The integer corner properties feed the cell list and the editor gizmo.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using NaughtyAttributes;

public class TriggerZone : MonoBehaviour
{
	/// <summary>
	/// Values start at bit 1, so bit 0 is unused; All is 127 and includes that bit, while the six
	/// directions together make 126.
	/// </summary>
	[System.Flags]
	public enum Direction
	{
		None = 0, 
		Forward = 1 << 1, 
		Left = 1 << 2, 
		Backwards = 1 << 3,
		Right = 1 << 4,
		Up = 1 << 5,
		Down = 1 << 6,
		All = (1 << 7) - 1
	}

	[Header ("Base Trigger Zone Settings")]
	public bool requireAllPlayers = false;
	[System.NonSerialized] public bool playerInZone = false;
	
	public virtual bool processLocally => false;

	protected virtual void Start()
	{
		StartCoroutine(WaitForPlayerInstance());
	}

	private IEnumerator WaitForPlayerInstance()
	{
		while (Player.instance == null)
		{
			yield return null;
		}

		LateStart();

        TriggerZoneUpdater.RegisterTriggerZone(this);
	}

	private void OnDisable() 
	{
		TriggerZoneUpdater.UnregisterTriggerZone(this);
	}

	public virtual void LateStart()
	{

	}

	public virtual void OnPlayerEnter()
	{
		
	}

	public virtual void OnPlayerExit()
	{

	}

	/// <summary>
	/// Moves the eight corners of the unit cube into world space and keeps the largest x, y and z,
	/// rounded, giving an axis-aligned bound even for a rotated zone.
	/// </summary>
	protected Vector3Int FrontTopRightInt
	{
		get
		{
			var max = Vector3.zero;

			for (int i = 0; i < 8; ++i)
			{
				// Bits 0, 1 and 2 of i pick -0.5 or 0.5 for x, y and z; i = 5 gives (0.5, -0.5,
				// 0.5).
				var newPoint = transform.localToWorldMatrix.MultiplyPoint3x4(new Vector3(((i&1)==0)?-0.5f:0.5f, ((i&2)==0)?-0.5f:0.5f, ((i&4)==0)?-0.5f:0.5f));

				// The first corner seeds the maximum, so the starting zero vector never beats
				// negative coordinates.
				if (i == 0)
				{
					max = new Vector3(newPoint.x, newPoint.y, newPoint.z);
				}
				else
				{
					max.x = Mathf.Max(max.x, newPoint.x);
					max.y = Mathf.Max(max.y, newPoint.y);
					max.z = Mathf.Max(max.z, newPoint.z);
				}
				
			}

			return new Vector3Int(max.x.RoundToInt(), max.y.RoundToInt(), max.z.RoundToInt());
		}
	}

	/// <summary>
	/// Mirror of FrontTopRightInt, keeping the smallest coordinates; a zone at (10, 0, 4) with
	/// scale 4 gives min (8, -2, 2) and max (12, 2, 6).
	/// </summary>
	protected Vector3Int BackBottomLeftInt
	{
		get
		{
			var min = Vector3.zero;

			for (int i = 0; i < 8; ++i)
			{
				var newPoint = transform.localToWorldMatrix.MultiplyPoint3x4(new Vector3(((i&1)==0)?-0.5f:0.5f, ((i&2)==0)?-0.5f:0.5f, ((i&4)==0)?-0.5f:0.5f));

				if (i == 0)
				{
					min = new Vector3(newPoint.x, newPoint.y, newPoint.z);
				}
				else
				{
					min.x = Mathf.Min(min.x, newPoint.x);
					min.y = Mathf.Min(min.y, newPoint.y);
					min.z = Mathf.Min(min.z, newPoint.z);
				}
			}

			return new Vector3Int(min.x.RoundToInt(), min.y.RoundToInt(), min.z.RoundToInt());
		}
	}

	public Vector3Int minCoord => BackBottomLeftInt;

	public Vector3Int maxCoord => FrontTopRightInt;

	public List<Vector3Int> GetCoordsList()
	{
		List<Vector3Int> coords = new List<Vector3Int>();

		var bounds = BackBottomLeftInt;
		var frtonRight = FrontTopRightInt;

		// Max is exclusive, but each axis spans at least one cell even when min and max round to
		// the same value. With min (8, -2, 2) and max (12, 2, 6) this gives 4×4×4 = 64 cells, and
		// a flat zone at y = 0 still keeps its y = 0 layer.
		int maxX = Mathf.Max(bounds.x + 1, frtonRight.x);
		int maxY = Mathf.Max(bounds.y + 1, frtonRight.y);
		int maxZ = Mathf.Max(bounds.z + 1, frtonRight.z);

		for (int x = bounds.x; x < maxX; ++x)
		{
			for (int y = bounds.y; y < maxY; ++y)
			{
				for (int z = bounds.z; z < maxZ; ++z)
				{
					coords.Add(new Vector3Int(x, y, z));
				}
			}
		}
		return coords;
	}

    protected virtual void OnDrawGizmosSelected()
    {
        // A box whose two corners coincide is drawn as one unit cube instead.
        DrawWireCube(Color.magenta, BackBottomLeftInt, FrontTopRightInt == BackBottomLeftInt ? FrontTopRightInt + Vector3Int.one : FrontTopRightInt);
    }

    private void DrawWireCube(Color color, Vector3Int backtBottomLeftInt, Vector3Int frontTopRightInt)
    {
        Color origColor = Gizmos.color;
        Gizmos.color = color;

        var backBottomLeft = (Vector3)backtBottomLeftInt;
        var backBottomRight = new Vector3(frontTopRightInt.x, backtBottomLeftInt.y, backtBottomLeftInt.z);
        var backTopLeft = new Vector3(backtBottomLeftInt.x, frontTopRightInt.y, backtBottomLeftInt.z);
        var backTopRight = new Vector3(frontTopRightInt.x, frontTopRightInt.y, backtBottomLeftInt.z);

        var frontBottomLeft = new Vector3(backtBottomLeftInt.x, backtBottomLeftInt.y, frontTopRightInt.z);
        var frontBottomRight = new Vector3(frontTopRightInt.x, backtBottomLeftInt.y, frontTopRightInt.z);
        var frontTopLeft = new Vector3(backtBottomLeftInt.x, frontTopRightInt.y, frontTopRightInt.z);
        var frontTopRight = (Vector3)frontTopRightInt;

        // Draw lines between the corners
        Gizmos.DrawLine(backBottomLeft, backBottomRight);
        Gizmos.DrawLine(backBottomLeft, backTopLeft);
        Gizmos.DrawLine(backBottomLeft, frontBottomLeft);

        Gizmos.DrawLine(backBottomRight, backTopRight);
        Gizmos.DrawLine(backBottomRight, frontBottomRight);

        Gizmos.DrawLine(backTopLeft, backTopRight);
        Gizmos.DrawLine(backTopLeft, frontTopLeft);

        Gizmos.DrawLine(backTopRight, frontTopRight);

        Gizmos.DrawLine(frontBottomLeft, frontBottomRight);
        Gizmos.DrawLine(frontBottomLeft, frontTopLeft);

        Gizmos.DrawLine(frontBottomRight, frontTopRight);
        Gizmos.DrawLine(frontTopLeft, frontTopRight);

        // Restore the original Gizmos color
        Gizmos.color = origColor;
    }

    /// <summary>
    /// Returns true for None or All without looking at the player. Otherwise the camera position is
    /// moved into local space, where the box spans -0.5..0.5. Each axis sets a flag when the camera
    /// is at least 0.35 from the centre on that side, and every requested flag must be set.
    /// </summary>
    protected bool DirectionMatch(Direction targetDirection)
	{
		if (targetDirection == Direction.None || (targetDirection & Direction.All) == Direction.All)
		{
			return true;
		}

		const float kMinDist = 0.35f;
		int dirFlags = 0;

		// Local space includes scale, so on a zone 10 wide along x the camera must be 3.5 or more
		// from the centre on that axis.
		Vector3 playerDirLocal = transform.InverseTransformPoint(Player.instance.cam.transform.position);
		if ((playerDirLocal.x >= kMinDist))
		{
			dirFlags |= (int)Direction.Right;
		}
		if ((playerDirLocal.x <= -kMinDist))
		{
			dirFlags |= (int)Direction.Left;
		}

		if ((playerDirLocal.z >= kMinDist))
		{
			dirFlags |= (int)Direction.Forward;
		}
		if ((playerDirLocal.z <= -kMinDist))
		{
			dirFlags |= (int)Direction.Backwards;
		}
		if ((playerDirLocal.y >= kMinDist))
		{
			dirFlags |= (int)Direction.Up;
		}
		if ((playerDirLocal.y <= -kMinDist))
		{
			dirFlags |= (int)Direction.Down;
		}
		// Asking for Forward | Up needs local z ≥ 0.35 and y ≥ 0.35; a camera at (0, 0.6, 0.2)
		// sets only Up and fails.
		if ((dirFlags & (int)targetDirection) == (int)targetDirection)
		{
			return true;
		}
		return false;
	}
}
