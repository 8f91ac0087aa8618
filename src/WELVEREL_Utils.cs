using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PropStreaming;
using TMPro;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// The game's shared helpers: UI toggles and text, time, math on vectors and matrices, voxel and
/// grid coordinates (a voxel is one unit; GetVoxel floors a world position to its voxel and
/// FromVoxel gives that voxel's centre), pooling, compression and the queue of calls that other
/// threads hand to the main thread.
/// </summary>
public static class WELVEREL_Utils
{
	/// <summary>
	/// The same helpers under the short name that the inspector items use.
	/// </summary>
	public static class Utils
	{
		public static float Min(float a, float b) => WELVEREL_Utils.Min(a, b);
		public static int RoundToInt(float value) => WELVEREL_Utils.RoundToInt(value);
		public static void SetLocFormatString(TMP_Text text, string format, params object[] args) => WELVEREL_Utils.SetLocFormatString(text, format, args);
		public static void SetTextIfChanged(TMP_Text text, string value) => WELVEREL_Utils.SetTextIfChanged(text, value);
		public static void ToggleActive(GameObject obj, bool active) => WELVEREL_Utils.ToggleActive(obj, active);
		public static void ToggleAlpha(CanvasGroup group, bool visible) => WELVEREL_Utils.ToggleAlpha(group, visible);
	}

	#region UI

	public static void ToggleActive(GameObject obj, bool active)
	{
		if (obj != null && obj.activeSelf != active)
		{
			obj.SetActive(active);
		}
	}

	public static void ToggleAlpha(CanvasGroup group, bool visible)
	{
		group.alpha = visible ? 1f : 0f;
	}

	public static void TryChangeAlpha(CanvasGroup group, float alpha)
	{
		if (group.alpha != alpha)
		{
			group.alpha = alpha;
		}
	}

	public static void ToggleInteractable(CanvasGroup group, bool interactable)
	{
		group.interactable = interactable;
	}

	public static void ToggleRaycasts(CanvasGroup group, bool blocksRaycasts)
	{
		group.blocksRaycasts = blocksRaycasts;
	}

	/// <summary>
	/// Shows or hides a group whole: visible, interactable and hit by the pointer, or none of them.
	/// </summary>
	public static void ToggleEverything(CanvasGroup group, bool on)
	{
		group.alpha = on ? 1f : 0f;
		group.interactable = on;
		group.blocksRaycasts = on;
	}

	public static void SetTextIfChanged(TMP_Text text, string value)
	{
		if (text.text != value)
		{
			text.text = value;
		}
	}

	/// <summary>
	/// Translates the format, then fills it with the arguments.
	/// </summary>
	public static void SetLocFormatString(TMP_Text text, string format, params object[] args)
	{
		string translated = LocsUtility.TranslateString(format);
		text.SetTextIfChanged(args == null || args.Length == 0 ? translated : string.Format(translated, args));
	}

	public static void SetLocFormatStringFromHash(TMP_Text text, string hash, params object[] args)
	{
		string translated = LocsUtility.TranslateStringFromHash(hash);
		text.SetTextIfChanged(args == null || args.Length == 0 ? translated : string.Format(translated, args));
	}

	/// <summary>
	/// The colour as a rich-text colour value, "#RRGGBBAA".
	/// </summary>
	public static string GetHexColor(Color color)
	{
		Color32 c = color;
		return $"#{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}";
	}

	/// <summary>
	/// A player's name as rich text that shows its own markup as plain characters.
	/// </summary>
	public static string FormatRichTextUsername(string name)
	{
		return $"<noparse>{name}</noparse>";
	}

	/// <summary>
	/// The rich-text tag that shows a sprite inline in a text.
	/// </summary>
	public static string Inline(Sprite sprite)
	{
		return sprite == null ? string.Empty : $"<sprite name=\"{sprite.name}\">";
	}

	public static void ClearRenderTexture(RenderTexture texture)
	{
		RenderTexture previous = RenderTexture.active;
		RenderTexture.active = texture;
		GL.Clear(true, true, Color.clear);
		RenderTexture.active = previous;
	}

	public static void DestroyAllChildren(Transform parent)
	{
		for (int i = parent.childCount - 1; i >= 0; i--)
		{
			UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// Starts the system when it should play and is not playing, stops it when it should not.
	/// </summary>
	public static void UpdateParticleSystem(ParticleSystem system, ref bool isPlaying, bool shouldPlay)
	{
		if (shouldPlay == isPlaying)
		{
			return;
		}
		isPlaying = shouldPlay;
		if (shouldPlay)
		{
			system.Play();
		}
		else
		{
			system.Stop();
		}
	}

	#endregion

	#region Time

	/// <summary>
	/// How far through duration the time since startTime is, from 0 to 1.
	/// </summary>
	public static float TimeElapsed(float startTime, float duration)
	{
		return duration <= 0f ? 1f : Mathf.Clamp01((Time.time - startTime) / duration);
	}

	public static float UnscaledTimeElapsed(float startTime, float duration)
	{
		return duration <= 0f ? 1f : Mathf.Clamp01((Time.unscaledTime - startTime) / duration);
	}

	#endregion

	#region Math

	public static float Abs(float value) => value < 0f ? -value : value;
	public static int Abs(int value) => value < 0 ? -value : value;
	public static int CeilToInt(float value) => (int)Math.Ceiling(value);
	public static int FloorToInt(float value) => (int)Math.Floor(value);
	public static int RoundToInt(float value) => (int)Math.Round(value, MidpointRounding.ToEven);
	public static int Sqr(int value) => value * value;
	public static float Sqr(float value) => value * value;
	public static float Min(float a, float b) => a < b ? a : b;
	public static float Max(float a, float b) => a > b ? a : b;
	/// <summary>
	/// Integer division rounded down, also for negative values: -1 divided by 30 is -1.
	/// </summary>
	public static int DivideAndTakeFloor(int value, int divisor)
	{
		int quotient = value / divisor;
		return (value % divisor != 0 && ((value < 0) != (divisor < 0))) ? quotient - 1 : quotient;
	}

	public static int3 AsInt3(in Vector3Int v) => new int3(v.x, v.y, v.z);

	public static Vector3 ToVector3(in Vector3Int v) => new Vector3(v.x, v.y, v.z);

	public static int Sign(float value) => value > 0f ? 1 : (value < 0f ? -1 : 0);

	public static float Remap(float value, float fromMin, float fromMax, float toMin, float toMax)
	{
		return toMin + (value - fromMin) / (fromMax - fromMin) * (toMax - toMin);
	}

	public static float Distance(in Vector3 a, in Vector3 b) => Mathf.Sqrt(SqrDistance(in a, in b));

	public static float SqrDistance(in Vector3 a, in Vector3 b)
	{
		float x = a.x - b.x, y = a.y - b.y, z = a.z - b.z;
		return x * x + y * y + z * z;
	}

	public static float SqrDistance(in Vector3 a, in Vector3Int b)
	{
		float x = a.x - b.x, y = a.y - b.y, z = a.z - b.z;
		return x * x + y * y + z * z;
	}

	public static float SqrDistanceNoY(in Vector3 a, in Vector3 b)
	{
		float x = a.x - b.x, z = a.z - b.z;
		return x * x + z * z;
	}

	/// <summary>
	/// Steps between two voxels along the grid (the sum of the axis differences).
	/// </summary>
	public static int GridDistance(in Vector3Int a, in Vector3Int b)
	{
		return Abs(a.x - b.x) + Abs(a.y - b.y) + Abs(a.z - b.z);
	}

	public static float Dot(in Vector3 a, in Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
	public static int Dot(in Vector3Int a, in Vector3Int b) => a.x * b.x + a.y * b.y + a.z * b.z;

	public static Vector3 Cross(in Vector3 a, in Vector3 b)
	{
		return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
	}

	public static Vector3 Add(in Vector3 a, in Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
	public static Vector3 Subtract(in Vector3 a, in Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
	public static Vector3 Multiply(in Vector3 a, float scale) => new Vector3(a.x * scale, a.y * scale, a.z * scale);
	public static Matrix4x4 Multiply(in Matrix4x4 a, in Matrix4x4 b) => a * b;

	public static Vector2 YZ(in Vector3 v) => new Vector2(v.y, v.z);
	public static Vector3 NoY(Vector3 v) => new Vector3(v.x, 0f, v.z);

	/// <summary>
	/// The unit direction from one point to another.
	/// </summary>
	public static Vector3 DirectionTo(in Vector3 from, in Vector3 to)
	{
		return Subtract(in to, in from).normalized;
	}

	public static Vector3 LerpClamped(in Vector3 a, in Vector3 b, float t) => Vector3.Lerp(a, b, t);
	public static Vector3 LerpUnclamped(in Vector3 a, in Vector3 b, float t) => Vector3.LerpUnclamped(a, b, t);

	public static float GetVolume(in Vector3 scale) => scale.x * scale.y * scale.z;

	/// <summary>
	/// The point at t on the cubic Bezier curve through a, with handles b and c, to d.
	/// </summary>
	public static Vector3 Bezier(in Vector3 a, in Vector3 b, in Vector3 c, in Vector3 d, float t)
	{
		float u = 1f - t;
		return u * u * u * a + 3f * u * u * t * b + 3f * u * t * t * c + t * t * t * d;
	}

	public static Vector3 BezierTangent(in Vector3 a, in Vector3 b, in Vector3 c, in Vector3 d, float t)
	{
		float u = 1f - t;
		return 3f * u * u * (b - a) + 6f * u * t * (c - b) + 3f * t * t * (d - c);
	}

	public static bool IsPointInsideTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
	{
		float d1 = (p.x - b.x) * (a.y - b.y) - (a.x - b.x) * (p.y - b.y);
		float d2 = (p.x - c.x) * (b.y - c.y) - (b.x - c.x) * (p.y - c.y);
		float d3 = (p.x - a.x) * (c.y - a.y) - (c.x - a.x) * (p.y - a.y);
		bool hasNegative = d1 < 0 || d2 < 0 || d3 < 0;
		bool hasPositive = d1 > 0 || d2 > 0 || d3 > 0;
		return !(hasNegative && hasPositive);
	}

	/// <summary>
	/// Turns a vector about the vertical axis by a yaw in degrees (a multiple of 90), clockwise
	/// seen from above as the game's yaw runs: forward becomes right at 90.
	/// </summary>
	public static void RotateXZ(int yaw, ref Vector3 v)
	{
		float x = v.x, z = v.z;
		RotateXZ(yaw, ref x, ref z);
		v.x = x;
		v.z = z;
	}

	public static void RotateXZ(int yaw, ref float x, ref float z)
	{
		float ox = x, oz = z;
		switch ((yaw % 360 + 360) % 360)
		{
			case 90: x = oz; z = -ox; break;
			case 180: x = -ox; z = -oz; break;
			case 270: x = -oz; z = ox; break;
		}
	}

	public static void RotateXZ(int yaw, ref int x, ref int z)
	{
		int ox = x, oz = z;
		switch ((yaw % 360 + 360) % 360)
		{
			case 90: x = oz; z = -ox; break;
			case 180: x = -ox; z = -oz; break;
			case 270: x = -oz; z = ox; break;
		}
	}

	public static void RotateXZ(int yaw, ref Vector3Int v)
	{
		int x = v.x, z = v.z;
		RotateXZ(yaw, ref x, ref z);
		v.x = x;
		v.z = z;
	}

	public static void RotateVectorXZ(int yaw, ref Vector3 v) => RotateXZ(yaw, ref v);

	public static void RotateVectorXZ(int yaw, ref Vector3Int v) => RotateXZ(yaw, ref v);

	/// <summary>
	/// The world axis closest to the vector, as a unit vector.
	/// </summary>
	public static Vector3 SnapToWorldAxis(Vector3 v)
	{
		float ax = Abs(v.x), ay = Abs(v.y), az = Abs(v.z);
		if (ax >= ay && ax >= az) return new Vector3(Sign(v.x), 0f, 0f);
		if (ay >= az) return new Vector3(0f, Sign(v.y), 0f);
		return new Vector3(0f, 0f, Sign(v.z));
	}

	public static Direction_6Way GetDirection_6Way(Vector3 v)
	{
		if (v == Vector3.zero) return Direction_6Way.None;
		Vector3 axis = SnapToWorldAxis(v);
		if (axis.x > 0) return Direction_6Way.Right;
		if (axis.x < 0) return Direction_6Way.Left;
		if (axis.y > 0) return Direction_6Way.Up;
		if (axis.y < 0) return Direction_6Way.Down;
		return axis.z > 0 ? Direction_6Way.Forward : Direction_6Way.Back;
	}

	public static void TakeMin(ref Vector3Int value, in Vector3Int other)
	{
		value = Vector3Int.Min(value, other);
	}

	public static void TakeMax(ref Vector3Int value, in Vector3Int other)
	{
		value = Vector3Int.Max(value, other);
	}

	/// <summary>
	/// The plane through point with the given normal, as (normal, distance) with
	/// dot(normal, p) + distance = 0 for every p on it.
	/// </summary>
	public static Vector4 GetPlaneFromNormal(in Vector3 point, in Vector3 normal)
	{
		Vector3 n = normal.normalized;
		return new Vector4(n.x, n.y, n.z, -Dot(in n, in point));
	}

	/// <summary>
	/// Where the ray from origin along direction meets the plane, if it does (in front of the
	/// origin only).
	/// </summary>
	public static bool GetPlaneIntersect(in Vector4 plane, in Vector3 origin, in Vector3 direction, out Vector3 hit)
	{
		Vector3 n = new Vector3(plane.x, plane.y, plane.z);
		float denominator = Dot(in n, in direction);
		if (Abs(denominator) < 1e-6f)
		{
			hit = origin;
			return false;
		}
		float t = -(Dot(in n, in origin) + plane.w) / denominator;
		hit = origin + direction * t;
		return t >= 0f;
	}

	/// <summary>
	/// Like GetPlaneIntersect for a ramp plane through center; the hit only counts when it lies on
	/// the ramp, within half a unit of center along the ramp's local x and z (rootMatrix gives the
	/// ramp's rotation).
	/// </summary>
	public static bool GetRampPlaneIntersect(in Vector4 plane, in Matrix4x4 rootMatrix, in Vector3 origin, in Vector3 direction, in Vector3 center, out Vector3 hit)
	{
		if (!GetPlaneIntersect(in plane, in origin, in direction, out hit))
		{
			return false;
		}
		Vector3 local = Quaternion.Inverse(rootMatrix.rotation) * (hit - center);
		return Abs(local.x) <= 0.5f && Abs(local.z) <= 0.5f;
	}

	/// <summary>
	/// Casts the ray (origin, and ray whose length is the reach) against the box from min to max
	/// and reports the first face it enters, with that face's outward normal.
	/// </summary>
	public static bool FaceCheckCastBox(Vector3 min, Vector3 max, Vector3 origin, Vector3 ray, out Vector3 hitPos, out Vector3 normal)
	{
		hitPos = Vector3.zero;
		normal = Vector3.zero;
		float tEnter = 0f, tExit = 1f;
		int enterAxis = -1;
		float enterSign = 0f;
		for (int axis = 0; axis < 3; axis++)
		{
			float o = origin[axis], d = ray[axis], lo = min[axis], hi = max[axis];
			if (Abs(d) < 1e-9f)
			{
				if (o < lo || o > hi) return false;
				continue;
			}
			float t0 = (lo - o) / d, t1 = (hi - o) / d;
			float sign = -1f;
			if (t0 > t1)
			{
				(t0, t1) = (t1, t0);
				sign = 1f;
			}
			if (t0 > tEnter)
			{
				tEnter = t0;
				enterAxis = axis;
				enterSign = sign;
			}
			if (t1 < tExit) tExit = t1;
			if (tEnter > tExit) return false;
		}
		if (enterAxis < 0) return false;
		hitPos = origin + ray * tEnter;
		normal[enterAxis] = enterSign;
		return true;
	}

	/// <summary>
	/// Casts against the one face of the box from min to max that faces the given way. With
	/// ignoreX / ignoreY / ignoreZ the face is treated as endless along that axis, so the hit
	/// only has to meet the face's plane there.
	/// </summary>
	public static bool FaceCheckCastBoxSingle(Vector3 min, Vector3 max, Vector3 origin, Vector3 ray, Direction_6Way face, out Vector3 hitPos, out Vector3 normal, bool ignoreX = false, bool ignoreY = false, bool ignoreZ = false)
	{
		hitPos = Vector3.zero;
		normal = Vector3.zero;
		int axis;
		float sign;
		switch (face)
		{
			case Direction_6Way.Right: axis = 0; sign = 1f; break;
			case Direction_6Way.Left: axis = 0; sign = -1f; break;
			case Direction_6Way.Up: axis = 1; sign = 1f; break;
			case Direction_6Way.Down: axis = 1; sign = -1f; break;
			case Direction_6Way.Forward: axis = 2; sign = 1f; break;
			case Direction_6Way.Back: axis = 2; sign = -1f; break;
			default: return false;
		}
		float d = ray[axis];
		if (Abs(d) < 1e-9f) return false;
		float plane = sign > 0 ? max[axis] : min[axis];
		float t = (plane - origin[axis]) / d;
		if (t < 0f || t > 1f) return false;
		Vector3 p = origin + ray * t;
		bool[] ignore = { ignoreX, ignoreY, ignoreZ };
		for (int other = 0; other < 3; other++)
		{
			if (other == axis || ignore[other]) continue;
			if (p[other] < min[other] || p[other] > max[other]) return false;
		}
		hitPos = p;
		normal[axis] = sign;
		return true;
	}

	/// <summary>
	/// The four side planes of the camera's view (left, right, bottom, top), each pointing
	/// inward.
	/// </summary>
	public static void GetFrustrumPlanes(Camera camera, out Vector4 left, out Vector4 right, out Vector4 bottom, out Vector4 top)
	{
		Transform xfm = camera.transform;
		Vector3 pos = xfm.position;
		float halfV = camera.fieldOfView * 0.5f;
		float halfH = Mathf.Atan(Mathf.Tan(halfV * Mathf.Deg2Rad) * camera.aspect) * Mathf.Rad2Deg;
		Vector3 leftNormal = Quaternion.AngleAxis(halfH, xfm.up) * xfm.right;
		Vector3 rightNormal = Quaternion.AngleAxis(-halfH, xfm.up) * -xfm.right;
		Vector3 bottomNormal = Quaternion.AngleAxis(-halfV, xfm.right) * xfm.up;
		Vector3 topNormal = Quaternion.AngleAxis(halfV, xfm.right) * -xfm.up;
		left = GetPlaneFromNormal(in pos, in leftNormal);
		right = GetPlaneFromNormal(in pos, in rightNormal);
		bottom = GetPlaneFromNormal(in pos, in bottomNormal);
		top = GetPlaneFromNormal(in pos, in topNormal);
	}

	/// <summary>
	/// Whether a box of the given half size around center is at least partly inside all four
	/// planes.
	/// </summary>
	public static bool VisibleInFrustrum(in Vector4 p0, in Vector4 p1, in Vector4 p2, in Vector4 p3, in Vector3 center, in Vector3 halfSize)
	{
		return InFrontOf(in p0, in center, halfSize) && InFrontOf(in p1, in center, halfSize)
			&& InFrontOf(in p2, in center, halfSize) && InFrontOf(in p3, in center, halfSize);
	}

	private static bool InFrontOf(in Vector4 plane, in Vector3 center, in Vector3 halfSize)
	{
		float radius = halfSize.x * Abs(plane.x) + halfSize.y * Abs(plane.y) + halfSize.z * Abs(plane.z);
		return plane.x * center.x + plane.y * center.y + plane.z * center.z + plane.w >= -radius;
	}

	#endregion

	#region Voxels and grid

	public static Vector3Int GetVoxel(Vector3 position)
	{
		return new Vector3Int(FloorToInt(position.x), FloorToInt(position.y), FloorToInt(position.z));
	}

	public static void GetVoxel(in Vector3 position, out int x, out int y, out int z)
	{
		x = FloorToInt(position.x);
		y = FloorToInt(position.y);
		z = FloorToInt(position.z);
	}

	public static Vector3 FromVoxel(Vector3Int voxel)
	{
		return new Vector3(voxel.x + 0.5f, voxel.y + 0.5f, voxel.z + 0.5f);
	}

	/// <summary>
	/// The grid corner nearest to a position.
	/// </summary>
	public static Vector3Int GetNearestVoxel(Vector3 position)
	{
		return new Vector3Int(RoundToInt(position.x), RoundToInt(position.y), RoundToInt(position.z));
	}

	/// <summary>
	/// The unit direction out of the box from min to max (inclusive) toward pos, per axis.
	/// </summary>
	public static Vector3Int DirectionFromBounds(in Vector3Int pos, in Vector3Int min, in Vector3Int max)
	{
		return new Vector3Int(
			pos.x < min.x ? -1 : (pos.x > max.x ? 1 : 0),
			pos.y < min.y ? -1 : (pos.y > max.y ? 1 : 0),
			pos.z < min.z ? -1 : (pos.z > max.z ? 1 : 0));
	}

	/// <summary>
	/// Adds every voxel on the straight grid line from start to end, both included.
	/// </summary>
	public static void AddVoxelsInLine(ICollection<Vector3Int> output, Vector3Int start, Vector3Int end)
	{
		Vector3Int step = new Vector3Int(Math.Sign(end.x - start.x), Math.Sign(end.y - start.y), Math.Sign(end.z - start.z));
		Vector3Int cur = start;
		output.Add(cur);
		while (cur != end)
		{
			if (cur.x != end.x) cur.x += step.x;
			if (cur.y != end.y) cur.y += step.y;
			if (cur.z != end.z) cur.z += step.z;
			output.Add(cur);
		}
	}

	/// <summary>
	/// Adds every voxel of the box between two corners, both included.
	/// </summary>
	public static void AddVoxelsInBounds(ICollection<Vector3Int> output, Vector3Int a, Vector3Int b)
	{
		Vector3Int min = Vector3Int.Min(a, b), max = Vector3Int.Max(a, b);
		for (int x = min.x; x <= max.x; x++)
			for (int y = min.y; y <= max.y; y++)
				for (int z = min.z; z <= max.z; z++)
					output.Add(new Vector3Int(x, y, z));
	}

	public static List<Vector3Int> GetAllCoords(in GridInfo gridInfo)
	{
		List<Vector3Int> coords = new List<Vector3Int>();
		GetAllCoordsNonAlloc(in gridInfo, ref coords);
		return coords;
	}

	/// <summary>
	/// Fills coords with every cell the machine's footprint covers.
	/// </summary>
	public static void GetAllCoordsNonAlloc(in GridInfo gridInfo, ref List<Vector3Int> coords)
	{
		if (coords == null) coords = new List<Vector3Int>();
		coords.Clear();
		AddVoxelsInBounds(coords, gridInfo.MinInt, gridInfo.MaxInt);
	}

	public static void SetYawRotation(ref GridInfo gridInfo, in int yaw)
	{
		gridInfo.yawRot = yaw;
	}

	/// <summary>
	/// Places the footprint so that its bottom centre lands as near as the grid allows to the
	/// given point.
	/// </summary>
	public static void SetBottomCenter(ref GridInfo gridInfo, in Vector3 bottomCenter)
	{
		gridInfo.minPos = GetNearestMinPosFromBottomCenter(in gridInfo, bottomCenter);
	}

	/// <summary>
	/// Places the footprint so that its top centre lands as near as the grid allows to the given
	/// point: the footprint hangs below it, its full height down.
	/// </summary>
	public static void SetTopCenter(ref GridInfo gridInfo, in Vector3 topCenter)
	{
		gridInfo.minPos = GetNearestMinPosFromBottomCenter(in gridInfo, topCenter - new Vector3(0f, gridInfo.Dimensions.y, 0f));
	}

	public static Vector3Int GetNearestMinPosFromBottomCenter(in GridInfo gridInfo, Vector3 bottomCenter)
	{
		Vector3Int size = gridInfo.Dimensions;
		return new Vector3Int(
			RoundToInt(bottomCenter.x - size.x * 0.5f),
			RoundToInt(bottomCenter.y),
			RoundToInt(bottomCenter.z - size.z * 0.5f));
	}

	/// <summary>
	/// The bottom centre the footprint would have placed nearest to a point; with snapY the
	/// height snaps to the grid too, otherwise it stays as given.
	/// </summary>
	public static Vector3 GetNearestBottomCenter(in GridInfo gridInfo, Vector3 point, bool snapY)
	{
		GridInfo placed = gridInfo;
		placed.SetBottomCenter(in point);
		Vector3 result = placed.BottomCenter;
		if (!snapY) result.y = point.y;
		return result;
	}

	/// <summary>
	/// The centre of the footprint placed against the surface hit at point with the given normal:
	/// pushed out along the normal by half its size and snapped to the grid.
	/// </summary>
	public static Vector3 GetNearestWallCenter(in GridInfo gridInfo, Vector3 point, Vector3 normal)
	{
		Vector3 size = gridInfo.Dimensions;
		Vector3 axis = SnapToWorldAxis(normal);
		Vector3 center = point + Vector3.Scale(axis, size) * 0.5f;
		Vector3 min = center - size * 0.5f;
		min = new Vector3(RoundToInt(min.x), RoundToInt(min.y), RoundToInt(min.z));
		return min + size * 0.5f;
	}

	/// <summary>
	/// Grows the bounds to cover every cell of the machine.
	/// </summary>
	public static void EncapsulateMachine(ref Bounds bounds, GenericMachineInstanceRef machine)
	{
		if (!machine.IsValid())
		{
			return;
		}
		ref GridInfo gridInfo = ref machine.MyGridInfo;
		bounds.Encapsulate((Vector3)gridInfo.MinInt);
		bounds.Encapsulate((Vector3)(gridInfo.MaxInt + Vector3Int.one));
	}

	public static int OrientationEnumToRotation(ProceduralBuilder.AutoOrientationDirection direction)
	{
		switch (direction)
		{
			case ProceduralBuilder.AutoOrientationDirection.Right: return 90;
			case ProceduralBuilder.AutoOrientationDirection.Back: return 180;
			case ProceduralBuilder.AutoOrientationDirection.Left: return 270;
			default: return 0;
		}
	}

	public static ProceduralBuilder.AutoOrientationDirection RotationToOrientationEnum(int yaw)
	{
		switch ((yaw % 360 + 360) % 360)
		{
			case 0: return ProceduralBuilder.AutoOrientationDirection.Forward;
			case 90: return ProceduralBuilder.AutoOrientationDirection.Right;
			case 180: return ProceduralBuilder.AutoOrientationDirection.Back;
			case 270: return ProceduralBuilder.AutoOrientationDirection.Left;
			default: return ProceduralBuilder.AutoOrientationDirection.None;
		}
	}

	/// <summary>
	/// The machine a world object belongs to: through the streamed collider it is, or the machine
	/// object above it; the invalid reference when there is none.
	/// </summary>
	public static GenericMachineInstanceRef FindMachineRef(GameObject obj)
	{
		if (obj == null)
		{
			return GenericMachineInstanceRef.INVALID_REFERENCE;
		}
		if (MachineColliderManager.gameObjectToColliderInformation.TryGetValue(obj, out ColliderInformation info) && info.MachineInstanceRef.IsValid())
		{
			return info.MachineInstanceRef;
		}
		MachineBasedLogisticsObject machine = obj.GetComponentInParent<MachineBasedLogisticsObject>();
		return machine != null ? machine.MyGenericInstRef : GenericMachineInstanceRef.INVALID_REFERENCE;
	}

	/// <summary>
	/// The outermost machine object among the transform and its parents, or null.
	/// </summary>
	public static MachineBasedLogisticsObject FindRootmostMachineBasedLogisticsObject(Transform xfm)
	{
		MachineBasedLogisticsObject found = null;
		for (Transform cur = xfm; cur != null; cur = cur.parent)
		{
			MachineBasedLogisticsObject machine = cur.GetComponent<MachineBasedLogisticsObject>();
			if (machine != null) found = machine;
		}
		return found;
	}

	#endregion

	#region Matrices and transforms

	public static Matrix4x4 GetTRSMatrixOptimized(in Vector3 position, in Quaternion rotation)
	{
		return Matrix4x4.TRS(position, rotation, Vector3.one);
	}

	public static Matrix4x4 GetTRSMatrixOptimized(in Vector3 position, in Quaternion rotation, in Vector3 scale)
	{
		return Matrix4x4.TRS(position, rotation, scale);
	}

	public static Vector3 GetPositionFast(in Matrix4x4 matrix)
	{
		return new Vector3(matrix.m03, matrix.m13, matrix.m23);
	}

	public static void GetPositionFast(in Matrix4x4 matrix, out Vector3 position)
	{
		position = new Vector3(matrix.m03, matrix.m13, matrix.m23);
	}

	public static Vector3 GetScaleFromMatrix(in Matrix4x4 matrix)
	{
		return new Vector3(
			new Vector3(matrix.m00, matrix.m10, matrix.m20).magnitude,
			new Vector3(matrix.m01, matrix.m11, matrix.m21).magnitude,
			new Vector3(matrix.m02, matrix.m12, matrix.m22).magnitude);
	}

	public static Matrix4x4 GetTranslationMatrix(in Vector3 position) => Matrix4x4.Translate(position);

	public static Matrix4x4 GetRotationMatrix(in Quaternion rotation) => Matrix4x4.Rotate(rotation);

	public static void SetTranslationMatrix(ref Matrix4x4 matrix, in Vector3 position)
	{
		matrix.m03 = position.x;
		matrix.m13 = position.y;
		matrix.m23 = position.z;
	}

	/// <summary>
	/// Replaces the scale of a matrix, keeping its rotation and translation.
	/// </summary>
	public static void SetScaleMatrix(ref Matrix4x4 matrix, in Vector3 scale)
	{
		SetScaleMatrix(ref matrix, scale.x, scale.y, scale.z);
	}

	public static void SetScaleMatrix(ref Matrix4x4 matrix, float x, float y, float z)
	{
		Vector3 position = matrix.GetPositionFast();
		Quaternion rotation = matrix.rotation;
		matrix = Matrix4x4.TRS(position, rotation, new Vector3(x, y, z));
	}

	public static void SetRotationAndScaleMatrix(ref Matrix4x4 matrix, in Quaternion rotation, float x, float y, float z)
	{
		matrix = Matrix4x4.TRS(matrix.GetPositionFast(), rotation, new Vector3(x, y, z));
	}

	public static void SetFromWorldMatrix(Transform xfm, in Matrix4x4 matrix)
	{
		xfm.SetPositionAndRotation(matrix.GetPositionFast(), matrix.rotation);
	}

	public static void SetFromLocalMatrix(Transform xfm, in Matrix4x4 matrix)
	{
		xfm.localPosition = matrix.GetPositionFast();
		xfm.localRotation = matrix.rotation;
		xfm.localScale = GetScaleFromMatrix(in matrix);
	}

	public static bool EqualsFast(in Matrix4x4 a, in Matrix4x4 b)
	{
		return a.m03 == b.m03 && a.m13 == b.m13 && a.m23 == b.m23
			&& a.m00 == b.m00 && a.m11 == b.m11 && a.m22 == b.m22
			&& a.m01 == b.m01 && a.m02 == b.m02 && a.m10 == b.m10
			&& a.m12 == b.m12 && a.m20 == b.m20 && a.m21 == b.m21;
	}

	#endregion

	#region Collections

	/// <summary>
	/// Makes target a copy of source with its own array, reusing target's array when the length
	/// matches; a null source gives a null target.
	/// </summary>
	public static void CopySimpleStructArray<T>(ref T[] target, in T[] source)
	{
		if (source == null)
		{
			target = null;
			return;
		}
		if (target == null || target.Length != source.Length)
		{
			target = new T[source.Length];
		}
		Array.Copy(source, target, source.Length);
	}

	public static void CopySimpleStructArray<T>(ref List<T> target, in List<T> source)
	{
		if (source == null)
		{
			target = null;
			return;
		}
		if (target == null) target = new List<T>(source.Count);
		target.Clear();
		target.AddRange(source);
	}

	public static void CopySimpleStructArray<T>(ref HashSet<T> target, in HashSet<T> source)
	{
		if (source == null)
		{
			target = null;
			return;
		}
		if (target == null) target = new HashSet<T>();
		target.Clear();
		target.UnionWith(source);
	}

	public static void CopySimpleStructArray<T>(ref Queue<T> target, in Queue<T> source)
	{
		if (source == null)
		{
			target = null;
			return;
		}
		if (target == null) target = new Queue<T>(source.Count);
		target.Clear();
		foreach (T item in source)
		{
			target.Enqueue(item);
		}
	}

	public static void CopySimpleStructArray<K, V>(ref Dictionary<K, V> target, in Dictionary<K, V> source)
	{
		if (source == null)
		{
			target = null;
			return;
		}
		if (target == null) target = new Dictionary<K, V>(source.Count);
		target.Clear();
		foreach (KeyValuePair<K, V> pair in source)
		{
			target[pair.Key] = pair.Value;
		}
	}

	/// <summary>
	/// Any one element of the set (the first it enumerates).
	/// </summary>
	public static T GetElement<T>(HashSet<T> set)
	{
		foreach (T item in set)
		{
			return item;
		}
		return default;
	}

	public static T First<T>(List<T> list) => list[0];

	/// <summary>The last element, or the default when the list is empty (UIManager.focusedMenu is null with no menu open).</summary>
	public static T Last<T>(List<T> list) => list.Count > 0 ? list[list.Count - 1] : default;

	/// <summary>
	/// Adds the item unless the list already holds it.
	/// </summary>
	public static void AddUnique<T>(List<T> list, T item)
	{
		if (!list.Contains(item))
		{
			list.Add(item);
		}
	}

	public static unsafe ref T GetElementByRef<T>(NativeArray<T> array, int index) where T : struct
	{
		return ref UnsafeUtility.ArrayElementAsRef<T>(array.GetUnsafePtr(), index);
	}

	/// <summary>
	/// count flags in random order, of which the given fraction (rounded) are true.
	/// </summary>
	public static bool[] ShuffledBools(int count, float trueFraction)
	{
		bool[] result = new bool[count];
		int trueCount = RoundToInt(count * trueFraction);
		for (int i = 0; i < trueCount && i < count; i++) result[i] = true;
		for (int i = count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			(result[i], result[j]) = (result[j], result[i]);
		}
		return result;
	}

	/// <summary>
	/// A temporary native copy of the first count elements of an array.
	/// </summary>
	public static NativeArray<T> CreateNativeArrayFromSubarray<T>(T[] array, int count) where T : struct
	{
		NativeArray<T> result = new NativeArray<T>(count, Allocator.Temp);
		for (int i = 0; i < count; i++) result[i] = array[i];
		return result;
	}

	/// <summary>
	/// Every concrete type of the game that derives from T.
	/// </summary>
	public static List<Type> GetInheritedTypes<T>()
	{
		List<Type> result = new List<Type>();
		foreach (Type type in typeof(T).Assembly.GetTypes())
		{
			if (!type.IsAbstract && typeof(T).IsAssignableFrom(type) && type != typeof(T))
			{
				result.Add(type);
			}
		}
		return result;
	}

	#endregion

	#region Bytes and strings

	public static void UnsafeCopyToBytes<T>(in T value, ref byte[] bytes) where T : unmanaged
	{
		int size = Marshal.SizeOf<T>();
		if (bytes == null || bytes.Length < size) bytes = new byte[size];
		T copy = value;
		MemoryMarshal.Write(bytes, in copy);
	}

	public static void UnsafeReadFromBytes<T>(out T value, in byte[] bytes) where T : unmanaged
	{
		value = bytes == null || bytes.Length < Marshal.SizeOf<T>() ? default : MemoryMarshal.Read<T>(bytes);
	}

	public static void CompressByteArray(in byte[] input, out byte[] output, int length)
	{
		using (MemoryStream memory = new MemoryStream())
		{
			using (GZipStream zip = new GZipStream(memory, CompressionMode.Compress))
			{
				zip.Write(input, 0, Math.Min(length, input.Length));
			}
			output = memory.ToArray();
		}
	}

	public static void DecompressByteArray(in byte[] input, ref byte[] output, int length)
	{
		if (output == null || output.Length < length) output = new byte[length];
		using (MemoryStream memory = new MemoryStream(input))
		using (GZipStream zip = new GZipStream(memory, CompressionMode.Decompress))
		{
			int read = 0;
			while (read < length)
			{
				int n = zip.Read(output, read, length - read);
				if (n <= 0) break;
				read += n;
			}
		}
	}

	public static int GetNumberOfChunks(string text, int chunkSize)
	{
		return (text.Length + chunkSize - 1) / chunkSize;
	}

	/// <summary>
	/// Part index of the text cut into parts of chunkSize characters.
	/// </summary>
	public static string GetChunk(string text, int chunkSize, int index)
	{
		int start = index * chunkSize;
		return text.Substring(start, Math.Min(chunkSize, text.Length - start));
	}

	/// <summary>
	/// Base64 text as it comes back from files and messages: line breaks dropped, spaces that
	/// stood for '+' restored, and the padding completed.
	/// </summary>
	public static string FixBugWithBase64Strings(string base64)
	{
		string fixedText = base64.Replace("\r", "").Replace("\n", "").Replace(' ', '+');
		int remainder = fixedText.Length % 4;
		if (remainder > 0)
		{
			fixedText = fixedText.PadRight(fixedText.Length + 4 - remainder, '=');
		}
		return fixedText;
	}

	public static string FullPath(Transform xfm)
	{
		return xfm.parent == null ? xfm.name : FullPath(xfm.parent) + "/" + xfm.name;
	}

	public static string FullPath(GameObject obj) => FullPath(obj.transform);

	/// <summary>
	/// The path of the transform with each step's sibling index, so two objects of the same name
	/// under one parent differ.
	/// </summary>
	public static string FullUniquePath(Transform xfm)
	{
		string step = $"{xfm.name}[{xfm.GetSiblingIndex()}]";
		return xfm.parent == null ? step : FullUniquePath(xfm.parent) + "/" + step;
	}

	public static bool ContainsLayer(LayerMask mask, int layer)
	{
		return (mask.value & (1 << layer)) != 0;
	}

	/// <summary>
	/// The mesh's vertex layout as a temporary native array, as the mesh jobs take it.
	/// </summary>
	public static NativeArray<VertexAttributeDescriptor> GetVertexAttributes(Mesh mesh)
	{
		VertexAttributeDescriptor[] attributes = mesh.GetVertexAttributes();
		return CreateNativeArrayFromSubarray(attributes, attributes.Length);
	}

	#endregion

	#region Pooling

	/// <summary>
	/// An instance of the prefab from its pool (made on first use), placed and active.
	/// </summary>
	public static GameObject PoolInstantiate(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		return ObjectPool.SetupPool(prefab).InstantiateObject(position, rotation);
	}

	/// <summary>
	/// Like PoolInstantiate for a component's prefab; with keepPoolTransform the instance keeps the
	/// pool's origin pose instead of the given one.
	/// </summary>
	public static T PoolInstantiateCom<T>(T prefab, Vector3 position = default, Quaternion rotation = default, bool keepPoolTransform = false) where T : Component
	{
		// A rotation left at its default (all zero) is no rotation.
		bool noRotation = keepPoolTransform || (rotation.x == 0f && rotation.y == 0f && rotation.z == 0f && rotation.w == 0f);
		GameObject instance = ObjectPool.SetupPool(prefab.gameObject).InstantiateObject(keepPoolTransform ? Vector3.zero : position, noRotation ? Quaternion.identity : rotation);
		return instance.GetComponent<T>();
	}

	/// <summary>
	/// Returns a pooled instance to its pool; an object that came from no pool is destroyed.
	/// </summary>
	public static void Recycle(GameObject obj)
	{
		if (obj == null) return;
		CleanupTimer timer = obj.GetComponent<CleanupTimer>();
		if (timer != null)
		{
			timer.Cleanup();
		}
		else
		{
			UnityEngine.Object.Destroy(obj);
		}
	}

	public static void Recycle(Component component)
	{
		if (component != null) Recycle(component.gameObject);
	}

	#endregion

	#region Main thread and logging

	private static readonly Queue<Action> mainThreadCalls = new Queue<Action>();

	/// <summary>
	/// Hands a call from any thread to the main thread, which runs it in DoMainThreadCalls.
	/// </summary>
	private static void QueueMainThreadCall(Action call)
	{
		lock (mainThreadCalls)
		{
			mainThreadCalls.Enqueue(call);
		}
	}

	public static void DoMainThreadCalls()
	{
		while (true)
		{
			Action call;
			lock (mainThreadCalls)
			{
				if (mainThreadCalls.Count == 0) return;
				call = mainThreadCalls.Dequeue();
			}
			call();
		}
	}

	/// <summary>
	/// Logs from any thread: the message is logged on the main thread.
	/// </summary>
	public static void SafeDebugLog(string message)
	{
		QueueMainThreadCall(() => Debug.Log(message));
	}

	#endregion
}
