// Stands in for Unity's UnityEngine.Material and MaterialPropertyBlock (shader and properties held as set; nothing is drawn).
namespace UnityEngine
{
	public partial class Material : Object
	{
		ShaderPropertyStore m_Props;
		internal ShaderPropertyStore props { get { return ShaderPropertyStore.For(ref m_Props, this); } }
		const int passCount = 1;

		public Shader shader { get; set; }

		Material() { }

		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : string.Empty; }

		/// <summary>A copy of source: its shader and every property value.</summary>
		public Material(Material source)
		{
			if (source == null) return;
			shader = source.shader;
			props.CopyFrom(source.props);
			name = source.name;
		}

		/// <summary>
		/// A property counts here only once a value is set or copied from a source material;
		/// Unity's HasProperty instead asks whether the shader declares it, so a declared but unset
		/// property gives false in this stub.
		/// </summary>
		public bool HasProperty(string name) { return props.Has(Shader.PropertyToID(name)); }
		public bool HasProperty(int nameID) { return props.Has(nameID); }

		/// <summary>Whether a float value is held for this property.</summary>
		public bool HasFloat(string name) { return HasFloat(Shader.PropertyToID(name)); }
		public bool HasFloat(int nameID) { return props.Get<object>(nameID) is float; }

		/// <summary>Readies a pass for immediate drawing: true when the material has a shader (it has one pass).</summary>
		public bool SetPass(int pass) { return shader != null && pass >= 0 && pass < passCount; }

		public void SetFloat(string name, float value) { props.Set(Shader.PropertyToID(name), value); }
		public void SetFloat(int nameID, float value) { props.Set(nameID, value); }
		/// <summary>
		/// A property never set reads back as the type's default (0 here, a zero colour or vector,
		/// a null texture), unlike Unity, which gives the value the shader declares as its default.
		/// </summary>
		public float GetFloat(string name) { return props.Get<float>(Shader.PropertyToID(name)); }
		public float GetFloat(int nameID) { return props.Get<float>(nameID); }

		public void SetColor(string name, Color value) { props.Set(Shader.PropertyToID(name), value); }
		public Color GetColor(string name) { return props.Get<Color>(Shader.PropertyToID(name)); }

		public void SetVector(string name, Vector4 value) { props.Set(Shader.PropertyToID(name), value); }
		public Vector4 GetVector(string name) { return props.Get<Vector4>(Shader.PropertyToID(name)); }

		public void SetTexture(string name, Texture value) { props.Set(Shader.PropertyToID(name), value); }
		public Texture GetTexture(string name) { return props.Get<Texture>(Shader.PropertyToID(name)); }
		public Texture GetTexture(int nameID) { return props.Get<Texture>(nameID); }

		/// <summary>Held in the texture's "_ST" vector (scale in x and y, offset in z and w), as shaders read it.</summary>
		public void SetTextureOffset(string name, Vector2 value)
		{
			int id = Shader.PropertyToID(name + "_ST");
			Vector4 st = props.Has(id) ? props.Get<Vector4>(id) : new Vector4(1f, 1f, 0f, 0f);
			st.z = value.x;
			st.w = value.y;
			props.Set(id, st);
		}
	}

	/// <summary>Per-draw property values, copied into a Renderer by SetPropertyBlock and out by GetPropertyBlock.</summary>
	public sealed class MaterialPropertyBlock
	{
		internal readonly ShaderPropertyStore props;

		public MaterialPropertyBlock() { props = new ShaderPropertyStore(this); }

		public void SetFloat(string name, float value) { props.Set(Shader.PropertyToID(name), value); }
		public void SetFloat(int nameID, float value) { props.Set(nameID, value); }
		public float GetFloat(string name) { return props.Get<float>(Shader.PropertyToID(name)); }
		public float GetFloat(int nameID) { return props.Get<float>(nameID); }

		public void SetColor(string name, Color value) { props.Set(Shader.PropertyToID(name), value); }
		public Color GetColor(string name) { return props.Get<Color>(Shader.PropertyToID(name)); }

		public void SetVector(string name, Vector4 value) { props.Set(Shader.PropertyToID(name), value); }
		public void SetVector(int nameID, Vector4 value) { props.Set(nameID, value); }
		public Vector4 GetVector(string name) { return props.Get<Vector4>(Shader.PropertyToID(name)); }
		public Vector4 GetVector(int nameID) { return props.Get<Vector4>(nameID); }

		public void SetTexture(string name, Texture value) { props.Set(Shader.PropertyToID(name), value); }
		public void SetTexture(int nameID, Texture value) { props.Set(nameID, value); }
		public Texture GetTexture(string name) { return props.Get<Texture>(Shader.PropertyToID(name)); }
		public Texture GetTexture(int nameID) { return props.Get<Texture>(nameID); }

		public void SetFloatArray(string name, float[] values) { props.Set(Shader.PropertyToID(name), (float[])values.Clone()); }
		public void SetFloatArray(int nameID, float[] values) { props.Set(nameID, (float[])values.Clone()); }
		public void SetVectorArray(string name, Vector4[] values) { props.Set(Shader.PropertyToID(name), (Vector4[])values.Clone()); }
		public void SetVectorArray(int nameID, Vector4[] values) { props.Set(nameID, (Vector4[])values.Clone()); }
	}
}
