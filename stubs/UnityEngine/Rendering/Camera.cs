// Stands in for Unity's UnityEngine.Camera (view settings held, viewport projection computed from the transform; nothing is rendered).
using System.Collections.Generic;

namespace UnityEngine
{
	[System.Flags]
	public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

	public partial class Camera : Behaviour
	{
		static readonly List<Camera> s_All = new List<Camera>();
		float m_Aspect = -1f;

		public Camera() { s_All.Add(this); }

		/// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				s_All.RemoveAll(c => ReferenceEquals(c, null) || c.m_Destroyed);
				foreach (var c in s_All)
					if (c.m_GameObject != null && c.isActiveAndEnabled && c.m_GameObject.CompareTag("MainCamera"))
						return c;
				return null;
			}
		}

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public int cullingMask { get; set; } = -1;
		public DepthTextureMode depthTextureMode { get; set; }
		public bool allowDynamicResolution { get; set; }
		public RenderTexture targetTexture { get; set; }
		internal Shader replacementShader;
		internal string replacementTag;

		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		/// <summary>Width over height of the target, unless set.</summary>
		public float aspect
		{
			get
			{
				if (m_Aspect > 0f) return m_Aspect;
				int h = pixelHeight;
				return h > 0 ? (float)pixelWidth / h : 1f;
			}
			set { m_Aspect = value; }
		}

		public void SetReplacementShader(Shader shader, string replacementTag) { replacementShader = shader; this.replacementTag = replacementTag; }
		public void ResetReplacementShader() { replacementShader = null; replacementTag = null; }

		// Projection: the camera looks along its local +Z; a viewport point is (0..1, 0..1, distance along the view axis).

		Vector3 CameraPosition { get { var t = transform; return t != null ? t.position : Vector3.zero; } }
		Quaternion CameraRotation { get { var t = transform; return t != null ? t.rotation : Quaternion.identity; } }

		float HalfHeightAt(float distance)
		{
			return distance * (float)System.Math.Tan(fieldOfView * 0.5 * System.Math.PI / 180.0);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(CameraRotation) * (position - CameraPosition);
			float d = local.z;
			float halfH = HalfHeightAt(System.Math.Abs(d) > 1e-7f ? d : 1e-7f);
			float halfW = halfH * aspect;
			return new Vector3(0.5f + 0.5f * local.x / halfW, 0.5f + 0.5f * local.y / halfH, d);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float d = position.z;
			float halfH = HalfHeightAt(d);
			float halfW = halfH * aspect;
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * halfW, (position.y - 0.5f) * 2f * halfH, d);
			return CameraPosition + CameraRotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		/// <summary>The ray from the near plane through a viewport point.</summary>
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(origin, origin - CameraPosition);
		}
	}
}
