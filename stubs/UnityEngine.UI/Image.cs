// Stands in for Unity's UnityEngine.UI (Image: shows a sprite; holds sprite, colour and fill, draws nothing).
namespace UnityEngine.UI
{
	public class Image : Graphic
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] float m_FillAmount = 1f;
		[SerializeField] float m_PixelsPerUnitMultiplier = 1f;
		[SerializeField] bool m_Maskable = true;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}

		// Whether a parent mask clips this image.
		public bool maskable
		{
			get { return m_Maskable; }
			set { m_Maskable = value; }
		}

		public float pixelsPerUnitMultiplier
		{
			get { return m_PixelsPerUnitMultiplier; }
			set { m_PixelsPerUnitMultiplier = Mathf.Max(0.01f, value); }
		}
	}
}
