// Stands in for Unity's Input System (InputAction, InputActionMap, InputActionAsset, InputActionReference): actions that hold their state; the Look action reads the mouse (InputSystem.MoveMouse), the others read nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
	/// <summary>One action. Only the mouse drives one (the action named Look); none is triggered.</summary>
	public class InputAction
	{
		public string name { get; }
		public bool enabled { get; private set; }

		public InputAction(string name = null)
		{
			this.name = name;
		}

		public void Enable()
		{
			enabled = true;
		}

		public void Disable()
		{
			enabled = false;
		}

		/// <summary>The current value of the action's controls: while enabled, the mouse's motion for Look; otherwise the default.</summary>
		public TValue ReadValue<TValue>() where TValue : struct
		{
			return enabled && string.Equals(name, "Look", StringComparison.OrdinalIgnoreCase) && InputSystem.look is TValue value ? value : default;
		}
	}

	/// <summary>A named set of actions, enabled and disabled together.</summary>
	public class InputActionMap
	{
		readonly List<InputAction> m_Actions = new List<InputAction>();

		public string name { get; }
		public bool enabled { get; private set; }

		public InputActionMap(string name = null)
		{
			this.name = name;
		}

		public InputAction AddAction(string actionName)
		{
			var action = new InputAction(actionName);
			if (enabled)
			{
				action.Enable();
			}
			m_Actions.Add(action);
			return action;
		}

		/// <summary>The action named actionName (case-insensitive), or null.</summary>
		public InputAction FindAction(string actionName, bool throwIfNotFound = false)
		{
			foreach (var action in m_Actions)
			{
				if (string.Equals(action.name, actionName, StringComparison.OrdinalIgnoreCase))
				{
					return action;
				}
			}
			if (throwIfNotFound)
			{
				throw new ArgumentException($"No action '{actionName}' in map '{name}'");
			}
			return null;
		}

		public void Enable()
		{
			enabled = true;
			foreach (var action in m_Actions)
			{
				action.Enable();
			}
		}

		public void Disable()
		{
			enabled = false;
			foreach (var action in m_Actions)
			{
				action.Disable();
			}
		}
	}

	/// <summary>An asset of action maps.</summary>
	public class InputActionAsset : ScriptableObject
	{
		readonly List<InputActionMap> m_Maps = new List<InputActionMap>();

		public InputActionMap AddActionMap(string mapName)
		{
			var map = new InputActionMap(mapName);
			m_Maps.Add(map);
			return map;
		}

		/// <summary>The map named mapName (case-insensitive), or null.</summary>
		public InputActionMap FindActionMap(string mapName, bool throwIfNotFound = false)
		{
			foreach (var map in m_Maps)
			{
				if (string.Equals(map.name, mapName, StringComparison.OrdinalIgnoreCase))
				{
					return map;
				}
			}
			if (throwIfNotFound)
			{
				throw new ArgumentException($"No action map '{mapName}' in {name}");
			}
			return null;
		}

		public void Enable()
		{
			foreach (var map in m_Maps)
			{
				map.Enable();
			}
		}

		public void Disable()
		{
			foreach (var map in m_Maps)
			{
				map.Disable();
			}
		}
	}

	/// <summary>An asset that points at one action.</summary>
	public class InputActionReference : ScriptableObject
	{
		[SerializeField]
		InputAction m_Action;

		public InputAction action => m_Action;

	}
}
