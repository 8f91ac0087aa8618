// Stands in for Rewired's Control Mapper (Rewired.UI.ControlMapper): the remapping screen; opens and closes (saving through the user data store), holds its options, remaps a keyboard key; never waits for input (no controller).
using System;
using UnityEngine;

namespace Rewired.UI.ControlMapper
{
	public class ControlMapper : MonoBehaviour
	{
		public enum AbleReason
		{
			InputFiltering,
		}

		public bool showMouse = true;
		public bool showKeyboard = true;
		public bool showMouseXYAxisSensitivity = true;
		public bool usingAZERTYKeyboard;

		bool open;

		public event Action onScreenClosed;

		public bool isOpen => open;

		/// <summary>False: no controller is connected, so no remap ever waits for a press.</summary>
		public bool isWaitingForInput => false;

		public void Open()
		{
			open = true;
		}

		public void Close(bool save)
		{
			if (!open)
				return;
			open = false;
			if (save)
				ReInput.userDataStore.Save();
			onScreenClosed?.Invoke();
		}

		/// <summary>The player's remap on the open screen: an action's keyboard field in a map category clicked, then a key pressed. The action's binding in the player's first enabled keyboard map of that category takes the key (made when it has none).</summary>
		public void AssignKeyboardKey(int actionId, int categoryId, KeyCode key)
		{
			if (!open)
				return;
			ControllerMap map = ReInput.players.GetPlayer(0).controllers.maps.All.Find(m => m.enabled && m.controllerType == ControllerType.Keyboard && m.categoryId == categoryId);
			if (map == null)
				return;
			ActionElementMap aem = map.GetFirstElementMapWithAction(actionId);
			if (aem == null)
				map.elementMaps.Add(aem = new ActionElementMap { actionId = actionId });
			aem.keyCode = key;
		}

		/// <summary>Rebuilds the screen from the current options. There is no screen content here (the options are read where they are held), so nothing needs rebuilding.</summary>
		public void Reset()
		{
		}

		/// <summary>Enables or disables the player's maps in a category (-1: any player, category or layout).</summary>
		public void ApplyControllerMapFilter(int playerId, int categoryId, int layoutId, bool enable, AbleReason reason)
		{
			foreach (ControllerMap map in ReInput.players.GetPlayer(playerId < 0 ? 0 : playerId).controllers.maps.All)
				if ((categoryId < 0 || map.categoryId == categoryId) && (layoutId < 0 || map.layoutId == layoutId))
					map.enabled = enable;
		}

		/// <summary>Enables the keyboard maps of the layout that usingAZERTYKeyboard picks (layout 1: AZERTY, 0: QWERTY) and disables the other's.</summary>
		public void SetupKeyboardLayout(bool save, bool refresh, bool reset)
		{
			int layout = usingAZERTYKeyboard ? 1 : 0;
			foreach (ControllerMap map in ReInput.players.GetPlayer(0).controllers.maps.All)
				if (map.controllerType == ControllerType.Keyboard)
					map.enabled = map.layoutId == layout;
		}
	}
}
