// Stands in for Rewired's ReInput (Rewired): the input manager. No controller is connected and no Rewired configuration ships (no actions, maps or user data store).
using System;
using System.Collections.Generic;

namespace Rewired
{
	public static class ReInput
	{
		public static readonly PlayerHelper players = new PlayerHelper();
		public static readonly MappingHelper mapping = new MappingHelper();

		/// <summary>No user data store component is set up, so there is nothing to save to.</summary>
		public static UserDataStore userDataStore => null;

		/// <summary>Raised when a controller is unplugged. None is ever connected, so it never fires.</summary>
		public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

		public sealed class PlayerHelper
		{
			readonly Dictionary<int, Player> byId = new Dictionary<int, Player>();

			/// <summary>The player with this id (the same object each time).</summary>
			public Player GetPlayer(int playerId)
			{
				if (!byId.TryGetValue(playerId, out Player p))
				{
					p = new Player(playerId);
					byId[playerId] = p;
				}
				return p;
			}
		}

		/// <summary>The action table. Empty: the Rewired configuration that names the actions does not ship.</summary>
		public sealed class MappingHelper
		{
			readonly List<InputAction> actions = new List<InputAction>();

			public InputAction GetAction(int actionId)
			{
				return actions.Find(a => a.id == actionId);
			}

			public InputAction GetAction(string actionName)
			{
				return actions.Find(a => a.name == actionName);
			}
		}
	}

	/// <summary>Saves control remapping. None is set up here (ReInput.userDataStore is null).</summary>
	public abstract class UserDataStore
	{
		public abstract void Save();
	}

	public sealed class ControllerStatusChangedEventArgs : EventArgs
	{
	}
}
