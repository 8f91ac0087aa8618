// Stands in for Rewired's ReInput (Rewired): the input manager, with the actions and default maps of its data and a user data store in PlayerPrefs. No controller is connected.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public static class ReInput
	{
		public static readonly PlayerHelper players = new PlayerHelper();
		public static readonly MappingHelper mapping = new MappingHelper();

		/// <summary>Keeps the players' remapped maps in PlayerPrefs.</summary>
		public static UserDataStore userDataStore { get; } = new UserDataStore_PlayerPrefs();

		/// <summary>What the Input Manager does when it starts: no button held, takes its data (JSON: the actions, and the default maps player 0 gets), then loads the user's saved maps.</summary>
		public static void Initialize(string userDataJson)
		{
			UserData data = JsonUtility.FromJson<UserData>(userDataJson);
			mapping.actions.Clear();
			mapping.actions.AddRange(data.actions);
			players.GetPlayer(0).ReleaseAll();
			List<ControllerMap> maps = players.GetPlayer(0).controllers.maps.All;
			maps.Clear();
			maps.AddRange(data.maps);
			userDataStore.Load();
		}

		[Serializable]
		sealed class UserData
		{
			public List<InputAction> actions = new List<InputAction>();
			public List<ControllerMap> maps = new List<ControllerMap>();
		}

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

		/// <summary>The action table, from the Input Manager's data.</summary>
		public sealed class MappingHelper
		{
			internal readonly List<InputAction> actions = new List<InputAction>();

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

	/// <summary>Saves control remapping.</summary>
	public abstract class UserDataStore
	{
		public abstract void Save();
		public abstract void Load();
	}

	/// <summary>Keeps player 0's maps' bindings in PlayerPrefs (one JSON string); Load puts them back into the maps of the same controller type, category and layout.</summary>
	public sealed class UserDataStore_PlayerPrefs : UserDataStore
	{
		const string Key = "RewiredUserData_Player0_Maps";

		[Serializable]
		sealed class Saved
		{
			public List<ControllerMap> maps = new List<ControllerMap>();
		}

		public override void Save()
		{
			Saved saved = new Saved();
			saved.maps.AddRange(ReInput.players.GetPlayer(0).controllers.maps.All);
			PlayerPrefs.SetString(Key, JsonUtility.ToJson(saved));
			PlayerPrefs.Save();
		}

		public override void Load()
		{
			if (!PlayerPrefs.HasKey(Key))
				return;
			foreach (ControllerMap s in JsonUtility.FromJson<Saved>(PlayerPrefs.GetString(Key)).maps)
			{
				ControllerMap map = ReInput.players.GetPlayer(0).controllers.maps.All.Find(m => m.controllerType == s.controllerType && m.categoryId == s.categoryId && m.layoutId == s.layoutId);
				if (map == null)
					continue;
				map.elementMaps.Clear();
				map.elementMaps.AddRange(s.elementMaps);
			}
		}
	}

	public sealed class ControllerStatusChangedEventArgs : EventArgs
	{
	}
}
