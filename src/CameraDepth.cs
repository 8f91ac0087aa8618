/*
 * Sets the camera's depth texture mode to the serialized value while enabled, in both edit and
 * play mode, and resets it to None when disabled.
 */
using UnityEngine;

[RequireComponent(typeof(Camera)), ExecuteAlways]
public class CameraDepth : MonoBehaviour
{
    private Camera cam;
    [SerializeField] private DepthTextureMode depthTextureMode;
    
    
    private void OnEnable()
    {
        cam = GetComponent<Camera>();
        cam.depthTextureMode = depthTextureMode;
    }

    private void OnDisable()
    {
        cam = GetComponent<Camera>();
        cam.depthTextureMode = DepthTextureMode.None;
    }
}
