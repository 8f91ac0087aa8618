// Stands in for the Layout GUI library bundled with Voxeland 5 (Layout).
using UnityEngine;

namespace Layout
{
	/// <summary>
	/// Lays inspector controls out in rows (Par) and cells (Inset) inside field. Nothing is drawn
	/// and no input device is connected: fields keep their values and buttons are not pressed.
	/// </summary>
	public class Layout
	{
		public Rect field = new Rect(0, 0, 300, 0);
		public int margin;
		public int rightMargin;

		Rect line;
		float cursor;

		/// <summary>Starts a new row height high, below the last one.</summary>
		public void Par(int height = 18, int margin = 0, int padding = 1)
		{
			float y = line.height > 0 || line.y > 0 ? line.y + line.height + padding : field.y;
			line = new Rect(field.x + this.margin + margin, y, field.width - this.margin - rightMargin - margin, height);
			cursor = line.x;
			if (line.y + line.height > field.y + field.height)
				field.height = line.y + line.height - field.y;
		}

		/// <summary>The next cell of the row, width wide.</summary>
		public Rect Inset(float width)
		{
			var cell = new Rect(cursor, line.y, width, line.height);
			cursor += width;
			return cell;
		}

		public string EditableLabel(string label, Rect rect)
		{
			return label;
		}

		public void Field<T>(ref T value, string label = null, Rect rect = default)
		{
		}

		public bool Button(string label = null, Rect rect = default, string tooltip = null, bool disabled = false, string icon = null)
		{
			return false;
		}
	}
}
