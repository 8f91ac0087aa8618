using System.Collections.Generic;
using Unity.Collections;
using Unity.Mathematics;
using TMPro;
using UnityEngine;

/// <summary>
/// WELVEREL_Utils' helpers in the extension form that many callers use (value.Helper(...));
/// each forwards to the helper of the same name.
/// </summary>
public static class WELVEREL_UtilsExtensions
{
	/// <summary>
	/// Each method adds nothing and behaves exactly as the WELVEREL_Utils helper it calls.
	/// </summary>
	public static int RoundToInt(this float value)
	{
		return WELVEREL_Utils.RoundToInt(value);
	}

	public static float Abs(this float value)
	{
		return WELVEREL_Utils.Abs(value);
	}

	/// <summary>
	/// An int overload, so that Abs on an int neither converts to float nor loses precision.
	/// </summary>
	public static int Abs(this int value)
	{
		return WELVEREL_Utils.Abs(value);
	}

	public static void ToggleActive(this GameObject obj, bool active)
	{
		WELVEREL_Utils.ToggleActive(obj, active);
	}

	public static void ToggleAlpha(this CanvasGroup group, bool visible)
	{
		WELVEREL_Utils.ToggleAlpha(group, visible);
	}

	public static void ToggleEverything(this CanvasGroup group, bool on)
	{
		WELVEREL_Utils.ToggleEverything(group, on);
	}

	public static void SetTextIfChanged(this TMP_Text text, string value)
	{
		WELVEREL_Utils.SetTextIfChanged(text, value);
	}

	public static void SetLocFormatString(this TMP_Text text, string format, params object[] args)
	{
		WELVEREL_Utils.SetLocFormatString(text, format, args);
	}

	public static void SetLocFormatStringFromHash(this TMP_Text text, string hash, params object[] args)
	{
		WELVEREL_Utils.SetLocFormatStringFromHash(text, hash, args);
	}

	public static int Sqr(this int value)
	{
		return WELVEREL_Utils.Sqr(value);
	}

	public static float Sqr(this float value)
	{
		return WELVEREL_Utils.Sqr(value);
	}


	public static int Sign(this float value)
	{
		return WELVEREL_Utils.Sign(value);
	}

	public static int DivideAndTakeFloor(this int value, int divisor)
	{
		return WELVEREL_Utils.DivideAndTakeFloor(value, divisor);
	}

	/// <summary>
	/// "this in" passes the struct by read-only reference, with no copy. It can still be called on
	/// a temporary value, because the compiler makes a local copy for it.
	/// </summary>
	public static int3 AsInt3(this in Vector3Int v)
	{
		return WELVEREL_Utils.AsInt3(in v);
	}

	public static Vector3 ToVector3(this in Vector3Int v)
	{
		return WELVEREL_Utils.ToVector3(in v);
	}

	public static float SqrDistance(this in Vector3 a, in Vector3 b)
	{
		return WELVEREL_Utils.SqrDistance(in a, in b);
	}

	public static float Dot(this in Vector3 a, in Vector3 b)
	{
		return WELVEREL_Utils.Dot(in a, in b);
	}

	public static Vector3 NoY(this Vector3 v)
	{
		return WELVEREL_Utils.NoY(v);
	}

	public static Vector3 DirectionTo(this in Vector3 from, in Vector3 to)
	{
		return WELVEREL_Utils.DirectionTo(in from, in to);
	}

	public static Vector3 LerpUnclamped(this in Vector3 a, in Vector3 b, float t)
	{
		return WELVEREL_Utils.LerpUnclamped(in a, in b, t);
	}

	public static Vector3 Bezier(this in Vector3 a, in Vector3 b, in Vector3 c, in Vector3 d, float t)
	{
		return WELVEREL_Utils.Bezier(in a, in b, in c, in d, t);
	}

	public static Vector3 BezierTangent(this in Vector3 a, in Vector3 b, in Vector3 c, in Vector3 d, float t)
	{
		return WELVEREL_Utils.BezierTangent(in a, in b, in c, in d, t);
	}

	/// <summary>
	/// "this ref" lets the helper change the caller's own Vector3Int. The receiver must therefore
	/// be a variable or field; a property or method result is refused by the compiler.
	/// </summary>
	public static void TakeMin(this ref Vector3Int value, in Vector3Int other)
	{
		WELVEREL_Utils.TakeMin(ref value, in other);
	}

	public static void TakeMax(this ref Vector3Int value, in Vector3Int other)
	{
		WELVEREL_Utils.TakeMax(ref value, in other);
	}

	public static Vector4 GetPlaneFromNormal(this in Vector3 point, in Vector3 normal)
	{
		return WELVEREL_Utils.GetPlaneFromNormal(in point, in normal);
	}

	public static bool GetPlaneIntersect(this in Vector4 plane, in Vector3 origin, in Vector3 direction, out Vector3 hit)
	{
		return WELVEREL_Utils.GetPlaneIntersect(in plane, in origin, in direction, out hit);
	}

	public static Vector3Int GetVoxel(this Vector3 position)
	{
		return WELVEREL_Utils.GetVoxel(position);
	}

	public static Vector3 FromVoxel(this Vector3Int voxel)
	{
		return WELVEREL_Utils.FromVoxel(voxel);
	}

	public static Vector3Int GetNearestVoxel(this Vector3 position)
	{
		return WELVEREL_Utils.GetNearestVoxel(position);
	}

	public static Vector3Int DirectionFromBounds(this in Vector3Int pos, in Vector3Int min, in Vector3Int max)
	{
		return WELVEREL_Utils.DirectionFromBounds(in pos, in min, in max);
	}

	public static void GetAllCoordsNonAlloc(this in GridInfo gridInfo, ref List<Vector3Int> coords)
	{
		WELVEREL_Utils.GetAllCoordsNonAlloc(in gridInfo, ref coords);
	}

	/// <summary>
	/// Changes the caller's GridInfo in place, so call it on the stored value, not a copy taken
	/// from it.
	/// </summary>
	public static void SetYawRotation(this ref GridInfo gridInfo, in int yaw)
	{
		WELVEREL_Utils.SetYawRotation(ref gridInfo, in yaw);
	}

	public static void SetBottomCenter(this ref GridInfo gridInfo, in Vector3 bottomCenter)
	{
		WELVEREL_Utils.SetBottomCenter(ref gridInfo, in bottomCenter);
	}

	/// <summary>
	/// Grows the caller's Bounds in place, as with the other "this ref" methods.
	/// </summary>
	public static void EncapsulateMachine(this ref Bounds bounds, GenericMachineInstanceRef machine)
	{
		WELVEREL_Utils.EncapsulateMachine(ref bounds, machine);
	}

	public static int OrientationEnumToRotation(this ProceduralBuilder.AutoOrientationDirection direction)
	{
		return WELVEREL_Utils.OrientationEnumToRotation(direction);
	}

	public static GenericMachineInstanceRef FindMachineRef(this GameObject obj)
	{
		return WELVEREL_Utils.FindMachineRef(obj);
	}

	public static MachineBasedLogisticsObject FindRootmostMachineBasedLogisticsObject(this Transform xfm)
	{
		return WELVEREL_Utils.FindRootmostMachineBasedLogisticsObject(xfm);
	}

	public static Matrix4x4 GetTRSMatrixOptimized(this in Vector3 position, in Quaternion rotation)
	{
		return WELVEREL_Utils.GetTRSMatrixOptimized(in position, in rotation);
	}

	public static Matrix4x4 GetTRSMatrixOptimized(this in Vector3 position, in Quaternion rotation, in Vector3 scale)
	{
		return WELVEREL_Utils.GetTRSMatrixOptimized(in position, in rotation, in scale);
	}

	public static Vector3 GetPositionFast(this in Matrix4x4 matrix)
	{
		return WELVEREL_Utils.GetPositionFast(in matrix);
	}

	/// <summary>
	/// This overload writes to an out variable instead of returning a Vector3.
	/// </summary>
	public static void GetPositionFast(this in Matrix4x4 matrix, out Vector3 position)
	{
		WELVEREL_Utils.GetPositionFast(in matrix, out position);
	}

	public static Matrix4x4 GetTranslationMatrix(this in Vector3 position)
	{
		return WELVEREL_Utils.GetTranslationMatrix(in position);
	}

	/// <summary>
	/// When System.Linq is also in scope, list.First() and list.Last() on a List bind to these
	/// methods instead of LINQ's. A List argument is a better match than an IEnumerable one.
	/// </summary>
	public static T First<T>(this List<T> list)
	{
		return WELVEREL_Utils.First<T>(list);
	}

	public static T Last<T>(this List<T> list)
	{
		return WELVEREL_Utils.Last<T>(list);
	}

	public static void AddUnique<T>(this List<T> list, T item)
	{
		WELVEREL_Utils.AddUnique<T>(list, item);
	}

	/// <summary>
	/// Returns a ref to the element, not a copy, so writes through it are not lost on a copy.
	/// </summary>
	public static unsafe ref T GetElementByRef<T>(this NativeArray<T> array, int index) where T : struct
	{
		return ref WELVEREL_Utils.GetElementByRef<T>(array, index);
	}

	public static string FullPath(this Transform xfm)
	{
		return WELVEREL_Utils.FullPath(xfm);
	}
}
