// Stands in for Unity's UnityEngine textures (Texture, Texture2D, Texture2DArray, RenderTexture) and ShaderVariantCollection: sizes and settings held, no pixels on a GPU.
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63, RG16 = 62 }

	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGB64 = 10, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16 }

	public partial class Texture : Object
	{
		[SerializeField] internal int m_Width;
		[SerializeField] internal int m_Height;

		public int width { get { return m_Width; } }
		public int height { get { return m_Height; } }
		public int anisoLevel { get; set; } = 1;
		public float mipMapBias { get; set; }

		/// <summary>The size of one texel: one over width and height.</summary>
		public Vector2 texelSize { get { return new Vector2(m_Width > 0 ? 1f / m_Width : 0f, m_Height > 0 ? 1f / m_Height : 0f); } }
	}

	public sealed partial class Texture2D : Texture
	{
		internal TextureFormat format;

		Texture2D() { }

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			m_Width = width;
			m_Height = height;
			format = textureFormat;
		}

		/// <summary>Copies from the active render target into this texture; nothing is ever drawn, so there is nothing to copy.</summary>
		public void ReadPixels(Rect source, int destX, int destY) { }

		/// <summary>Uploads to the GPU; there is none, the pixels stay as they are.</summary>
		public void Apply() { }
	}

	public sealed partial class Texture2DArray : Texture
	{
		Texture2DArray() { }
	}

	public sealed class ShaderVariantCollection : Object
	{
		ShaderVariantCollection() { }
	}

	public partial class RenderTexture : Texture
	{
		static readonly System.Collections.Generic.List<RenderTexture> temporaryPool = new System.Collections.Generic.List<RenderTexture>();

		internal int depth;
		internal RenderTextureFormat format;
		internal GraphicsFormat graphicsFormat;

		public int antiAliasing { get; set; } = 1;

		/// <summary>The render target that reads and draws go to; null is the screen.</summary>
		public static RenderTexture active { get; set; }

		RenderTexture() { }

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, 0) { }

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, int mipCount)
		{
			m_Width = width;
			m_Height = height;
			this.depth = depth;
			this.format = format;
			graphicsFormat = format == RenderTextureFormat.ARGB64 ? GraphicsFormat.R16G16B16A16_UNorm : GraphicsFormat.R8G8B8A8_UNorm;
		}

		public RenderTexture(int width, int height, int depth, GraphicsFormat format)
		{
			m_Width = width;
			m_Height = height;
			this.depth = depth;
			graphicsFormat = format;
			this.format = RenderTextureFormat.ARGB32;
		}

		/// <summary>Frees the GPU memory; there is none. The texture stays usable, as in Unity.</summary>
		public void Release() { if (active == this) active = null; }

		/// <summary>A texture of that size from the pool of released temporaries, or a new one.</summary>
		public static RenderTexture GetTemporary(int width, int height)
		{
			for (int i = 0; i < temporaryPool.Count; i++)
			{
				var rt = temporaryPool[i];
				if (rt != null && rt.m_Width == width && rt.m_Height == height)
				{
					temporaryPool.RemoveAt(i);
					return rt;
				}
			}
			return new RenderTexture(width, height, 0);
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp == null || temporaryPool.Contains(temp)) return;
			temp.Release();
			temporaryPool.Add(temp);
		}
	}
}
