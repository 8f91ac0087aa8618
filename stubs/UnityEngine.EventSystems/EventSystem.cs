// Stands in for Unity's UnityEngine.EventSystems (EventSystem: the current one and the selected object).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		static readonly List<EventSystem> s_Systems = new List<EventSystem>();

		GameObject m_CurrentSelected;
		internal bool m_Selecting;

		// The first active EventSystem, or null when none is active.
		public static EventSystem current
		{
			get
			{
				s_Systems.RemoveAll(s => s == null);
				return s_Systems.Count > 0 ? s_Systems[0] : null;
			}
		}

		public GameObject currentSelectedGameObject
		{
			get { return m_CurrentSelected; }
		}

		// Deselects the old object and selects the new one; their controls are told (see ISelectReceiver).
		public void SetSelectedGameObject(GameObject selected)
		{
			if (m_Selecting) return;
			m_Selecting = true;
			try
			{
				if (selected == m_CurrentSelected) return;
				GameObject old = m_CurrentSelected;
				m_CurrentSelected = selected;
				if (old != null)
					foreach (ISelectReceiver r in old.GetComponents<ISelectReceiver>()) r.Deselected();
				if (selected != null)
					foreach (ISelectReceiver r in selected.GetComponents<ISelectReceiver>()) r.Selected();
			}
			finally
			{
				m_Selecting = false;
			}
		}

		protected virtual void OnEnable()
		{
			if (!s_Systems.Contains(this)) s_Systems.Add(this);
		}

		protected virtual void OnDisable()
		{
			s_Systems.Remove(this);
		}
	}

	// Controls in these stand-ins that react to being selected or deselected by the EventSystem.
	internal interface ISelectReceiver
	{
		void Selected();
		void Deselected();
	}
}
