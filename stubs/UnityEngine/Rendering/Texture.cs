// Stands in for Unity's UnityEngine textures (Texture, Texture2D, Texture2DArray, RenderTexture): sizes and settings held, no pixels on a GPU.
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63, RG16 = 62 }

	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGB64 = 10, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16 }

	public partial class Texture : Object
	{
		protected int m_Width;
		protected int m_Height;

		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
		public int anisoLevel { get; set; } = 1;
		public float mipMapBias { get; set; }

		/// <summary>The size of one texel: one over width and height.</summary>
		public Vector2 texelSize { get { return new Vector2(width > 0 ? 1f / width : 0f, height > 0 ? 1f / height : 0f); } }
	}

	public sealed partial class Texture2D : Texture
	{
		public TextureFormat format { get; private set; }
		Texture2D() { }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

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
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
	}

	public sealed partial class Texture2DArray : Texture
	{
		public int depth { get; private set; }
		public TextureFormat format { get; private set; }

		Texture2DArray() { }

		public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain)
		{
			m_Width = width;
			m_Height = height;
			this.depth = depth;
			format = textureFormat;
		}
	}

	public sealed class ShaderVariantCollection : Object
	{
		ShaderVariantCollection() { }
	}

	public partial class RenderTexture : Texture
	{
		static readonly System.Collections.Generic.List<RenderTexture> temporaryPool = new System.Collections.Generic.List<RenderTexture>();

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		internal GraphicsFormat graphicsFormat;
		public int antiAliasing { get; set; } = 1;
		bool created;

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

		public bool Create() { created = true; return true; }
		public void Release() { created = false; }

		public static RenderTexture GetTemporary(int width, int height) { return GetTemporary(width, height, 0); }

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
		{
			for (int i = 0; i < temporaryPool.Count; i++)
			{
				var rt = temporaryPool[i];
				if (rt != null && rt.width == width && rt.height == height && rt.depth == depthBuffer)
				{
					temporaryPool.RemoveAt(i);
					return rt;
				}
			}
			return new RenderTexture(width, height, depthBuffer);
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp == null) return;
			if (active == temp) active = null;
			temp.Release();
			temporaryPool.Add(temp);
		}
	}
}
