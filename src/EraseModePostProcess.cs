using UnityEngine;


[RequireComponent(typeof(Camera))]
public class EraseModePostProcess : MonoBehaviour
{
	[SerializeField] Camera camera;
	[SerializeField] Material eraseModeEffect;

	[ImageEffectOpaque]
	protected void OnRenderImage(RenderTexture src, RenderTexture dst)
	{
		RaycastCornerBlit(camera, src, dst, eraseModeEffect);
	}

	/// <summary>
	/// Draws a fullscreen quad. Each corner carries, in texcoord 1, the view ray to the far plane,
	/// so the shader can rebuild world positions from depth.
	/// </summary>
	public static void RaycastCornerBlit(Camera camera, RenderTexture source, RenderTexture dest,  Material mat)
	{
		float camFar = camera.farClipPlane;
		float camFov = camera.fieldOfView;
		float camAspect = camera.aspect;

		float fovWHalf = camFov * 0.5f;

		Vector3 toRight = camera.transform.right * Mathf.Tan(fovWHalf * Mathf.Deg2Rad) * camAspect;
		Vector3 toTop = camera.transform.up * Mathf.Tan(fovWHalf * Mathf.Deg2Rad);

		Vector3 topLeft = (camera.transform.forward - toRight + toTop);
		// All four corners share one length, the far-plane distance along the corner ray. This
		// makes the interpolated rays hit the far plane.
		float camScale = topLeft.magnitude * camFar;

		topLeft.Normalize();
		topLeft *= camScale;

		Vector3 topRight = (camera.transform.forward + toRight + toTop);
		topRight.Normalize();
		topRight *= camScale;

		Vector3 bottomRight = (camera.transform.forward + toRight - toTop);
		bottomRight.Normalize();
		bottomRight *= camScale;

		Vector3 bottomLeft = (camera.transform.forward - toRight - toTop);
		bottomLeft.Normalize();
		bottomLeft *= camScale;

		RenderTexture.active = dest;

		mat.SetTexture("_MainTex", source);
		GL.PushMatrix();
		GL.LoadOrtho(); // Note: z value of vertices don't make a difference because we are using ortho projection

		mat.SetPass(0);

		GL.Begin(GL.QUADS);

		// Corner order matches the ortho quad: bottom-left (0,0), then counter-clockwise. The
		// corner rays must follow this same order.
		GL.MultiTexCoord2(0, 0.0f, 0.0f);
		GL.MultiTexCoord(1, bottomLeft);
		GL.Vertex3(0.0f, 0.0f, 0.0f);

		GL.MultiTexCoord2(0, 1.0f, 0.0f);
		GL.MultiTexCoord(1, bottomRight);
		GL.Vertex3(1.0f, 0.0f, 0.0f);

		GL.MultiTexCoord2(0, 1.0f, 1.0f);
		GL.MultiTexCoord(1, topRight);
		GL.Vertex3(1.0f, 1.0f, 0.0f);

		GL.MultiTexCoord2(0, 0.0f, 1.0f);
		GL.MultiTexCoord(1, topLeft);
		GL.Vertex3(0.0f, 1.0f, 0.0f);

		GL.End();
		GL.PopMatrix();
	}
}
