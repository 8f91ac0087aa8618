// Stands in for Unity's UnityEngine.UI (Button: onClick invokes its listeners).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		ButtonClickedEvent m_OnClick;
		int m_OnClickOwner;

		public ButtonClickedEvent onClick
		{
			get { return OwnedEvent.Get(this, ref m_OnClick, ref m_OnClickOwner); }
			set { OwnedEvent.Set(this, ref m_OnClick, ref m_OnClickOwner, value); }
		}
	}
}
