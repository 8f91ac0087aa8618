// Stands in for Unity's UnityEngine.Rendering.CommandBuffer and RenderTargetIdentifier: commands are recorded and counted; nothing executes them.
using UnityEngine;

namespace UnityEngine.Rendering
{
	public enum BuiltinRenderTextureType { None = 0, CurrentActive = 1, CameraTarget = 2 }

	public struct RenderTargetIdentifier
	{
		public readonly BuiltinRenderTextureType type;
		public readonly Texture texture;
		public readonly int nameID;

		public RenderTargetIdentifier(BuiltinRenderTextureType type) { this.type = type; texture = null; nameID = 0; }
		public RenderTargetIdentifier(Texture tex) { type = BuiltinRenderTextureType.None; texture = tex; nameID = 0; }
		public RenderTargetIdentifier(int nameID) { type = BuiltinRenderTextureType.None; texture = null; this.nameID = nameID; }

		public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) { return new RenderTargetIdentifier(type); }
		public static implicit operator RenderTargetIdentifier(Texture tex) { return new RenderTargetIdentifier(tex); }
		public static implicit operator RenderTargetIdentifier(int nameID) { return new RenderTargetIdentifier(nameID); }
	}

	public class CommandBuffer : System.IDisposable
	{
		public string name { get; set; } = "";

		/// <summary>How many commands have been recorded since the last Clear.</summary>
		public int sizeInBytes { get; private set; }

		internal void RecordBlit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass) { sizeInBytes++; }

		public void Clear() { sizeInBytes = 0; }
		public void Release() { Clear(); }
		public void Dispose() { Release(); }
	}
}
