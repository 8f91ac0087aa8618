// Stands in for Unity's UnityEngine.UI (Scrollbar: holds its value and handle size, both 0..1).
namespace UnityEngine.UI
{
	public class Scrollbar : Selectable
	{
		[SerializeField] float m_Value;
		[SerializeField] float m_Size = 0.2f;

		// The ScrollRect this bar drives, told of each change of value.
		internal ScrollRect m_ScrollRect;

		public float value
		{
			get { return m_Value; }
			set { Set(value, true); }
		}

		public float size
		{
			get { return m_Size; }
			set { m_Size = Mathf.Clamp01(value); }
		}

		internal void Set(float input, bool sendCallback)
		{
			float v = Mathf.Clamp01(input);
			if (m_Value == v) return;
			m_Value = v;
			if (sendCallback && m_ScrollRect != null) m_ScrollRect.OnScrollbarChanged(this, v);
		}
	}
}
