// Stands in for TextMesh Pro's TMPro.TMP_InputField (holds its text and focus; onValueChanged fires when the text changes).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : Selectable, ISelectReceiver
	{
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		[Serializable]
		public class SelectionEvent : UnityEvent<string> { }

		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] protected string m_Text = "";
		SubmitEvent m_OnSubmit;
		SubmitEvent m_OnEndEdit;
		SelectionEvent m_OnSelect;
		OnChangeEvent m_OnValueChanged;
		int m_OnSubmitOwner, m_OnEndEditOwner, m_OnSelectOwner, m_OnValueChangedOwner;
		OnValidateInput m_OnValidateInput;
		int m_OnValidateInputOwner;
		bool m_Focused;

		public string text
		{
			get { return m_Text; }
			set
			{
				string v = value ?? "";
				if (m_Text == v) return;
				m_Text = v;
				onValueChanged.Invoke(m_Text);
			}
		}

		public bool isFocused
		{
			get { return m_Focused; }
		}

		// Checks each typed character; no keyboard is read headless, so it is held for callers.
		public OnValidateInput onValidateInput
		{
			get { return m_OnValidateInputOwner == GetInstanceID() ? m_OnValidateInput : null; }
			set { m_OnValidateInput = value; m_OnValidateInputOwner = GetInstanceID(); }
		}

		public SubmitEvent onSubmit
		{
			get { return OwnedEvent.Get(this, ref m_OnSubmit, ref m_OnSubmitOwner); }
			set { OwnedEvent.Set(this, ref m_OnSubmit, ref m_OnSubmitOwner, value); }
		}

		// Fires with the text when the field loses focus.
		public SubmitEvent onEndEdit
		{
			get { return OwnedEvent.Get(this, ref m_OnEndEdit, ref m_OnEndEditOwner); }
			set { OwnedEvent.Set(this, ref m_OnEndEdit, ref m_OnEndEditOwner, value); }
		}

		public SelectionEvent onSelect
		{
			get { return OwnedEvent.Get(this, ref m_OnSelect, ref m_OnSelectOwner); }
			set { OwnedEvent.Set(this, ref m_OnSelect, ref m_OnSelectOwner, value); }
		}

		public OnChangeEvent onValueChanged
		{
			get { return OwnedEvent.Get(this, ref m_OnValueChanged, ref m_OnValueChangedOwner); }
			set { OwnedEvent.Set(this, ref m_OnValueChanged, ref m_OnValueChangedOwner, value); }
		}

		// Gives the field focus and makes it the selected object.
		public void ActivateInputField()
		{
			m_Focused = true;
			EventSystem es = EventSystem.current;
			if (es != null) es.SetSelectedGameObject(gameObject);
		}

		void ISelectReceiver.Selected()
		{
			onSelect.Invoke(m_Text);
		}

		void ISelectReceiver.Deselected()
		{
			if (!m_Focused) return;
			m_Focused = false;
			onEndEdit.Invoke(m_Text);
		}
	}
}
