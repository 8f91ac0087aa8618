// Stands in for Unity's UnityEngine.LineRenderer (positions and colours held; nothing is drawn).
namespace UnityEngine
{
	public partial class LineRenderer : Renderer
	{
		Vector3[] m_Positions = { new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 1f) }; // a new LineRenderer has two points, as in Unity
		int m_OwnerId; // the instance id of the object these tables belong to (a field-by-field clone carries the original's)

		Vector3[] Positions
		{
			get
			{
				if (m_OwnerId != GetInstanceID()) { m_OwnerId = GetInstanceID(); m_Positions = (Vector3[])m_Positions.Clone(); }
				return m_Positions;
			}
		}

		public bool useWorldSpace { get; set; } = true;
		public Color startColor { get; set; } = new Color(1f, 1f, 1f, 1f);
		public Color endColor { get; set; } = new Color(1f, 1f, 1f, 1f);
		public Gradient colorGradient { get; set; }

		public int positionCount
		{
			get { return m_Positions.Length; }
			set { System.Array.Resize(ref m_Positions, System.Math.Max(0, value)); }
		}

		public void SetPosition(int index, Vector3 position) { Positions[index] = position; }
		public Vector3 GetPosition(int index) { return m_Positions[index]; }

		public void SetPositions(Vector3[] positions)
		{
			if (positions == null) return;
			int n = System.Math.Min(positions.Length, m_Positions.Length);
			System.Array.Copy(positions, Positions, n);
		}

	}
}
