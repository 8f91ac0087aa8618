// Stands in for Rewired's Player (Rewired): one player's actions. No controller is connected, so no button is pressed and every axis reads zero.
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

		public bool GetButton(int actionId) => false;
		public bool GetButtonDown(int actionId) => false;
		public bool GetButtonUp(int actionId) => false;
		public bool GetButtonLongPressDown(int actionId) => false;
		public bool GetButtonTimedPress(int actionId, float time) => false;
		public bool GetButtonTimedPressDown(int actionId, float time) => false;
		public bool GetButtonTimedPressUp(int actionId, float time) => false;
		public bool GetButtonTimedPressUp(int actionId, float time, float expireIn) => false;
		public double GetButtonTimePressed(int actionId) => 0d;
		public float GetAxis(int actionId) => 0f;
		public Vector2 GetAxis2D(int xAxisActionId, int yAxisActionId) => default(Vector2);
		public Vector2 GetAxis2DRaw(int xAxisActionId, int yAxisActionId) => default(Vector2);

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
