/*
 * Points its camera at its own ARGB64 render texture, optionally with a replacement shader
 * filtered by replacementTag. It publishes that texture to all shaders as
 * _UnbumpedWorldNormalsTex, and runs in edit mode too.
 */
using NaughtyAttributes;
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteAlways]
public class UnbumpedWorldNormalsPrePass : MonoBehaviour
{
	[SerializeField]
	private Shader prePassShader;

	[SerializeField]
	private string replacementTag;

	[SerializeField]
	[ReadOnly]
	private Camera cam;

	private RenderTexture prePass;

	private void OnEnable()
	{
		if (cam == null)
		{
			cam = GetComponent<Camera>();
		}
		WELVEREL_Utils.ClearRenderTexture(prePass);
		// The texture size matches the camera's current pixel size, with a 24-bit depth buffer.
		prePass = new RenderTexture(cam.pixelWidth, cam.pixelHeight, 24, RenderTextureFormat.ARGB64);
		// QualitySettings.antiAliasing is 0 when MSAA is off, so clamping gives a valid sample
		// count of 1.
		prePass.antiAliasing = Mathf.Max(1, QualitySettings.antiAliasing);
		cam.targetTexture = prePass;
		if (prePassShader != null)
		{
			cam.SetReplacementShader(prePassShader, replacementTag);
		}
		Shader.SetGlobalTexture("_UnbumpedWorldNormalsTex", prePass);
	}

	private void OnDisable()
	{
		if (cam == null)
		{
			cam = GetComponent<Camera>();
		}
		// Only the replacement shader is undone; the camera keeps its target texture.
		if (prePassShader != null)
		{
			cam.ResetReplacementShader();
		}
	}
}
