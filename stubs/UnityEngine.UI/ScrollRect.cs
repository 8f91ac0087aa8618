// Stands in for Unity's UnityEngine.UI (ScrollRect: scrolls its content inside a viewport; no dragging headless).
namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : MonoBehaviour
	{
		[SerializeField] RectTransform m_Content;
		[SerializeField] RectTransform m_Viewport;
		[SerializeField] Scrollbar m_VerticalScrollbar;

		public RectTransform content
		{
			get { return m_Content; }
			set { m_Content = value; }
		}

		public RectTransform viewport
		{
			get { return m_Viewport; }
			set { m_Viewport = value; }
		}

		public Scrollbar verticalScrollbar
		{
			get { Hook(); return m_VerticalScrollbar; }
			set
			{
				if (m_VerticalScrollbar != null && m_VerticalScrollbar.m_ScrollRect == this)
					m_VerticalScrollbar.m_ScrollRect = null;
				m_VerticalScrollbar = value;
				Hook();
			}
		}

		RectTransform ViewRect
		{
			get { return m_Viewport != null ? m_Viewport : transform as RectTransform; }
		}

		// 0 shows the bottom of the content, 1 its top.
		public float verticalNormalizedPosition
		{
			get
			{
				float viewMin, viewMax, contentMin, contentMax;
				if (!Extents(out viewMin, out viewMax, out contentMin, out contentMax)) return 0f;
				float hidden = (contentMax - contentMin) - (viewMax - viewMin);
				if (hidden <= 0f) return viewMin > contentMin ? 1f : 0f;
				return (viewMin - contentMin) / hidden;
			}
			set { SetVerticalNormalizedPosition(value); }
		}

		void SetVerticalNormalizedPosition(float value)
		{
			float viewMin, viewMax, contentMin, contentMax;
			if (!Extents(out viewMin, out viewMax, out contentMin, out contentMax)) return;
			float hidden = (contentMax - contentMin) - (viewMax - viewMin);
			float wantedMin = viewMin - value * hidden;
			float delta = wantedMin - contentMin;
			if (Mathf.Abs(delta) > 0.001f)
			{
				Vector3 lp = m_Content.localPosition;
				m_Content.localPosition = new Vector3(lp.x, lp.y + delta, lp.z);
			}
			UpdateScrollbar();
		}

		// The view's and the content's vertical extents, both in the view's space.
		bool Extents(out float viewMin, out float viewMax, out float contentMin, out float contentMax)
		{
			viewMin = viewMax = contentMin = contentMax = 0f;
			RectTransform view = ViewRect;
			if (m_Content == null || view == null) return false;
			Rect vr = view.rect;
			viewMin = vr.yMin;
			viewMax = vr.yMax;
			Rect cr = m_Content.rect;
			float a = view.InverseTransformPoint(m_Content.TransformPoint(new Vector3(cr.xMin, cr.yMin, 0f))).y;
			float b = view.InverseTransformPoint(m_Content.TransformPoint(new Vector3(cr.xMax, cr.yMax, 0f))).y;
			contentMin = Mathf.Min(a, b);
			contentMax = Mathf.Max(a, b);
			return true;
		}

		void Hook()
		{
			if (m_VerticalScrollbar != null) m_VerticalScrollbar.m_ScrollRect = this;
		}

		internal void OnScrollbarChanged(Scrollbar bar, float value)
		{
			if (bar == m_VerticalScrollbar) SetVerticalNormalizedPosition(value);
		}

		void UpdateScrollbar()
		{
			if (m_VerticalScrollbar == null) return;
			Hook();
			float viewMin, viewMax, contentMin, contentMax;
			if (!Extents(out viewMin, out viewMax, out contentMin, out contentMax)) return;
			float contentHeight = contentMax - contentMin;
			m_VerticalScrollbar.size = contentHeight > 0f ? Mathf.Clamp01((viewMax - viewMin) / contentHeight) : 1f;
			m_VerticalScrollbar.Set(verticalNormalizedPosition, false);
		}

		protected virtual void OnEnable()
		{
			Hook();
		}

		// As in Unity, the bar follows the content each frame.
		protected virtual void LateUpdate()
		{
			// This only refreshes the bar, unlike Unity, where LateUpdate also moves content
			// pushed past its ends back in.
			UpdateScrollbar();
		}
	}
}
