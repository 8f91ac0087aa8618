/*
 * Wraps a Rewired player so game code can read named, per-frame input queries instead of raw
 * action ids. Each query first checks one of the blocking flags: playerInputBlocked and
 * playerInputBlockedOverride for gameplay, uiInputBlocked for menus, plus sprintInputBlocked for
 * sprinting. When blocked, the query returns false or zero. OnEnable fetches Rewired player 0,
 * enables the joystick maps and the "Interaction" rule set, and subscribes to the control-mapper
 * and disconnect events, which OnDisable releases. Each Update tracks the last active controller
 * and advances four repeat-timers for stick navigation. Sensitivity settings persist as 0–1 values
 * in PlayerPrefs and are converted before being written into Rewired's input behavior.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using Rewired;
using Rewired.UI.ControlMapper;
using UnityEngine;
using UnityEngine.Events;
using XInputDotNetPure;

/// <summary>
/// A component whose query properties are read by other code each frame; most getters only inspect
/// Rewired state, but InteractShortUp also clears a flag when read.
/// </summary>
public class InputHandler : MonoBehaviour
{
	/// <summary>
	/// Not a stored singleton: every access goes through FlowManager.instance, so it is only valid
	/// once FlowManager exists and has this component assigned.
	/// </summary>
	public static InputHandler instance
	{
		get
		{
			return FlowManager.instance.inputHandler;
		}
	}
	
	[Header("Assigns")]
	public ControlDefines controlDefines;
	public ControlMapper controlMapper;
	[Header("Options")]
	public bool playerInputBlocked = false;
	public bool playerAimStickBlocked = false;
	/// <summary>
	/// Checked alongside playerInputBlocked in nearly every gameplay query, so either flag alone
	/// blocks; CheatConsoleOnVisibilityChanged only changes playerInputBlocked.
	/// </summary>
	public bool playerInputBlockedOverride;
	public bool uiInputBlocked;
	public bool sprintInputBlocked = false;
	public bool invertY;
	/// <summary>
	/// Hold threshold in seconds shared by the interact long/short queries, CancelLongDown and
	/// UseLongPressed; changing it moves the boundary between a short and a long press for all of
	/// them.
	/// </summary>
	private float interactHoldDuration = 0.5f;
	/// <summary>
	/// Seconds the jump action must be held before JumpLongHold reports true.
	/// </summary>
	private float jumpLongHold = 0.35f;
	/// <summary>
	/// Seconds the quick-access action must be held before QuickAccessHeld fires.
	/// </summary>
	private float quickAccessHold = 1;
	[ReadOnly]
	public Rewired.Player input;

	/// <summary>
	/// Not invoked in this class; UpdateControllers only calls
	/// controlDefines.UpdateCurrentController.
	/// </summary>
	public UnityAction ActiveControllerChanged;
	public UnityAction ControlMapperClosed;
	/// <summary>
	/// Compared by reference against Rewired's last active controller in UpdateControllers, so a
	/// change is reported only when a different controller object becomes active.
	/// </summary>
	public Controller activeController;
	/// <summary>
	/// Updated each frame while the jump action is held and left unchanged on release, so it keeps
	/// the last held duration.
	/// </summary>
	private float timeJumpHeld = 0f;

	public bool blockCameraMovement
	{
		get { return false; }
	}
	
	
	/// <summary>
	/// Multiplier applied to the Y component in LookAxes: -1 inverts vertical look, 1 leaves it as
	/// is.
	/// </summary>
	public float invertMod
	{
		get
		{
			if (invertY)
			{
				return -1f;
			}
			else
			{
				return 1f;
			}
		}
	}






	#region Hotbar diffs

	/// <summary>
	/// Set by outside code and consumed by InteractShortUp, which swallows the next short release
	/// once and then clears it; OnEnable resets it.
	/// </summary>
	public bool hotbarClosedThisPress { get; set; } = false;
	private bool clearedRowThisPress { get; set; } = false;

	#endregion
	
	
	// ---------------------------------------------------------

	
	#region OPTIONS MENU
	private const float TEMPORARY_MOUSE_SENSITIVITY_FIX = 10f;


	/// <summary>
	/// Reads and writes the mouse XY sensitivity on Rewired input behavior id 0, so the value
	/// applies to every map using that behavior.
	/// </summary>
	public float rewiredMouseSensitivity
	{
		get
		{
			return input.controllers.maps.GetInputBehavior(0).mouseXYAxisSensitivity;
		}
		set => input.controllers.maps.GetInputBehavior(0).mouseXYAxisSensitivity = value;
	}

	/// <summary>
	/// Same input behavior as rewiredMouseSensitivity but the joystick axis sensitivity field;
	/// LookAxes multiplies controller look input by it.
	/// </summary>
	public float rewiredControllerSensitivity
	{
		get => input.controllers.maps.GetInputBehavior(0).joystickAxisSensitivity;
		set => input.controllers.maps.GetInputBehavior(0).joystickAxisSensitivity = value;
	}

	/// <summary>
	/// Maps a 0–1 slider value to a multiplier between 0.2 and 5 with 0.5 giving 1, so equal slider
	/// steps up and down give reciprocal results. E.g. 1 gives 1 + 4 = 5, 0.75 gives 3, 0.25 gives
	/// 1/(1 + 2) ≈ 0.333 and 0 gives 1/5 = 0.2.
	/// </summary>
	public float GetSensitivity(float value01) //value is from 0 - 1
	{
		float sensit = value01 * 2 - 1; // Value between -1 and 1

		if (sensit >= 0f)
		{
			sensit = 1 + (sensit * 4f);
		}
		else
		{
			sensit = 1 / (1 + (4 * WELVEREL_Utils.Abs(sensit)));
		}
		
		return sensit;
	}
	

	/// <summary>
	/// Stored slider position, not the multiplier; defaults to 0.5, which GetSensitivity turns into
	/// 1.
	/// </summary>
	public float mouseSensitivity01
	{
		get
		{
			return PlayerPrefs.GetFloat(k_MouseSensitivityKey, 0.5f);
		}
	}

	public float controllerSensitivity01
	{
		get => PlayerPrefs.GetFloat(k_ControllerSensitivityKey, 0.5f);
	}
	
	private const string k_MouseSensitivityKey = "SettingsMouseSensitivity";
	private const string k_ControllerSensitivityKey = "SettingsControllerSensitivity";
	
	/// <summary>
	/// Derived from inputDetectMode; when true, Update skips UpdateControllers so the active
	/// controller is no longer tracked from use.
	/// </summary>
	public bool forceController => inputDetectMode == InputDetectMode.Controller;
	public bool forceMKB => inputDetectMode == InputDetectMode.MKB;
	#endregion


	/// <summary>
	/// Forcing controller mode without any gamepad-template controller falls back to Autodetect
	/// instead, and controlDefines is refreshed in every case so displayed prompts follow the new
	/// mode.
	/// </summary>
	public void SetInputDetectMode(InputDetectMode newMode)
	{
		// Guard against forcing the controller without a controller connected
		if (newMode == InputDetectMode.Controller && !this.IsControllerConnected())
		{
			newMode = InputDetectMode.Autodetect;
		}
		
		inputDetectMode = newMode;
		
		controlDefines.UpdateCurrentController();
	}

	/// <summary>
	/// Persists the raw 0–1 value first, then writes the converted multiplier into Rewired, so the
	/// saved setting and the live sensitivity stay in step.
	/// </summary>
	public void SetControllerSensitivity(float value01)
	{
		PlayerPrefs.SetFloat(k_ControllerSensitivityKey, value01);
		PlayerPrefs.Save();
		
		rewiredControllerSensitivity = GetSensitivity(value01);
	}

	public void SetMouseSensitivity(float value01)
	{
		PlayerPrefs.SetFloat(k_MouseSensitivityKey, value01);
		PlayerPrefs.Save();
		
		rewiredMouseSensitivity = GetSensitivity(value01);
	}

	/// <summary>
	/// Runs controlDefines.Init and returns the controller index it settles on; OnEnable calls it
	/// after input is assigned.
	/// </summary>
	public int ReadControllerConfig()
	{

		controlDefines.Init();
		
		
		
		return controlDefines.currentController;
	}

	public bool InteractLongHeld
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride)
			{
				return false;
			}

			// Timed press: true on every frame the action has been held at least
			// interactHoldDuration, unlike InteractLongDown, which fires only on the frame the
			// threshold is crossed.
			return input.GetButtonTimedPress(5, interactHoldDuration);
		}
	}

	public bool InteractLongDown
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride)
			{
				return false;
			}

			return input.GetButtonTimedPressDown(5, interactHoldDuration);
		}
	}

	public bool CancelLongDown
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride)
			{
				return false;
			}

			return input.GetButtonTimedPressDown(70, interactHoldDuration);
		}
	}

	public bool InteractLongUp
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride)
			{
				return false;
			}

			// True on the release frame only if the press lasted at least interactHoldDuration.
			return input.GetButtonTimedPressUp(5, interactHoldDuration);
		}
	}

	public bool InteractShortUp
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride)
			{
				return false;
			}

			// The min/max overload limits this to releases after holds shorter than
			// interactHoldDuration, so a press yields either a short-up here or a long-up, not
			// both.
			if (input.GetButtonTimedPressUp(5, 0f, interactHoldDuration))
			{
				// Reading this getter has a side effect: the first short release after
				// hotbarClosedThisPress was set returns false and clears the flag, so a second
				// read in the same frame returns true.
				if (hotbarClosedThisPress)
				{
					hotbarClosedThisPress = false;
					return false;
				}

				return true;
			}
			else
			{
				return false;
			}
		}
	}

	public bool CloseMachineMenu
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			// With a controller this fires on release of one action or while another is held; with
			// mouse and keyboard one more action's release also closes the menu.
			if (FlowManager.instance.useController)
			{
				return input.GetButtonUp(60) || input.GetButton(134);
			}

			return input.GetButtonUp(5) || input.GetButton(134) || input.GetButtonUp(60);
		}
	}

	public bool ExitSubMenu
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButtonUp(60) || input.GetButtonUp(134);
		}
	}

	public bool ExitSubMenuDown
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButtonDown(60) || input.GetButtonDown(134);
		}
	}

	/// <summary>
	/// Use, UsePressed, UseReleased and the Erase queries read the same action id, so they report
	/// the same physical input under different names.
	/// </summary>
	public bool Use
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride)
			{
				return false;
			}

			return input.GetButton(69);
		}
	}
	
	public bool UsePressed
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride)
			{
				return false;
			}

			return input.GetButtonDown(69);
		}
	}
	
	public bool UseLongPressed
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride)
			{
				return false;
			}

			return input.GetButtonTimedPress(69, interactHoldDuration);
		}
	}
	
	public bool UseReleased
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride)
			{
				return false;
			}

			return input.GetButtonUp(69);
		}
	}

	public bool PutAwayPressed
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride)
			{
				return false;
			}

			return input.GetButtonDown(70);
		}
	}

	public bool RotateLeft
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride)
			{
				return false;
			}
			return input.GetButton(42);
		}
	}
	
	public bool RotateLeftPressed
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride) return false;
			return input.GetButtonDown(42);
		}
	}

	public bool RotateRight
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride) return false;
			return input.GetButton(38);
		}
	}
	
	public bool RotateRightPressed
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride) return false;
			return input.GetButtonDown(38);
		}
	}

	public bool SwapVariation
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride) return false;
			return input.GetButtonDown(109);
		}
	}

	public bool SwapVariationHeld
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride) return false;
			return input.GetButton(109);
		}
	}

	public bool EraseToggle
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride) return false;
			return input.GetButtonDown(43);
		}
	}

	public bool EraseDown
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride)
			{
				return false;
			}
			
			return input.GetButtonDown(69);
		}
	}
	
	public bool EraseUp
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride) return false;
			return input.GetButtonUp(69);
		}
	}
	
	public bool EraseHeld
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride)
			{
				return false;
			}
			
			return input.GetButton(69);
		}
	}


	/// <summary>
	/// Looks up the keyboard binding for a menu's action and returns its key code as text; Crafting
	/// uses model index 0 while the others use 14. An unmatched menu type leaves actionID at -1,
	/// and an empty string is returned whenever no map is found.
	/// </summary>
	public string GetMenuInput(CarouselMenu.CarouselMenuType type)
	{
		string inputKey = "";
		int actionID = -1;
		int modelIndex = 14;
		
		switch (type)
		{
			case CarouselMenu.CarouselMenuType.TechTree:
				actionID = 136;
				break;
			case CarouselMenu.CarouselMenuType.Databank:
				actionID = 139;
				break;
			case CarouselMenu.CarouselMenuType.Log:
				actionID = 140;
				break;
			case CarouselMenu.CarouselMenuType.Journal:
				actionID = 141;
				break;
			case CarouselMenu.CarouselMenuType.Crafting:
				actionID = 45;
				modelIndex = 0;
				break;
			case CarouselMenu.CarouselMenuType.Power:
				actionID = 135;
				break;
			case CarouselMenu.CarouselMenuType.Echosketch:
				actionID = 150;
				break;
		}
		ActionElementMap map = controlDefines.GetActionElementMap(ControllerType.Keyboard, actionID, AxisRange.Full, modelIndex);

		if (map != null)
		{
			inputKey = map.keyCode.ToString();
		}

		
		
		return inputKey;
	}
	
	public bool OpenInventoryCraftingMenu //Open inventoryMenu
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButtonDown(45);
		}
	}
	
	public bool OpenPowerMenu
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButtonDown(135);
		}
	}
	
	public bool OpenTechTreeMenu
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButtonDown(136);
		}
	}
	
	public bool OpenDatabankMenu
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButtonDown(139);
		}
	}
	
	public bool OpenLogMenu
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButtonDown(140);
		}
	}
	
	public bool OpenJournalMenu
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButtonDown(141);
		}
	}

	public bool OpenMap
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButtonDown(150);
		}
	}
	
	public bool Pause
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButtonDown(9);
		}
	}

	public bool PauseHeld
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButton(9);
		}
	}
	
	/// <summary>
	/// Reads Unity's legacy Input directly, so it ignores Rewired rebinding and all blocking flags.
	/// </summary>
	public bool OpenShortcutsMenu
	{
		get => Input.GetKeyDown(KeyCode.H);
	}
	
	/// <summary>
	/// The hotbar and toolbar cycling queries have no blocking check and report presses even while
	/// input is blocked.
	/// </summary>
	public bool CycleHotbarRightPressed
	{
		get
		{
			return input.GetButtonDown(97);
		}
	}

	public bool CycleHotbarLeftPressed
	{
		get
		{
			return input.GetButtonDown(52);
		}
	}
	public bool CycleToolbarUpPressed
	{
		get
		{
			return input.GetButtonDown(71);
		}
	}

	public bool CycleToolbarDownPressed
	{
		get
		{
			return input.GetButtonDown(98);
		}
	}

	/// <summary>
	/// Slots 0–9 each have a primary and a secondary action id chosen by isPrimary; any other index
	/// returns false without touching Rewired.
	/// </summary>
	public bool IsHotbarPressed(int index, bool isPrimary = true)
	{
		switch (index)
		{
			case 0:
				return input.GetButtonDown(isPrimary ? 73 : 116);
			case 1:
				return input.GetButtonDown(isPrimary ? 74 : 117);
			case 2:
				return input.GetButtonDown(isPrimary ? 75 : 118);
			case 3:
				return input.GetButtonDown(isPrimary ? 76 : 119);
			case 4:
				return input.GetButtonDown(isPrimary ? 77 : 120);
			case 5:
				return input.GetButtonDown(isPrimary ? 78 : 121);
			case 6:
				return input.GetButtonDown(isPrimary ? 79 : 122);
			case 7:
				return input.GetButtonDown(isPrimary ? 80 : 123);
			case 8:
				return input.GetButtonDown(isPrimary ? 81 : 124);
			case 9:
				return input.GetButtonDown(isPrimary ? 72 : 115);
		}

		return false;
	}

	/// <summary>
	/// Checks the cycle and scroll queries first, then all 10 slots in both primary and secondary
	/// bindings (20 checks), stopping at the first press.
	/// </summary>
	public bool AnyHotbarPressed
	{
		get
		{
			if (CycleHotbarLeftPressed || CycleHotbarRightPressed || MouseScrollForward || MouseScrollBackwards)
			{
				return true;
			}
				
			for (int i = 0; i < 10; i++)
			{
				for (int j = 0; j < 2; j++)
				{
					if (IsHotbarPressed(i, j == 0))
					{
						return true;
					}
				}
			}

			return false;
		}
	}

	public bool ToggleOverlayMode
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride)
			{
				return false;
			}
            
			return input.GetButtonDown(112);
		}
	}

	public bool TogglePerspective
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride)
			{
				return false;
			}
            
			return input.GetButtonDown(106);
		}
	}

	public bool ToggleHotbarEdit
	{
		get
		{
			// True on a long press of one action, or when either of two actions goes down while
			// the other is already held, so the chord works in either order.
			if (input.GetButtonLongPressDown(129) || (input.GetButtonDown(127) && input.GetButton(128)) || (input.GetButtonDown(128) && input.GetButton(127)))
			{
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// These hotbar-edit queries have no blocking check; ClearHotbarUp/ClearHotbarLongDown and
	/// SwapBuffer/ToggleHotbarLock share an action, split by release versus long press.
	/// </summary>
	public bool ExitHotbarEdit => input.GetButtonDown(132);

	public bool ClearHotbarUp => input.GetButtonUp(130);
	public bool ClearHotbarLongDown => input.GetButtonLongPressDown(130);
	public bool SwapBuffer => input.GetButtonUp(131);
	public bool ToggleHotbarLock => input.GetButtonLongPressDown(131);

	public bool MouseScrollForward //Used in hotbar stuff, but works as mousewheel up
	{
		get
		{
			return input.GetButtonDown(113);
		}
	}

	public bool MouseScrollBackwards //Same as forward
	{
		get
		{
			return input.GetButtonDown(114);
		}
	}

	// --------- OVERHEAD CAMERA VIEW INPUT ------------

	public bool ChangeTopToolbar
	{
		get
		{
			return input.GetButton(125);
		}
	}
	
	public bool ChangeBottomToolbar
	{
		get
		{
			return input.GetButton(126);
		}
	}


	public Vector2 MoveAxes //Used for inputdir...
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride)
			{
				return Vector2.zero;
			}
				

			// Reads the two movement axes as one vector; blocked input returns zero rather than
			// the last value.
			return input.GetAxis2D(0, 1);
		}
	}

	public Vector2 LookAxes
	{
		get
		{
			// playerAimStickBlocked blocks only looking, not movement or buttons.
			if (playerInputBlocked || playerInputBlockedOverride || playerAimStickBlocked)
			{
				return Vector2.zero;
			}
			
			Vector2 lookInput;
			
			// Look input comes from Player.instance.altPlayerInput rather than the Rewired player,
			// so Player.instance must exist whenever this is read.
			if (Player.instance.cheats.useLookInputSmoothing)
			{
				lookInput = Player.instance.altPlayerInput.lookInput.GetLookInput(0.5f);
			}
			else
			{
				lookInput = Player.instance.altPlayerInput.inputActions.Player.Look.ReadValue<Vector2>();

				// The raw Look value is zeroed whenever the smoothed reading is below 0.0001, so
				// tiny residual input does not drift the camera.
				if (Player.instance.altPlayerInput.lookInput.GetLookInput(0.5f).magnitude < 0.0001f)
				{
					lookInput = Vector2.zero;
				}
			}
			
			// Mouse and controller look are scaled by the separate Rewired sensitivities; e.g. a
			// mouse delta of (2, 1) at sensitivity 1.5 becomes (3, 1.5) before the invert step.
			if (Player.instance.altPlayerInput.isUsingMouse)
			{
				lookInput *= rewiredMouseSensitivity;
			}
			else
			{
				lookInput *= rewiredControllerSensitivity;
			}

			lookInput = new Vector3(lookInput.x, lookInput.y * invertMod); //Possibly overkill with Vector3 conversion, since for mouse at least we want no Y smoothing at all. But this is a good spot to adjust if invert Y doesnt work alone
			
			return lookInput;
		}
	}




	public bool JumpDown
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride) return false;
			
			return input.GetButtonDown(4);
		}
	}
	
	public bool JumpHeld
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride) return false;
			
			return input.GetButton(4);
		}
	}
	
	public bool JumpLongHold
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride) return false;

			return input.GetButtonTimedPress(4, jumpLongHold);
		}
	}
	
	public bool JumpUp
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride) return false;
			
			return input.GetButtonUp(4);
		}
	}
	
	
	public bool SprintDown
	{
		get
		{
			// sprintInputBlocked gates only the sprint queries, on top of the two player blocks.
			if (playerInputBlocked || playerInputBlockedOverride || sprintInputBlocked) return false;
			
			return input.GetButtonDown(16);
		}
	}
	
	public bool SprintHeld
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride || sprintInputBlocked) return false;
			
			return input.GetButton(16);
		}
	}
	
	
	public bool StrafeUp
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride) return false;
			return input.GetButton(110);
		}
	}
	
	public bool StrafeDown
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride) return false;
			return input.GetButton(111);
		}
	}

	/// <summary>
	/// The order matters: input must be assigned before ReadControllerConfig and before the map,
	/// rule-set and mapper setup that all go through it.
	/// </summary>
	private void OnEnable()
	{
		uiInputBlocked = false;
		input = ReInput.players.GetPlayer(0);
		
		hotbarClosedThisPress = false;
		ReadControllerConfig(); //Read controller config at gameload
		
		// Turns on every joystick map of the player regardless of its saved enabled state.
		foreach (ControllerMap map in input.controllers.maps.GetAllMaps(ControllerType.Joystick))
		{
			map.enabled = true;
		}
		
		//Activate interaction rule set
		ControllerMapEnabler.RuleSet interactionRuleSet = input.controllers.maps.mapEnabler.ruleSets.Find(item => item.tag == "Interaction");

		if (interactionRuleSet == null)
		{
			Debug.LogError(string.Format("Couldn't find interaction rule set! {0}", input.controllers.maps.mapEnabler.ruleSets), this);
		}
		
		if (interactionRuleSet != null && interactionRuleSet.rules.Count > 0)
		{
			interactionRuleSet.rules[0].enable = true;
		}

		input.controllers.maps.mapEnabler.Apply();
		
		//Callback when controlmapper screen closes
		controlMapper.onScreenClosed += ControlMapperScreenClosedCallback;
		
		//Check config, and set control options visibility
		if (forceController)
		{
			// The chained assignment sets showMouseXYAxisSensitivity and showMouse to false and
			// passes that same false to showKeyboard, so the mapper shows controller options only;
			// Reset then rebuilds it.
			bool showMouse = controlMapper.showMouseXYAxisSensitivity = controlMapper.showMouse = false; //Turn off mouse sensitivity options
			controlMapper.showKeyboard = showMouse;
			
			controlMapper.Reset();
		}
		
		ReInput.ControllerDisconnectedEvent += ControllerDisconnectCallback;
		
		// The list is not cleared here, so each enable appends these three ids again.
		actionsRequiringMapping.Add(9);
		actionsRequiringMapping.Add(5);
		actionsRequiringMapping.Add(0);
	}

	private void OnDisable()
	{
		// Stops any vibration so the pad is not left rumbling while the component is disabled.
		SetVibration(0, 0);
		
		//Release callback when controlmapper screen closes
		controlMapper.onScreenClosed -= ControlMapperScreenClosedCallback;
		ReInput.ControllerDisconnectedEvent -= ControllerDisconnectCallback;
	}

	void Update()
	{
		// Rewired's time pressed is a double; it is cast and stored only while the jump action is
		// held.
		if (input.GetButton(4))
		{
			timeJumpHeld = (float)input.GetButtonTimePressed(4);
		}

		if (!forceController)
		{
			UpdateControllers();
		}

		// Runs every frame, even when forced to controller mode, so the repeat timers keep
		// advancing.
		UpdateControllerUINavigation();
	}

	private void UpdateControllers()
	{
		// Rewired's last active controller decides which device prompts follow; a new reference
		// triggers a single refresh of controlDefines.
		Controller lastActive = input.controllers.GetLastActiveController();

		if (lastActive != activeController)
		{
			activeController = lastActive;

			this.controlDefines.UpdateCurrentController();
		}
	}

	/// <summary>
	/// Repeat stages for stick navigation: idle, first step done and waiting for the initial delay,
	/// then repeating.
	/// </summary>
	private enum ENavigationInputState
	{
		None,
		WaitingForRepeat,
		Repeating,
	}

	/// <summary>
	/// Turns an analog stick into discrete one-step navigation with a key-repeat feel. It is stored
	/// as fields in the class, so Update changes the stored state; holding it behind a property
	/// would make Update change a copy and the timers would never advance.
	/// </summary>
	private struct UIInputNavigationState
	{
		public ENavigationInputState State;
		public Vector2Int Input;
		
		private float _lastJoystickInputTick;
		private float _accelerationValue;


		/// <summary>
		/// Input is cleared at the start of each call, so it is nonzero only on frames that emit a
		/// step. Trace at 60 fps with acceleration 40: a step on first push past 0.1, another after
		/// 0.3 s, then each step adds 40 × 0.0167 ≈ 0.67 to the acceleration, giving gaps of 0.15,
		/// then 0.09, then about 0.064 s. With acceleration 0 the gap stays 0.15 s.
		/// </summary>
		public void Update(Vector2 currentFrameInput, float acceleration = 0f)
		{
			float originalMagnitude = currentFrameInput.magnitude;
			bool stateIncremented = false;
			
			Input.x = 0;
			Input.y = 0;

			if (State == ENavigationInputState.None)
			{
				if (originalMagnitude >= 0.1f)
				{
					stateIncremented = true;
					
					// The acceleration is reset only when leaving the idle state, so a sustained
					// hold keeps speeding up until the stick drops below 0.1.
					_accelerationValue = 1;
					
					State = ENavigationInputState.WaitingForRepeat;
				}
			}
			else if (originalMagnitude >= 0.1f)
			{
				if (State == ENavigationInputState.WaitingForRepeat && Time.unscaledTime - _lastJoystickInputTick >= 0.3f)
				{
					stateIncremented = true;
					
					State = ENavigationInputState.Repeating;
				}
				else if (State == ENavigationInputState.Repeating && Time.unscaledTime - _lastJoystickInputTick >= (0.15f / _accelerationValue))
				{
					_accelerationValue += acceleration * Time.unscaledDeltaTime;
					
					stateIncremented = true;
				}
			}
			else
			{
				// Dropping below the 0.1 dead zone returns to idle, so the next push steps
				// immediately.
				State = ENavigationInputState.None;
			}

			if (stateIncremented)
			{
				_lastJoystickInputTick = Time.unscaledTime;
				
				// Only the dominant axis emits a step; equal magnitudes favour Y. The sign is
				// rounded to ±1, so e.g. (0.7, -0.3) yields (1, 0).
				if (WELVEREL_Utils.Abs(currentFrameInput.x) > WELVEREL_Utils.Abs(currentFrameInput.y))
				{
					Input.x = Mathf.RoundToInt(Mathf.Sign(currentFrameInput.x));
				}
				else
				{
					Input.y = Mathf.RoundToInt(Mathf.Sign(currentFrameInput.y));
				}
			}

		}
	}
	
	private UIInputNavigationState _uiNavigationPrimary;
	private UIInputNavigationState _uiNavigationPrimaryAcceleration;
	private UIInputNavigationState _uiNavigationSecondary;
	private UIInputNavigationState _uiNavigationSecondaryAcceleration;
	
	/// <summary>
	/// Returns the step computed by the last UpdateControllerUINavigation call, true only on frames
	/// where a step was emitted; withAcceleration picks the timer fed an acceleration of 40.
	/// </summary>
	public bool GetRepeatingUINavigationInput(out Vector2Int inputDirection, bool withAcceleration = false)
	{
		inputDirection = withAcceleration ? _uiNavigationPrimaryAcceleration.Input : _uiNavigationPrimary.Input;
		
		return inputDirection.x != 0 || inputDirection.y != 0;
	}

	public bool GetSecondaryRepeatingUINavigationInput(out Vector2Int inputDirection, bool withAcceleration = false)
	{
		inputDirection = withAcceleration ? _uiNavigationSecondaryAcceleration.Input : _uiNavigationSecondary.Input;
		
		return inputDirection.x != 0 || inputDirection.y != 0;
	}

	private void UpdateControllerUINavigation()
	{
		// Raw axis values feed the repeat timers; when UI input is blocked, zero is fed instead,
		// which resets each timer to idle.
		Vector2 primaryInput = uiInputBlocked ? Vector2.zero : input.GetAxis2DRaw(61, 62);
		Vector2 secondaryAxisInput = uiInputBlocked ? Vector2.zero : input.GetAxis2DRaw(57, 58);
		
		_uiNavigationPrimary.Update(primaryInput);
		_uiNavigationPrimaryAcceleration.Update(primaryInput, 40);
		
		_uiNavigationSecondary.Update(secondaryAxisInput);
		_uiNavigationSecondaryAcceleration.Update(secondaryAxisInput, 40);
	}
	
	
	#region InputBlock/cheats

	/// <summary>
	/// The flags change one frame later through a coroutine, so input read in the current frame is
	/// still judged with the previous blocking state.
	/// </summary>
	public void CheatConsoleOnVisibilityChanged(bool isOpen)
	{
		StartCoroutine(WaitForOneFrame());

		System.Collections.IEnumerator WaitForOneFrame()
		{
			yield return null;

			uiInputBlocked = isOpen;
			playerInputBlocked = isOpen;
		}
	}
	
	
	#endregion InputBlock/cheats
	#region Rule sets

	public List<int> actionsRequiringMapping = new List<int>();

	/// <summary>
	/// Enables or disables every rule set carrying the tag; ruleSetID is not used, and nothing
	/// happens while Player.instance is null.
	/// </summary>
	public void SetMapRuleSet(string ruleSetTag, int ruleSetID, bool value)
	{
		if (Player.instance != null)
		{
			List<ControllerMapEnabler.RuleSet> ruleSets = input.controllers.maps.mapEnabler.ruleSets.FindAll(item => item.tag == ruleSetTag);

			foreach (var ruleSet in ruleSets)
			{
				ruleSet.enabled = value;
				
				
				input.controllers.maps.mapEnabler.Apply();
			}
		}
	}

	public enum FilterMacro //Create more in rewired interface
	{
		TerrainManipulator = 9,
		Interaction = 10,
		OverheadView = 11
	}

	/// <summary>
	/// Passes the enum's numeric value as the filter id to the control mapper, with -1 for the
	/// other ids, tagged as input filtering.
	/// </summary>
	public void ApplyFilter(FilterMacro filterMacro, bool able)
	{
		controlMapper.ApplyControllerMapFilter
			(-1, (int)filterMacro, -1, able, ControlMapper.AbleReason.InputFiltering);
	}

	/// <summary>
	/// Ids of interaction overrides currently on; the base "Interaction" rule set is kept off while
	/// this set is non-empty.
	/// </summary>
	private HashSet<int> activeInteractionOverrides = new HashSet<int>();
	/// <summary>
	/// Toggles the first rule set with the tag and tracks ruleSetID, enabling the base set only
	/// once no overrides remain. E.g. enable id 1, enable id 2, disable id 1: count is 1 and base
	/// stays off; disable id 2: count 0, base on. Repeated ids count once in the HashSet.
	/// </summary>
	public void SetInteractionOverride(string ruleSetTag, int ruleSetID, bool value)
	{
		if (Player.instance != null)
		{
			ControllerMapEnabler.RuleSet ruleSet = input.controllers.maps.mapEnabler.ruleSets.Find(item => item.tag == ruleSetTag);

			if (ruleSet != null)
			{
				ruleSet.enabled = value;
				
				
				
				if (value == true)
				{
					activeInteractionOverrides.Add(ruleSetID);
					
					ControllerMapEnabler.RuleSet baseInteractRuleset = input.controllers.maps.mapEnabler.ruleSets.Find(item => item.tag == "Interaction");
					if (baseInteractRuleset != null)
					{
						baseInteractRuleset.enabled = false;
					}
				}
				else //Set another interact rule map instead
				{
					activeInteractionOverrides.Remove(ruleSetID);
					

					if (activeInteractionOverrides.Count <= 0) //if not other are active, activate default interact mapping
					{
						ControllerMapEnabler.RuleSet baseInteractRuleset =input.controllers.maps.mapEnabler.ruleSets.Find(item => item.tag == "Interaction");

						if (baseInteractRuleset != null)
						{
							baseInteractRuleset.enabled = true;
						}
					}
				}


				input.controllers.maps.mapEnabler.Apply();
			}
		}
	}
	
	#endregion


	
	#region BUILD RELATED
	
	/// <summary>
	/// Only re-applies the current map enabler rules; it changes no rule itself.
	/// </summary>
	public void SetBuildMode()
	{
		input.controllers.maps.mapEnabler.Apply();
	}

	#endregion BuildStuff

	#region Controller vibration

	public bool IsShaking()
	{
		return isShaking;
	}
	
	/// <summary>
	/// Static entry that does nothing without a controller in use. StopAllCoroutines ends any shake
	/// in progress, and any other coroutine running on this component, before the new one starts.
	/// </summary>
	public static void ShakeController(float leftIntensity, float rightIntensity, float duration, bool decay = false)
	{
		if (FlowManager.instance.useController)
		{
			instance.StopAllCoroutines();
			instance.StartCoroutine(instance.ShakeControllerCoroutine(leftIntensity, rightIntensity, duration, decay));
		}
	}

	private bool isShaking = false;
	private System.Collections.IEnumerator ShakeControllerCoroutine(float leftIntensity, float rightIntensity, float duration, bool decay)
	{
		isShaking = true;
		
		SetVibration(0f, 0f);
		
		float startTime = Time.unscaledTime;
		// Loops once per frame until WELVEREL_Utils.UnscaledTimeElapsed reaches 1; with decay,
		// that same value is the lerp factor taking both motors from their start intensity toward
		// 0.
		while (WELVEREL_Utils.UnscaledTimeElapsed(startTime, duration) < 1f)
		{
			if (decay)
				SetVibration(Mathf.Lerp(leftIntensity, 0f, WELVEREL_Utils.UnscaledTimeElapsed(startTime, duration)), Mathf.Lerp(rightIntensity, 0f, WELVEREL_Utils.UnscaledTimeElapsed(startTime, duration)));
			else
				SetVibration(leftIntensity, rightIntensity);

			yield return null;
		}
		
		// Vibration is zeroed and isShaking cleared only when the loop finishes normally.
		SetVibration(0f, 0f);

		isShaking = false;
	}
	
	
	private void SetVibration(float leftIntensity, float rightIntensity)
	{
		// Always targets the first XInput pad, independent of which Rewired controller is active.
		GamePad.SetVibration(PlayerIndex.One, leftIntensity, rightIntensity);
	}
	#endregion
	
	private void ControlMapperScreenClosedCallback()
	{
		// Bindings may have changed in the mapper, so cached control data is cleared before
		// listeners are told the screen closed.
		controlDefines.ClearCache();
		ControlMapperClosed?.Invoke();
	}

	public bool IsControllerConnected()
	{
		// Any controller implementing Rewired's gamepad template counts as connected, not only the
		// active one.
		if (input.controllers.GetFirstControllerWithTemplate<IGamepadTemplate>() != null)
		{
			return true;
		}

		return false;
	}

	private void ControllerDisconnectCallback(ControllerStatusChangedEventArgs obj)
	{
		// Forced controller mode falls back to Autodetect once no gamepad remains; other
		// disconnects and other modes change nothing.
		if (!IsControllerConnected() && inputDetectMode == InputDetectMode.Controller)
		{
			inputDetectMode = InputDetectMode.Autodetect;
			controlDefines.UpdateCurrentController();
		}
	}

	private InputDetectMode inputDetectMode = InputDetectMode.Autodetect;
	public enum InputDetectMode
	{
		Autodetect,
		MKB,
		Controller
	}
	
	#region UI CONTROLS

	public Vector2 UIPrimaryAxes
	{
		get
		{
			if (uiInputBlocked)
			{
				return Vector2.zero;
			}

			// Processed axes, unlike the raw values UpdateControllerUINavigation reads for the
			// same action pair.
			return input.GetAxis2D(61, 62);
		}
	}

	public Vector2 UISecondaryAxes
	{
		get
		{ 
			if (uiInputBlocked)
			{
				return Vector2.zero;
			}
			
			return input.GetAxis2D(57, 58);
		}
	}

	public bool AnyKeyPressed
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return Input.anyKeyDown;
		}
	}

	/// <summary>
	/// True for a key press this frame, a page press or a positive axis above 0.5; negative stick
	/// directions are not counted. AnyInput below is the same but uses held keys (Input.anyKey).
	/// </summary>
	public bool AnyInputPressed //Press any
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}
			
			if (Input.anyKeyDown)
			{
				return true;
			}

			if (UIPageLeft || UIPageRight || UIPageLeftSecondary || UIPageRightSecondary)
			{
				return true;
			}

			Vector2 primaryDir = UIPrimaryAxes;

			if (primaryDir.x > 0.5f || primaryDir.y > 0.5f)
			{
				return true;
			}

			Vector2 secondaryDir = UISecondaryAxes;
			
			if (secondaryDir.x > 0.5f || secondaryDir.y > 0.5f)
			{
				return true;
			}

			return false;
		}
	}
	
	public bool AnyInput //Controller input
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			if (Input.anyKey)
			{
				return true;
			}
			
			if (UIPageLeft || UIPageRight || UIPageLeftSecondary || UIPageRightSecondary)
			{
				return true;
			}
			
			Vector2 primaryDir = UIPrimaryAxes;

			if (primaryDir.x > 0.5f || primaryDir.y > 0.5f)
			{
				return true;
			}

			Vector2 secondaryDir = UISecondaryAxes;
			
			if (secondaryDir.x > 0.5f || secondaryDir.y > 0.5f)
			{
				return true;
			}

			return false;
		}
	}


	public bool UISubmit
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButtonDown(59);
		}
	}
	public bool UISubmitLongPress
	{
		get
		{
			if (uiInputBlocked) return false;
			return input.GetButtonLongPressDown(59);
		}
	}
	
	public bool UISubmitUp
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}
			
			return input.GetButtonUp(59);
		}
	}

	public bool UICancel
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			// UICancel and the Exit menu queries each fire on the press of either of two actions.
			return input.GetButtonDown(60) || input.GetButtonDown(134);
		}
	}

	public bool ExitPowerMenu
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			if (FlowManager.instance.useController)
			{
				return input.GetButtonDown(60) || input.GetButtonDown(134);
			}
			
			// Without a controller, the action that opens this menu also closes it; the tech tree,
			// databank, log and journal exits follow the same pattern with their own open action.
			return input.GetButtonDown(60) || input.GetButtonDown(134) || input.GetButtonDown(135);
		}
	}
	
	public bool ExitTechTree
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			if (FlowManager.instance.useController)
			{
				return input.GetButtonDown(60) || input.GetButtonDown(134);
			}
			
			return input.GetButtonDown(60) || input.GetButtonDown(134) || input.GetButtonDown(136);
		}
	}
	
	public bool ExitDatabank
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			if (FlowManager.instance.useController)
			{
				return input.GetButtonDown(60) || input.GetButtonDown(134);
			}
			
			return input.GetButtonDown(60) || input.GetButtonDown(134) || input.GetButtonDown(139);
		}
	}
	
	public bool ExitLogMenu
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}
			
			if (FlowManager.instance.useController)
			{
				return input.GetButtonDown(60) || input.GetButtonDown(134);
			}

			return input.GetButtonDown(60) || input.GetButtonDown(134) || input.GetButtonDown(140);
		}
	}
	
	public bool ExitJournalMenu
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			if (FlowManager.instance.useController)
			{
				return input.GetButtonDown(60) || input.GetButtonDown(134);
			}
			
			return input.GetButtonDown(60) || input.GetButtonDown(134) || input.GetButtonDown(141);
		}
	}

	public bool UIPageLeft
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButtonDown(65);
		}
	}
	
	public bool UIPageRight
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButtonDown(66);
		}
	}
	
	public bool UIPageLeftSecondary
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButtonDown(143); //shoulder button
		}
	}
	
	public bool UIPageRightSecondary
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButtonDown(144);
		}
	}

	public bool UIQuickAccess
	{
		get
		{
			// Controller-only: with mouse and keyboard this never fires.
			if (uiInputBlocked || !FlowManager.instance.useController)
			{
				return false;
			}

			return input.GetButtonDown(142);
		}
	}
	
	public bool QuickAccessHeld
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			// Fires once, on the frame the hold reaches quickAccessHold seconds, and unlike
			// UIQuickAccess it does not require a controller.
			return input.GetButtonTimedPressDown(142, quickAccessHold);
		}
	}

	public bool UIMenuToggle
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButtonDown(151);
		}
	}

	//QUICK ACCESS BUTTONS
	public bool UIShortcut1Held
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButton(63);
		}
	}
	
	public bool UIShortcut1Pressed
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButtonDown(63);
		}
	}
	
	public bool UIShortcut2Held
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButton(64);
		}
	}
	
	public bool UIShortcut2Pressed
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButtonDown(64);
		}
	}
	
	public bool UIShortcut3Held
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButton(67);
		}
	}

	
	public bool UIShortcut3Pressed
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButtonDown(67);
		}
	}

	
	public Vector2 mousePosn
	{
		get
		{
			return input.controllers.Mouse.screenPosition;
		}
	}
	
	public bool Craft //Used for CraftingMenu "onClicked"; also used for profile select
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButtonDown(83);
		}
	}
	
	public bool CraftFive
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}
			if (FlowManager.instance.useController)
			{
				// With a controller the craft press itself must happen this frame while the
				// modifier is held; with mouse and keyboard holding the modifier alone is enough,
				// checked every frame. CraftAll follows the same rule.
				return instance.Craft && input.GetButton(84);
			}

			return input.GetButton(84);
		}
	}
	
	public bool CraftAll
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			if (FlowManager.instance.useController)
			{
				return instance.Craft && input.GetButton(85);
			}

			return input.GetButton(85);
		}
	}
	
	public bool ClearQueue
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButtonDown(86);
		}
	}
	
	public bool OpenHotbarMenu
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButtonDown(108);
		}
	}
	
	public bool AddToolbarShortcut
	{
		get
        {
            if (uiInputBlocked)
            {
                return false;
            }
			
			// This and HotbarModeCraftingMenu share one action: a release triggers this query, a
			// long press triggers the other.
			return input.GetButtonUp(107);
		}
	}
	
	public bool HotbarModeCraftingMenu
	{
		get
        {
            if (uiInputBlocked)
            {
                return false;
            }

            return input.GetButtonLongPressDown(107);
        }
	}
	
	// Inventory
	public bool InventoryTransfer //Stack transfer in invs...
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}
			return input.GetButtonDown(87);
		}
	}
	
	public bool InventoryTransferSingle
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}
			// Needs the transfer press this frame plus a held modifier; InventoryTransferHalf uses
			// a different modifier.
			return instance.InventoryTransfer && input.GetButton(89);
		}
	}
	
	public bool InventoryTransferHalf
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}
			return instance.InventoryTransfer && input.GetButton(90);
		}
	}

	public bool MouseStackCancel
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}
			return input.GetButtonDown(138);
		}
	}
	
	public SlotTransferMode GetInventoryTransferAction
	{
		get
		{
			if (uiInputBlocked)
			{
				return SlotTransferMode.None;
			}
			
			// Order sets priority: half, then single, then plain. A transfer press with a modifier
			// held resolves to the modifier's mode rather than All.
			if (InventoryTransferHalf) return SlotTransferMode.Half;
			if (InventoryTransferSingle) return SlotTransferMode.Single;
			if (InventoryTransfer) return SlotTransferMode.All;
			
			return SlotTransferMode.None;
		}
	}

	public SlotTransferMode GetMouseStackAction
	{
		get
		{
			return SlotTransferMode.None;
		}
	}

	
	public bool InventoryTakeAll
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}

			return input.GetButtonDown(92);
		}
	}
	
	public bool InventorySetLimit
	{
		get
		{
			if (uiInputBlocked) return false;

			return input.GetButtonDown(154);
		}
	}
	
	public bool InventoryClearSlotLimit
	{
		get
		{
			if (uiInputBlocked) return false;
			
			return input.GetButtonDown(155);
		}
	}

	//TM & SmartCutter & Stageprojector rotation stuff (sonar)
	public Vector2 SonarRotate
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride)
			{
				// Both axis components are negated before being returned.
				return -input.GetAxis2D(93, 94);
			}
			return  Vector2.zero;
		}
	}
	
	public bool SonarZoomIn //TM & SmartCutter & Stageprojector rotation stuff (sonar)
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}
			return input.GetButton(95);
		}
	}

	public bool SonarZoomOut //TM & SmartCutter & Stageprojector rotation stuff (sonar)
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}
			return input.GetButton(96);
		}
	}
	
	// ---------- TM INPUT CONTROLS ----------

	public bool TM_OpenMenu
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride)
			{
				return false;
			}
			
			return input.GetButtonDown(100);
		}
	}

	public bool TM_ApplyAndClose
	{
		get
		{
			// Only playerInputBlocked is checked here; playerInputBlockedOverride does not block
			// this query, unlike TM_OpenMenu.
			if (playerInputBlocked)
			{
				return false;
			}
			return input.GetButtonDown(101);
		}
	}
	
	public bool SetFrequencyMode
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}
			return input.GetButton(145);
		}
	}

	public bool ToggleStepValue
	{
		get
		{
			if (uiInputBlocked)
			{
				return false;
			}
			return input.GetButton(146);
		}
	}
	
	// ----------------- OTHER INPUT -----------------------
	

	public bool Overhead_ToggleVerticalMovement
	{
		get
		{
			if (playerInputBlocked || playerInputBlockedOverride)
			{
				return false;
			}
			return input.GetButton(105);
		}
	}
	#endregion
}
