/*
 * Sends the attached camera's output into its own render texture, sized to the camera's pixel
 * dimensions, and publishes that texture to all shaders under one global name. A replacement
 * shader is applied when one is assigned. OnEnable rebuilds this setup on every enable, including
 * in edit mode, and OnDisable resets only the replacement shader.
 */
using NaughtyAttributes;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class InWorldUIPrePass : MonoBehaviour
{

    [SerializeField]
    private Shader prePassShader;
    [SerializeField]
    private string replacementTag;

    [ReadOnly]
    [SerializeField]
    private Camera cam;
    private RenderTexture prePass;

    private void OnEnable()
    {
        if(cam == null)
        {
            cam = GetComponent<Camera>();
        }
        WELVEREL_Utils.ClearRenderTexture(prePass);
        prePass = new RenderTexture(cam.pixelWidth, cam.pixelHeight, 24);
        // Max keeps the sample count at least 1, since QualitySettings reports 0 when antialiasing
        // is off.
        prePass.antiAliasing = Mathf.Max(1, QualitySettings.antiAliasing);
        cam.targetTexture = prePass;

        if (prePassShader != null) 
        {
            cam.SetReplacementShader(prePassShader, replacementTag);
        }

        Shader.SetGlobalTexture("_UpgenMaskTexture", prePass);
    }

    private void OnDisable()
    {
        if(cam == null)
        {
            cam = GetComponent<Camera>();
        }

        if(prePassShader != null)
        {
            cam.ResetReplacementShader();
        }
    }
}
