// Stands in for Rewired's controllers, maps and actions (Rewired): plain holders; nothing is connected.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public class Controller
	{
		public ControllerType type;
	}

	/// <summary>Marks controllers laid out like a gamepad.</summary>
	public interface IGamepadTemplate
	{
	}

	/// <summary>The mouse. Never moved: its screen position stays at the origin.</summary>
	public sealed class Mouse : Controller
	{
		public Mouse()
		{
			type = ControllerType.Mouse;
		}

		public Vector2 screenPosition => default(Vector2);
	}

	[Serializable]
	public sealed class InputAction
	{
		public int id;
		public string name;
	}

	[Serializable]
	public sealed class ActionElementMap
	{
		public int actionId;
		public int elementIdentifierId;
		public string actionDescriptiveName;
		public KeyCode keyCode;
	}

	[Serializable]
	public class ControllerMap
	{
		public bool enabled;
		public int categoryId;
		public int layoutId;
		public ControllerType controllerType;
		public readonly List<ActionElementMap> elementMaps = new List<ActionElementMap>();

		public ActionElementMap GetFirstElementMapWithAction(int actionId)
		{
			return elementMaps.Find(m => m.actionId == actionId);
		}
	}

	/// <summary>Sensitivity settings for one input behavior; holds what is set.</summary>
	public sealed class InputBehavior
	{
		public int id { get; private set; }
		public float mouseXYAxisSensitivity = 1f;
		public float joystickAxisSensitivity = 1f;

		internal InputBehavior(int id)
		{
			this.id = id;
		}
	}

	/// <summary>Turns maps on and off by rule sets. Apply sets each map's enabled state from the enabled rule sets' rules, in order.</summary>
	public sealed class ControllerMapEnabler
	{
		readonly List<ControllerMap> maps;
		public readonly List<RuleSet> ruleSets = new List<RuleSet>();

		internal ControllerMapEnabler(List<ControllerMap> maps)
		{
			this.maps = maps;
		}

		public void Apply()
		{
			foreach (RuleSet set in ruleSets)
			{
				if (!set.enabled)
					continue;
				foreach (Rule rule in set.rules)
					foreach (ControllerMap map in maps)
						if (rule.Matches(map))
							map.enabled = rule.enable;
			}
		}

		public sealed class RuleSet
		{
			public bool enabled;
			public string tag;
			public readonly List<Rule> rules = new List<Rule>();
		}

		/// <summary>Enables or disables the maps in a category (-1: any) and layout (-1: any).</summary>
		public sealed class Rule
		{
			public bool enable;
			public int categoryId = -1;
			public int layoutId = -1;

			internal bool Matches(ControllerMap map)
			{
				return (categoryId < 0 || categoryId == map.categoryId) && (layoutId < 0 || layoutId == map.layoutId);
			}
		}
	}
}
