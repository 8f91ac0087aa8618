// Stands in for Unity's UnityEngine.RectTransform (anchors, pivot, size and the rect they give).
namespace UnityEngine
{
	public partial class RectTransform
	{
		public enum Axis
		{
			Horizontal = 0,
			Vertical = 1
		}

		Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
		Vector2 m_SizeDelta = new Vector2(100f, 100f);

		// The parent's rect in the parent's local space; a parent that is not a RectTransform has no size.
		Rect ParentRect()
		{
			RectTransform p = parent as RectTransform;
			return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
		}

		// The point in the parent's space that anchoredPosition is measured from.
		Vector2 AnchorReference()
		{
			Rect pr = ParentRect();
			Vector2 a = new Vector2(
				m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x,
				m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y);
			return new Vector2(pr.x + a.x * pr.width, pr.y + a.y * pr.height);
		}

		public Vector2 anchoredPosition
		{
			get
			{
				Vector3 lp = localPosition;
				Vector2 r = AnchorReference();
				return new Vector2(lp.x - r.x, lp.y - r.y);
			}
			set
			{
				Vector2 r = AnchorReference();
				localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z);
			}
		}

		public Vector2 anchorMin
		{
			get { return m_AnchorMin; }
			set { Vector2 ap = anchoredPosition; m_AnchorMin = value; anchoredPosition = ap; }
		}

		public Vector2 anchorMax
		{
			get { return m_AnchorMax; }
			set { Vector2 ap = anchoredPosition; m_AnchorMax = value; anchoredPosition = ap; }
		}

		public Vector2 pivot
		{
			get { return m_Pivot; }
			set { Vector2 ap = anchoredPosition; m_Pivot = value; anchoredPosition = ap; }
		}

		// A root canvas drawn over the screen is sized to the screen, as Unity drives it.
		public Vector2 sizeDelta
		{
			get
			{
				Canvas c = GetComponent<Canvas>();
				if (c != null && c.renderMode == RenderMode.ScreenSpaceOverlay && (parent == null || parent.GetComponentInParent<Canvas>() == null))
					return new Vector2(Screen.width, Screen.height);
				return m_SizeDelta;
			}
			set { m_SizeDelta = value; }
		}

		// The rect in this transform's own space: its size from the anchors and sizeDelta, placed around the pivot.
		public Rect rect
		{
			get
			{
				Rect pr = ParentRect();
				Vector2 sd = sizeDelta;
				float w = pr.width * (m_AnchorMax.x - m_AnchorMin.x) + sd.x;
				float h = pr.height * (m_AnchorMax.y - m_AnchorMin.y) + sd.y;
				return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
			}
		}

		public Vector2 offsetMin
		{
			get
			{
				Vector2 ap = anchoredPosition;
				return new Vector2(ap.x - sizeDelta.x * m_Pivot.x, ap.y - sizeDelta.y * m_Pivot.y);
			}
			set
			{
				Vector2 old = offsetMin;
				Vector2 d = new Vector2(value.x - old.x, value.y - old.y);
				Vector2 ap = anchoredPosition;
				sizeDelta = new Vector2(sizeDelta.x - d.x, sizeDelta.y - d.y);
				anchoredPosition = new Vector2(ap.x + d.x * (1f - m_Pivot.x), ap.y + d.y * (1f - m_Pivot.y));
			}
		}

		public Vector2 offsetMax
		{
			get
			{
				Vector2 ap = anchoredPosition;
				return new Vector2(ap.x + sizeDelta.x * (1f - m_Pivot.x), ap.y + sizeDelta.y * (1f - m_Pivot.y));
			}
			set
			{
				Vector2 old = offsetMax;
				Vector2 d = new Vector2(value.x - old.x, value.y - old.y);
				Vector2 ap = anchoredPosition;
				sizeDelta = new Vector2(sizeDelta.x + d.x, sizeDelta.y + d.y);
				anchoredPosition = new Vector2(ap.x + d.x * m_Pivot.x, ap.y + d.y * m_Pivot.y);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Rect pr = ParentRect();
			if (axis == Axis.Horizontal)
				sizeDelta = new Vector2(size - pr.width * (m_AnchorMax.x - m_AnchorMin.x), sizeDelta.y);
			else
				sizeDelta = new Vector2(sizeDelta.x, size - pr.height * (m_AnchorMax.y - m_AnchorMin.y));
		}
	}
}
