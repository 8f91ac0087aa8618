// Stands in for Unity's UnityEngine.Light (type, colour, intensity, range held; nothing is lit).
namespace UnityEngine
{
	public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

	public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }

	public partial class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public float spotAngle { get; set; } = 30f;
		public float innerSpotAngle { get; set; } = 21.8f;
		public float bounceIntensity { get; set; } = 1f;
		public LightShadows shadows { get; set; } = LightShadows.None;
		public float shadowStrength { get; set; } = 1f;
		public Texture cookie { get; set; }
		public int cullingMask { get; set; } = -1;
		public LightRenderMode renderMode { get; set; }
	}

	public struct LOD
	{
		public float screenRelativeTransitionHeight;
		public float fadeTransitionWidth;
		public Renderer[] renderers;

		public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
		{
			this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
			this.renderers = renderers;
			fadeTransitionWidth = 0f;
		}
	}

	public enum LODFadeMode { None = 0, CrossFade = 1, SpeedTree = 2 }

	public partial class LODGroup : Component
	{
		LOD[] m_LODs = new LOD[0];

		public float size { get; set; } = 1f;
		public Vector3 localReferencePoint { get; set; }
		public bool enabled { get; set; } = true;
		public bool animateCrossFading { get; set; }
		public LODFadeMode fadeMode { get; set; }
		public int lodCount { get { return m_LODs.Length; } }

		public LOD[] GetLODs() { return (LOD[])m_LODs.Clone(); }
		public void SetLODs(LOD[] lods) { m_LODs = lods != null ? (LOD[])lods.Clone() : new LOD[0]; }
		public void RecalculateBounds() { }
		public void ForceLOD(int index) { }
	}
}
