// Stands in for Rewired's Player (Rewired): one player's actions. No controller is connected: the buttons and axes read what a
// test's or try's own call holds (Press, Release, SetAxis), as a device's reading would; nothing in the program presses them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public sealed class Player
	{
		public readonly ControllerHelper controllers = new ControllerHelper();

		public int id { get; private set; }

		internal Player(int id)
		{
			this.id = id;
		}

		/// <summary>The seconds a press must be held to count as a long press.</summary>
		const float LongPressTime = 1f;

		/// <summary>One button's reading (held, read from the next frame on, as a key's), pressed at time; the hold before it.</summary>
		sealed class ButtonState : Input.KeyState
		{
			public float pressTime, heldFor;
		}

		readonly Dictionary<int, ButtonState> buttons = new Dictionary<int, ButtonState>();
		readonly Dictionary<int, float> axes = new Dictionary<int, float>();

		/// <summary>Holds the action's button down from the next frame on (a test's or try's own call: the device's part).</summary>
		public void Press(int actionId) { Set(actionId, true); }

		/// <summary>Lets the action's button go from the next frame on.</summary>
		public void Release(int actionId) { Set(actionId, false); }

		/// <summary>Sets the action's axis reading (kept until set again).</summary>
		public void SetAxis(int actionId, float value) { axes[actionId] = value; }

		/// <summary>Nothing held and every axis at rest, as when the input starts (the frame count starts again then).</summary>
		internal void ReleaseAll() { buttons.Clear(); axes.Clear(); }

		void Set(int actionId, bool held)
		{
			if (!buttons.TryGetValue(actionId, out ButtonState b)) buttons[actionId] = b = new ButtonState();
			if (!b.Set(held)) return; // a change no frame has read yet is taken back
			if (!held) b.heldFor = Time.unscaledTime + Time.captureDeltaTime - b.pressTime;
			else b.pressTime = Time.unscaledTime + Time.captureDeltaTime;
		}

		ButtonState State(int actionId) => buttons.TryGetValue(actionId, out ButtonState b) ? b : null;
		bool Changed(int actionId, bool held, out ButtonState b) { b = State(actionId); return b != null && b.Changed(held); }

		/// <summary>The seconds the button has been held framesAgo frames back (below 0 when not held now).</summary>
		float HeldFor(int actionId, int framesAgo = 0)
		{
			ButtonState b = State(actionId);
			return b != null && b.held ? Time.unscaledTime - framesAgo * Time.unscaledDeltaTime - b.pressTime : -1f;
		}

		public bool GetButton(int actionId) { ButtonState b = State(actionId); return b != null && b.held; }
		public bool GetButtonDown(int actionId) => Changed(actionId, true, out _);
		public bool GetButtonUp(int actionId) => Changed(actionId, false, out _);
		public bool GetButtonLongPressDown(int actionId) => GetButtonTimedPressDown(actionId, LongPressTime);
		public bool GetButtonTimedPress(int actionId, float time) => HeldFor(actionId) >= time;
		public bool GetButtonTimedPressDown(int actionId, float time) => HeldFor(actionId) >= time && (GetButtonDown(actionId) || HeldFor(actionId, 1) < time);
		public bool GetButtonTimedPressUp(int actionId, float time) => Changed(actionId, false, out ButtonState b) && b.heldFor >= time;
		public bool GetButtonTimedPressUp(int actionId, float time, float expireIn) => Changed(actionId, false, out ButtonState b) && b.heldFor >= time && b.heldFor <= time + expireIn;
		public double GetButtonTimePressed(int actionId) => Math.Max(0f, HeldFor(actionId));
		public float GetAxis(int actionId) => axes.TryGetValue(actionId, out float v) ? v : 0f;
		public Vector2 GetAxis2D(int xAxisActionId, int yAxisActionId) => new Vector2(GetAxis(xAxisActionId), GetAxis(yAxisActionId));
		public Vector2 GetAxis2DRaw(int xAxisActionId, int yAxisActionId) => GetAxis2D(xAxisActionId, yAxisActionId);

		/// <summary>The player's controllers and maps. Keyboard and mouse are there but never used, and no joystick is connected.</summary>
		public sealed class ControllerHelper
		{
			public readonly MapHelper maps = new MapHelper();
			public readonly Mouse Mouse = new Mouse();

			/// <summary>Null: no controller has given any input.</summary>
			public Controller GetLastActiveController() => null;

			/// <summary>Null: no connected controller has this template.</summary>
			public TControllerTemplate GetFirstControllerWithTemplate<TControllerTemplate>() where TControllerTemplate : class => null;

			public sealed class MapHelper
			{
				readonly List<ControllerMap> allMaps = new List<ControllerMap>();
				readonly Dictionary<int, InputBehavior> behaviors = new Dictionary<int, InputBehavior>();
				public readonly ControllerMapEnabler mapEnabler;

				internal MapHelper()
				{
					mapEnabler = new ControllerMapEnabler(allMaps);
				}

				internal List<ControllerMap> All => allMaps;

				public IEnumerable<ControllerMap> GetAllMaps(ControllerType controllerType)
				{
					return allMaps.FindAll(m => m.controllerType == controllerType);
				}

				public void GetAllMaps(List<ControllerMap> results)
				{
					results.AddRange(allMaps);
				}

				/// <summary>The input behavior with this id (sensitivities), made on first use and kept.</summary>
				public InputBehavior GetInputBehavior(int inputBehaviorId)
				{
					if (!behaviors.TryGetValue(inputBehaviorId, out InputBehavior b))
					{
						b = new InputBehavior(inputBehaviorId);
						behaviors[inputBehaviorId] = b;
					}
					return b;
				}
			}
		}
	}
}
