/*
 * Turns a DiagonalsConnections bit set into grid cells and rotates it by yaw. Bits 0 to 11 each
 * name an edge of a box and bits 12 to 19 name a corner. GetOffset walks the set bits and hands
 * each one to GetOffsetHelper, which appends the cells just outside the box at minPos with size
 * dims to the shared output list. Rotate turns each 4-bit group by quarter turns.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public static class ExtensionsForDiagonalsConnections
{
	public const DiagonalsConnections STAIR_DIAGONALS = DiagonalsConnections.Edge_LY_LZ | DiagonalsConnections.Edge_HY_HZ;

	/// <summary>
	/// Twelve edge bits, whose masks are below 4096, plus eight corner bits; any higher bits are
	/// ignored.
	/// </summary>
	private const int NUM_BITS_FOR_DIAGONALS = 20;

	public static void GetOffset(this DiagonalsConnections me, System.Collections.Generic.List<Vector3Int> output, in Vector3Int minPos, in Vector3Int dims)
	{
		int remaining = (int)me;
		int bit = 0;
		while (bit < NUM_BITS_FOR_DIAGONALS && remaining != 0)
		{
			int mask = 1 << bit;
			if ((mask & remaining) != 0)
			{
				remaining -= mask;
				GetOffsetHelper(in mask, in bit, ref output, in minPos, in dims);
			}
			bit++;
		}
	}

	/// <summary>
	/// A direction of 0 marks the axis an edge runs along; that axis is reset to minPos and walked
	/// for its full size, while the other axes sit one cell outside the box. Example: bit 0 gives
	/// yDir -1, xDir 0 and zDir 1, so the cells have y = minPos.y - 1 and z = minPos.z + dims.z,
	/// and x runs from minPos.x over dims.x cells.
	/// </summary>
	internal static void GetOffsetHelper(in int type, in int i, ref System.Collections.Generic.List<Vector3Int> output, in Vector3Int minPos, in Vector3Int dims)
	{
		bool isEdge = type < 4096;
		int quadrant = i & 3;
		int yDir;
		int xDir;
		int zDir;
		if (isEdge)
		{
			if (i >= 8)
			{
				yDir = 0;
				xDir = ((i < 10) ? 1 : (-1));
				zDir = ((i == 8 || i == 11) ? 1 : (-1));
			}
			else
			{
				yDir = ((i < 4) ? (-1) : 1);
				if ((quadrant & 1) == 1)
				{
					xDir = ((quadrant == 1) ? 1 : (-1));
					zDir = 0;
				}
				else
				{
					xDir = 0;
					zDir = ((quadrant == 0) ? 1 : (-1));
				}
			}
		}
		else
		{
			yDir = ((i > 15) ? 1 : (-1));
			xDir = ((quadrant < 2) ? 1 : (-1));
			zDir = ((quadrant == 0 || quadrant == 3) ? 1 : (-1));
		}
		Vector3Int pos = minPos;
		if (yDir == 1)
		{
			pos.y = minPos.y + dims.y;
		}
		else
		{
			pos.y = minPos.y - 1;
		}
		if (xDir == 1)
		{
			pos.x = minPos.x + dims.x;
		}
		else
		{
			pos.x = minPos.x - 1;
		}
		if (zDir == 1)
		{
			pos.z = minPos.z + dims.z;
		}
		else
		{
			pos.z = minPos.z - 1;
		}
		if (isEdge)
		{
			int length = 0;
			int axis = 0;
			if (xDir == 0)
			{
				length = dims.x;
				pos.x = minPos.x;
				axis = 1;
			}
			else if (yDir == 0)
			{
				length = dims.y;
				pos.y = minPos.y;
				axis = 2;
			}
			else if (zDir == 0)
			{
				length = dims.z;
				pos.z = minPos.z;
				axis = 3;
			}
			int step = 0;
			while (step < length)
			{
				output.Add(pos);
				switch (axis)
				{
				case 1:
					pos.x++;
					break;
				case 2:
					pos.y++;
					break;
				case 3:
					pos.z++;
					break;
				}
				step++;
			}
		}
		else
		{
			output.Add(pos);
		}
	}

	/// <summary>
	/// Rotates each of the five 4-bit groups on its own; a yaw of 0 returns the value unchanged.
	/// </summary>
	public static DiagonalsConnections Rotate(this DiagonalsConnections me, in int yawRot)
	{
		if (yawRot == 0)
		{
			return me;
		}
		int result = 0;
		for (int i = 0; i < 5; i++)
		{
			int nibble = ((int)me >> 4 * i) & 0xF;
			if (nibble != 0)
			{
				result += RotationHelper(nibble, in yawRot) << 4 * i;
			}
		}
		return (DiagonalsConnections)result;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static int RotationHelper(int val, in int yawRot)
	{
		// Shifts left, then folds the bits from 4 upward back to the bottom. Example: 9 (1001) at
		// yaw 90 shifts to 18, and 18 minus 15 times 1 gives 3 (0011).
		val <<= yawRot / 90;
		if (val >= 16)
		{
			val -= 15 * ((val >> 4) & 0xF);
		}
		return val;
	}
}
