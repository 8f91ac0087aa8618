// Stands in for Unity's Input System (UnityEngine.InputSystem.InputValue): the value an action message carries.
namespace UnityEngine.InputSystem
{
	/// <summary>The value of an action, handed to an On[Action] message.</summary>
	public class InputValue
	{
		internal object m_Value;

		internal InputValue(object value)
		{
			m_Value = value;
		}

		/// <summary>The value as TValue; the default when it holds none.</summary>
		public TValue Get<TValue>() where TValue : struct
		{
			return m_Value is TValue value ? value : default;
		}
	}
}
