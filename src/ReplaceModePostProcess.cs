/*
 * Camera image effect that runs a material over the opaque image through EraseModePostProcess's
 * corner-ray blit.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ReplaceModePostProcess : MonoBehaviour
{
    [SerializeField]
    private Camera camera;

    [SerializeField]
    private Material effectMaterial;

    [ImageEffectOpaque]
    protected void OnRenderImage(RenderTexture src, RenderTexture dst)
    {
        EraseModePostProcess.RaycastCornerBlit(camera, src, dst, effectMaterial);
    }
}
