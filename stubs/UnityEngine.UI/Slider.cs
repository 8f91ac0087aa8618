// Stands in for Unity's UnityEngine.UI (Slider: holds a value in its range; onValueChanged fires when it changes).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] float m_MinValue = 0f;
		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] bool m_WholeNumbers;
		[SerializeField] float m_Value;
		SliderEvent m_OnValueChanged;
		int m_OnValueChangedOwner;

		public SliderEvent onValueChanged
		{
			get { return OwnedEvent.Get(this, ref m_OnValueChanged, ref m_OnValueChangedOwner); }
			set { OwnedEvent.Set(this, ref m_OnValueChanged, ref m_OnValueChangedOwner, value); }
		}

		public float minValue
		{
			get { return m_MinValue; }
			set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value, true); }
		}

		public float maxValue
		{
			get { return m_MaxValue; }
			set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value, true); }
		}

		// When set, the value is rounded to whole numbers.
		public bool wholeNumbers
		{
			get { return m_WholeNumbers; }
			set { if (m_WholeNumbers == value) return; m_WholeNumbers = value; Set(m_Value, true); }
		}

		public virtual float value
		{
			get { return m_Value; }
			set { Set(value, true); }
		}

		public virtual void SetValueWithoutNotify(float input)
		{
			Set(input, false);
		}

		protected virtual void Set(float input, bool sendCallback)
		{
			// Bounds are taken in either order in this stub, while Unity clamps with min and max
			// as they are set.
			float lo = Mathf.Min(m_MinValue, m_MaxValue), hi = Mathf.Max(m_MinValue, m_MaxValue);
			float v = Mathf.Clamp(input, lo, hi);
			if (m_WholeNumbers) v = Mathf.Round(v);
			if (m_Value == v) return;
			m_Value = v;
			if (sendCallback) onValueChanged.Invoke(v);
		}
	}
}
