// Stands in for Unity's UnityEngine.Material (holds its shader, properties and keywords as set; nothing is drawn).
namespace UnityEngine
{
	public partial class Material : Object
	{
		ShaderPropertyStore m_Props;
		internal ShaderPropertyStore props { get { return ShaderPropertyStore.For(ref m_Props, this); } }
		static readonly int colorId = Shader.PropertyToID("_Color");

		public Shader shader { get; set; }
		const int passCount = 1;

		Material() { }

		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : string.Empty; }

		public Material(Material source)
		{
			if (source == null) return;
			shader = source.shader;
			props.CopyFrom(source.props);
			name = source.name;
		}

		public Color color { get { return GetColor(colorId); } set { SetColor(colorId, value); } }

		/// <summary>Whether a float value is held for this property.</summary>
		public bool HasFloat(string name) { return HasFloat(Shader.PropertyToID(name)); }
		public bool HasFloat(int nameID) { return props.Has(nameID) && props.Get<object>(nameID) is float; }

		/// <summary>Readies a pass for immediate drawing: true when the material has a shader (it has one pass).</summary>
		public bool SetPass(int pass) { return shader != null && pass >= 0 && pass < passCount; }

		/// <summary>Held in the texture's "_ST" vector (scale in x and y, offset in z and w), as shaders read it.</summary>
		public void SetTextureOffset(string name, Vector2 value)
		{
			int id = Shader.PropertyToID(name + "_ST");
			Vector4 st = props.Has(id) ? props.Get<Vector4>(id) : new Vector4(1f, 1f, 0f, 0f);
			st.z = value.x;
			st.w = value.y;
			props.Set(id, st);
		}

		public bool HasProperty(string name) { return props.Has(Shader.PropertyToID(name)); }
		public bool HasProperty(int nameID) { return props.Has(nameID); }

		public void SetFloat(string name, float value) { props.Set(Shader.PropertyToID(name), value); }
		public void SetFloat(int nameID, float value) { props.Set(nameID, value); }
		public float GetFloat(string name) { return props.GetFloat(Shader.PropertyToID(name)); }
		public float GetFloat(int nameID) { return props.GetFloat(nameID); }

		public void SetInt(string name, int value) { props.Set(Shader.PropertyToID(name), value); }
		public void SetInt(int nameID, int value) { props.Set(nameID, value); }
		public int GetInt(string name) { return props.GetInt(Shader.PropertyToID(name)); }
		public int GetInt(int nameID) { return props.GetInt(nameID); }

		public void SetColor(string name, Color value) { props.Set(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { props.Set(nameID, value); }
		public Color GetColor(string name) { return props.Get<Color>(Shader.PropertyToID(name)); }
		public Color GetColor(int nameID) { return props.Get<Color>(nameID); }

		public void SetVector(string name, Vector4 value) { props.Set(Shader.PropertyToID(name), value); }
		public void SetVector(int nameID, Vector4 value) { props.Set(nameID, value); }
		public Vector4 GetVector(string name) { return props.Get<Vector4>(Shader.PropertyToID(name)); }
		public Vector4 GetVector(int nameID) { return props.Get<Vector4>(nameID); }

		public void SetMatrix(string name, Matrix4x4 value) { props.Set(Shader.PropertyToID(name), value); }
		public void SetMatrix(int nameID, Matrix4x4 value) { props.Set(nameID, value); }

		public void SetTexture(string name, Texture value) { props.Set(Shader.PropertyToID(name), value); }
		public void SetTexture(int nameID, Texture value) { props.Set(nameID, value); }
		public Texture GetTexture(string name) { return props.Get<Texture>(Shader.PropertyToID(name)); }
		public Texture GetTexture(int nameID) { return props.Get<Texture>(nameID); }

		public void SetFloatArray(string name, float[] values) { props.Set(Shader.PropertyToID(name), values); }
		public void SetFloatArray(int nameID, float[] values) { props.Set(nameID, values); }
		public void SetVectorArray(string name, Vector4[] values) { props.Set(Shader.PropertyToID(name), values); }
		public void SetVectorArray(int nameID, Vector4[] values) { props.Set(nameID, values); }

		public void EnableKeyword(string keyword) { props.EnableKeyword(keyword); }
		public void DisableKeyword(string keyword) { props.DisableKeyword(keyword); }
		public bool IsKeywordEnabled(string keyword) { return props.IsKeywordEnabled(keyword); }
	}

	public sealed class MaterialPropertyBlock
	{
		internal readonly ShaderPropertyStore props;

		public MaterialPropertyBlock() { props = new ShaderPropertyStore(this); }

		public bool isEmpty { get { return props.Count == 0; } }
		public void Clear() { props.Clear(); }

		public void SetFloat(string name, float value) { props.Set(Shader.PropertyToID(name), value); }
		public void SetFloat(int nameID, float value) { props.Set(nameID, value); }
		public float GetFloat(string name) { return props.GetFloat(Shader.PropertyToID(name)); }
		public float GetFloat(int nameID) { return props.GetFloat(nameID); }

		public void SetInt(string name, int value) { props.Set(Shader.PropertyToID(name), value); }
		public void SetInt(int nameID, int value) { props.Set(nameID, value); }
		public int GetInt(string name) { return props.GetInt(Shader.PropertyToID(name)); }
		public int GetInt(int nameID) { return props.GetInt(nameID); }

		public void SetColor(string name, Color value) { props.Set(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { props.Set(nameID, value); }
		public Color GetColor(string name) { return props.Get<Color>(Shader.PropertyToID(name)); }
		public Color GetColor(int nameID) { return props.Get<Color>(nameID); }

		public void SetVector(string name, Vector4 value) { props.Set(Shader.PropertyToID(name), value); }
		public void SetVector(int nameID, Vector4 value) { props.Set(nameID, value); }
		public Vector4 GetVector(string name) { return props.Get<Vector4>(Shader.PropertyToID(name)); }
		public Vector4 GetVector(int nameID) { return props.Get<Vector4>(nameID); }

		public void SetMatrix(string name, Matrix4x4 value) { props.Set(Shader.PropertyToID(name), value); }
		public void SetMatrix(int nameID, Matrix4x4 value) { props.Set(nameID, value); }

		public void SetTexture(string name, Texture value) { props.Set(Shader.PropertyToID(name), value); }
		public void SetTexture(int nameID, Texture value) { props.Set(nameID, value); }
		public Texture GetTexture(string name) { return props.Get<Texture>(Shader.PropertyToID(name)); }
		public Texture GetTexture(int nameID) { return props.Get<Texture>(nameID); }

		public void SetFloatArray(string name, float[] values) { props.Set(Shader.PropertyToID(name), values); }
		public void SetFloatArray(int nameID, float[] values) { props.Set(nameID, values); }
		public void SetVectorArray(string name, Vector4[] values) { props.Set(Shader.PropertyToID(name), values); }
		public void SetVectorArray(int nameID, Vector4[] values) { props.Set(nameID, values); }
	}
}
