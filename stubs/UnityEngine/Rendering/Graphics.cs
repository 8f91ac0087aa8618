// Stands in for Unity's UnityEngine.Graphics, GL and Gizmos: draw calls draw nothing (there is no GPU); the state they set is held.
using UnityEngine.Rendering;

namespace UnityEngine
{
	public static class Graphics
	{
		public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }

		// A copy of a texture through a material: there are no pixels to copy.
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }

		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, bool castShadows, bool receiveShadows, bool useLightProbes) { }

		public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows, int layer, Camera camera) { }
		public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, System.Collections.Generic.List<Matrix4x4> matrices) { }
		public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, System.Collections.Generic.List<Matrix4x4> matrices, MaterialPropertyBlock properties) { }
	}

	/// <summary>Immediate-mode drawing: the matrix stack is kept, the vertices go nowhere.</summary>
	public static class GL
	{
		public const int QUADS = 7;

		static readonly System.Collections.Generic.Stack<Matrix4x4> s_Stack = new System.Collections.Generic.Stack<Matrix4x4>();
		static int s_Mode = -1;

		static Matrix4x4 modelview = Matrix4x4.identity;

		public static void PushMatrix() { s_Stack.Push(modelview); }
		public static void PopMatrix() { if (s_Stack.Count > 0) modelview = s_Stack.Pop(); }
		public static void LoadOrtho() { modelview = Matrix4x4.identity; }

		public static void Begin(int mode) { s_Mode = mode; }
		public static void End() { s_Mode = -1; }

		public static void Vertex3(float x, float y, float z) { }
		public static void MultiTexCoord2(int unit, float x, float y) { }
		public static void MultiTexCoord(int unit, Vector3 v) { }

		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
	}

	/// <summary>Editor gizmos: the colour and matrix are kept, nothing is drawn.</summary>
	public static class Gizmos
	{
		public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawSphere(Vector3 center, float radius) { }
	}
}
