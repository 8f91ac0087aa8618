// Stands in for UPGEN Lighting's UL_Renderer (global): the fast lights of a frame are counted for the camera; nothing is lit.
using UnityEngine;

public static class UL_Renderer
{
	/// <summary>Whether prop lights are left out (the lowest light quality).</summary>
	public static bool cullPropLights;

	/// <summary>The position of the camera the lights were last set up for.</summary>
	public static Vector3 currentCameraPosition;

	/// <summary>How many lights were added since the last camera setup.</summary>
	public static int lightCount { get; private set; }

	public static void Add(in Vector3 position, in float range, in Color color, bool isStatic)
	{
		lightCount++;
	}

	/// <summary>Takes the camera's position for the next frame's light culling and starts counting anew.</summary>
	public static void SetupForCamera(Camera camera, MaterialPropertyBlock properties)
	{
		currentCameraPosition = camera.transform.position;
		lightCount = 0;
	}
}
