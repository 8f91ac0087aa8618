// Stands in for Unity's Post Processing v2 render context, property sheets and blit helpers: the sheets hold their properties; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Rendering.PostProcessing
{
	public sealed class PropertySheet
	{
		public MaterialPropertyBlock properties { get; private set; }
		internal readonly Material material;

		internal PropertySheet(Material material)
		{
			this.material = material;
			properties = new MaterialPropertyBlock();
		}

	}

	/// <summary>One property sheet per shader, made on first request.</summary>
	public sealed class PropertySheetFactory
	{
		readonly Dictionary<Shader, PropertySheet> m_Sheets = new Dictionary<Shader, PropertySheet>();

		public PropertySheet Get(Shader shader)
		{
			if (shader == null) throw new System.ArgumentException("Invalid shader (null)");
			PropertySheet sheet;
			if (!m_Sheets.TryGetValue(shader, out sheet))
			{
				sheet = new PropertySheet(new Material(shader));
				m_Sheets[shader] = sheet;
			}
			return sheet;
		}
	}

	public sealed class PostProcessRenderContext
	{
		public Camera camera { get; set; }
		public CommandBuffer command { get; set; }
		public RenderTargetIdentifier source { get; set; }
		public RenderTargetIdentifier destination { get; set; }
		public PropertySheetFactory propertySheets { get; internal set; } = new PropertySheetFactory();
	}

	public static class RuntimeUtilities
	{
		/// <summary>Queues a full-screen draw on the command buffer; the buffer records it, nothing executes it.</summary>
		public static void BlitFullscreenTriangle(this CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination, PropertySheet propertySheet, int pass)
		{
			if (cmd != null) cmd.RecordBlit(source, destination, propertySheet != null ? propertySheet.material : null, pass);
		}
	}
}
