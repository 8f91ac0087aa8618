// Stands in for Unity's UnityEngine.Rendering.CommandBuffer and RenderTargetIdentifier: draws are recorded on the buffer; nothing executes them.
using UnityEngine;

namespace UnityEngine.Rendering
{
	public struct RenderTargetIdentifier
	{
		internal readonly Texture texture;

		public RenderTargetIdentifier(Texture tex) { texture = tex; }

		public static implicit operator RenderTargetIdentifier(Texture tex) { return new RenderTargetIdentifier(tex); }
	}

	public class CommandBuffer
	{
		/// <summary>Full-screen draws recorded so far.</summary>
		internal int blitCount;

		internal void RecordBlit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass) { blitCount++; }
	}
}
