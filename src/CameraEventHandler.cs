/*
 * Exposes a settable pre-render callback on an object that must carry a Camera.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraEventHandler : MonoBehaviour
{
	public delegate void PreRenderEvent();

	public PreRenderEvent OnPreRenderEvent;
}
