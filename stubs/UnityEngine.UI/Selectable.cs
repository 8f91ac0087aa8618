// Stands in for Unity's UnityEngine.UI (Selectable: the base of interactive controls).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class Selectable : MonoBehaviour
	{
		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		public Image image
		{
			get { return m_TargetGraphic as Image; }
			set { m_TargetGraphic = value; }
		}

		// Makes this control the event system's selected object.
		public virtual void Select()
		{
			EventSystem es = EventSystem.current;
			if (es == null || es.m_Selecting) return;
			es.SetSelectedGameObject(gameObject);
		}
	}
}
