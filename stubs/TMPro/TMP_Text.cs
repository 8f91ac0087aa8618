// Stands in for TextMesh Pro's TMPro.TMP_Text (the text components' shared base: holds the string and its style; draws nothing).
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : Graphic
	{
		static readonly Regex s_Tags = new Regex("<[^>]*>");

		[SerializeField] protected string m_text = "";
		[SerializeField] protected float m_fontSize = 36f;
		[SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
		[SerializeField] protected HorizontalAlignmentOptions m_HorizontalAlignment = HorizontalAlignmentOptions.Left;
		[SerializeField] protected Vector4 m_margin;

		public virtual string text
		{
			get { return m_text; }
			set { m_text = value; }
		}

		public float alpha
		{
			get { return color.a; }
			set { Color c = color; c.a = value; color = c; }
		}

		public float fontSize
		{
			get { return m_fontSize; }
			set { m_fontSize = value; }
		}

		public FontStyles fontStyle
		{
			get { return m_fontStyle; }
			set { m_fontStyle = value; }
		}

		public HorizontalAlignmentOptions horizontalAlignment
		{
			get { return m_HorizontalAlignment; }
			set { m_HorizontalAlignment = value; }
		}

		// Left, top, right, bottom insets of the text area.
		public virtual Vector4 margin
		{
			get { return m_margin; }
			set { m_margin = value; }
		}

		// No font is loaded headless: a plain metric stands in for the glyphs, each line being fontSize
		// tall and each character half of fontSize wide, wrapped at the width of the text area.
		public float preferredHeight
		{
			get { return MeasureHeight(); }
		}

		public float renderedHeight
		{
			get { return MeasureHeight(); }
		}

		float MeasureHeight()
		{
			if (string.IsNullOrEmpty(m_text)) return 0f;
			string plain = s_Tags.Replace(m_text, "");
			float width = 0f;
			RectTransform rt = rectTransform;
			if (rt != null) width = rt.rect.width - m_margin.x - m_margin.z;
			float charWidth = m_fontSize * 0.5f;
			int lines = 0;
			foreach (string line in plain.Split('\n'))
			{
				if (width <= 0f || charWidth <= 0f) { lines++; continue; }
				int perLine = Mathf.Max(1, Mathf.FloorToInt(width / charWidth));
				lines += Mathf.Max(1, (line.Length + perLine - 1) / perLine);
			}
			return lines * m_fontSize + m_margin.y + m_margin.w;
		}
	}
}
