/*
 * Runs a settings screen whose values live in PlayerPrefs, each under a key chosen by its
 * SettingsOptions position. Start builds a lookup from the configured GameSetting entries, fills
 * the dropdowns, loads or resets the stored values, and then registers one handler per option.
 * Registering a handler also runs it, so every stored value reaches audio, input, display and
 * quality settings at startup. Widgets write new values through OnToggleChange, OnSliderChanged or
 * OnDropdownChanged, and each of these fires that option's handlers. Static fields mirror values
 * for other code, and a graphics preset fans out into individual quality settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FMODUnity;
using FMOD.Studio;
using I2.Loc;
using Mirror;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.EventSystems;
using static WELVEREL_Utils;
using static FlowManager;
using static NetworkConnector;
using Voxeland5;

/// <summary>
/// MonoBehaviour holding the menu UI. Awake stores the instance in a static field, and static
/// helpers use that field to reach the UI once it exists.
/// </summary>
public class SettingsMenu : MonoBehaviour
{
	/// <summary>
	/// Null until Awake runs. InitFrameRateOptions, LoadAndInitSettings and SetResolution check it
	/// and skip UI work while it is null. HideAllDropdownLists requires it to be set.
	/// </summary>
	private static SettingsMenu instance;

	public enum SettingsCategory
	{
		Gameplay = 0,
		Audio = 1,
		Video = 2,
		Input = 3,
	}

	/// <summary>
	/// A serialized group of settings. Start flattens every group into settingsLookup, and Start
	/// and Open pass group i's settings to tabs[i].
	/// </summary>
	[Serializable]
	public class GameSettingCategory{
		public SettingsCategory category;
		public GameSetting[] settings;
	}

	[Serializable]
	public class GameSetting
	{
		/// <summary>
		/// Key into settingsLookup. It must be unique across all categories, because the lookup is
		/// filled with Dictionary.Add, which throws on a duplicate.
		/// </summary>
		public SettingsOptions setting;
		public Platform.PlatformEnum targetPlatforms;
		public SettingsCategory category;
		public ScreenType targetScreenType;
		public GameSettingUI UI;

		/// <summary>
		/// True when the current platform's flag bits overlap targetPlatforms. UpdateSelection
		/// skips options where this is false.
		/// </summary>
		public bool enabledForPlatform
		{
			get
			{
				return (Platform.CurrentPlatform() & targetPlatforms) != 0;
			}
		}
	}

	/// <summary>
	/// Entry i is paired with tabs[i] in Start and Open, so this array needs at least as many
	/// entries as there are tabs.
	/// </summary>
	public GameSettingCategory[] settingCategories;

	[Header("Tabs and Info")]
	[SerializeField]
	private List<SettingsTab> tabs = new List<SettingsTab>();

	[Header("Mouse and Keyboard")]
	[SerializeField]
	private List<GameObject> mouseSpecificGOs = new List<GameObject>();

	[SerializeField]
	protected List<CanvasGroup> controllerCGs = new List<CanvasGroup>();

	/// <summary>
	/// Filled in Start from settingCategories and empty before that. RefreshLocsText and
	/// InitFrameRateOptions treat an empty lookup as "UI not ready yet".
	/// </summary>
	private Dictionary<SettingsOptions, GameSetting> settingsLookup = new Dictionary<SettingsOptions, GameSetting>(new EnumComparerSettingsOption());

	[NonSerialized]
	private List<Resolution> resList = new List<Resolution>();

	[Header("Resolution Options")]
	[SerializeField]
	private Vector2 minResolution;

	[Header("Other UI References")]
	[SerializeField]
	private CanvasGroup exitSelectionCG;

	[SerializeField]
	private Button confirmButton;

	/// <summary>
	/// Set by Open and cleared by Close. Update does nothing while it is false.
	/// </summary>
	private bool hasFocus;
	/// <summary>
	/// Set by Open so that the first Update afterwards returns before it handles navigation or
	/// submit.
	/// </summary>
	private bool firstFrameOpen;
	/// <summary>
	/// The controller mode that was last applied to the canvas groups. Update compares it with
	/// FlowManager to see when the mode has flipped.
	/// </summary>
	private bool lastShowingControllerMode;
	/// <summary>
	/// True between the start of SetTextureQualitySetting and its final line. While it is true, no
	/// second texture coroutine is started.
	/// </summary>
	private bool changingHighResTextureSettings;
	/// <summary>
	/// While true, the handlers for individual quality settings do not switch the graphics preset
	/// to Custom. It is set while a preset is being applied, during the Start registrations, and
	/// during a reset.
	/// </summary>
	private bool changingGraphicsPreset;
	/// <summary>
	/// While true, the dropdown handlers only rewrite their label text and return before they touch
	/// engine settings.
	/// </summary>
	private bool onlyUpdateLocalization;

	public delegate void SettingsChangedDelegate();
	/// <summary>
	/// One lazily created handler list per SettingsOptions value, indexed by the enum's integer.
	/// The array is static, so its entries outlive any one menu instance.
	/// </summary>
	private static List<SettingsChangedDelegate>[] settingsChangedDelegates = new List<SettingsChangedDelegate>[(int)SettingsOptions.Count];
	/// <summary>
	/// Marks key or default slots that hold no live setting. ApplyDefaultSettings and
	/// InitSettingsUI skip them.
	/// </summary>
	private const string UNUSED = "UNUSED";
	/// <summary>
	/// Each format string goes to SetLocFormatString with the translated value as {0}. The
	/// resolution string instead takes width and height as two integers.
	/// </summary>
	private const string yInversionFormatString = "Y axis inversion {0}";
	private const string sprintModeFormatString = "Sprint Mode: {0}";
	private const string vsyncFormatString = "VSync: {0}";
	private const string imageEnhancementFormatString = "Image Enhancement: {0}";
	private const string fullscreenFormatString = "Display Mode: {0}";
	private const string frameRateLimiterFormatString = "Frame Rate Limit: {0}";
	private const string textureQualityFormatString = "Texture Quality: {0}";
	private const string terrainTextureQualityFormatString = "Terrain Texture Quality: {0}";
	private const string lightQualityFormatString = "Light Quality: {0}";
	private const string graphicsPresetFormatString = "Graphics Preset: {0}";
	private const string voxelMeshQualityFormatString = "Voxel Mesh Quality: {0}";
	private const string resolutionFormatString = "Resolution: {0}x{1}";
	private const string languageFormatString = "Language: {0}";
	private const string mpModeFormatString = "Multiplayer Mode: {0}";
	private const string inputModeFormatString = "Input Mode: {0}";

	/// <summary>
	/// Maps the OS language to a language name used as the Language default. Any language not
	/// listed, English included, yields "English".
	/// </summary>
	public static string GetInitialLanguage()
	{
		string language = "English";
		switch (Application.systemLanguage)
		{
			case SystemLanguage.Spanish:
				language = "Spanish";
				break;
			case SystemLanguage.Japanese:
				language = "Japanese";
				break;
			case SystemLanguage.German:
				language = "German";
				break;
			case SystemLanguage.French:
				language = "French";
				break;
			case SystemLanguage.Portuguese:
				language = "Portuguese";
				break;
			case SystemLanguage.Polish:
				language = "Polish";
				break;
			case SystemLanguage.Russian:
				language = "Russian";
				break;
			case SystemLanguage.ChineseSimplified:
				language = "SimplifiedChinese";
				break;
			case SystemLanguage.ChineseTraditional:
				language = "TraditionalChinese";
				break;
			case SystemLanguage.English:
			default:
				language = "English";
				break;
		}
		return language;
	}

	/// <summary>
	/// Moves the startup window to the supported mode that ValidateResolution picks. That method
	/// returns true whenever Screen.resolutions is not empty, so the resolution is set again even
	/// when the size stays the same.
	/// </summary>
	public static void ValidateInitialResolution()
	{
		GetUpdatedCurrentResolution(out int curWidth, out int curHeight);
		int oldWidth = curWidth;
		int oldHeight = curHeight;
		if (ValidateResolution(ref curWidth, ref curHeight))
		{
			Debug.Log($"Changing initial resolution from {oldWidth}x{oldHeight} to {curWidth}x{curHeight}");
			SetResolution(curWidth, curHeight);
			return;
		}
		Debug.Log($"Keeping initial resolution of {oldWidth}x{oldHeight} {Screen.fullScreen} {Screen.fullScreenMode} with {Screen.width}x{Screen.height} and {Screen.currentResolution}");
	}

	/// <summary>
	/// Replaces the given size with the supported resolution whose height is closest to an ideal
	/// height. The ideal height is the current height but at least 720. Example: 1024x600 gives an
	/// ideal height of 720 and an ideal ratio of 1280/720 ≈ 1.78. Between 1280x720 and 960x720 the
	/// heights tie, so the closer ratio wins and 1280x720 is chosen. The result is false, and the
	/// size is left unchanged, only when no resolutions are reported.
	/// </summary>
	public static bool ValidateResolution(ref int curWidth, ref int curHeight)
	{
		// Both floors apply separately. A 1920x600 window gets an ideal height of 720 and an ideal
		// ratio of 1920/720 ≈ 2.67.
		int idealHeight = Math.Max(curHeight, 720);
		float idealRatio = ((float)Math.Max(curWidth, 1280)) / ((float)idealHeight);
		Resolution optimalResolution = new Resolution()
		{
			height = curHeight,
			width = curWidth
		};
		// Also acts as the "have a candidate yet" flag, so the first reported resolution becomes
		// the baseline without any comparison.
		bool somethingClosestIsInList = false;
		// take the resolution with the closest height to the ideal height
		foreach (Resolution newRes in Screen.resolutions)
		{
			if (!somethingClosestIsInList)
			{
				optimalResolution = newRes;
				somethingClosestIsInList = true;
				continue;
			}

			int heightDiffFresh = Abs(newRes.height - idealHeight);
			int heightDiffCurrent = Abs(optimalResolution.height - idealHeight);
			// On an equal height distance, a candidate replaces the current pick only when its
			// aspect ratio is strictly closer to the ideal ratio. A candidate with the same ratio,
			// such as the same size at another refresh rate, keeps the earlier pick.
			if (heightDiffFresh == heightDiffCurrent)
			{
				// if there is a measure of equality in terms of pixel height, choose the resolution that 
				// is closest to the ideal ratio. 
				if ((newRes.width * optimalResolution.height) != (newRes.height * optimalResolution.width))
				{
					float currentRatio = ((float)newRes.width) / ((float)newRes.height);
					float previousDiff = Abs(((float)optimalResolution.width) / ((float)optimalResolution.height) - idealRatio);
					float additionalDiff = Abs(currentRatio - idealRatio);

					if (additionalDiff < previousDiff)
					{
						optimalResolution = newRes;
						continue;
					}
				}
			}
			else if (heightDiffFresh < heightDiffCurrent)
			{
				// A strictly smaller height distance always wins, whatever the aspect ratio.
				optimalResolution = newRes;
			}
		}

		if (somethingClosestIsInList)
		{
			curWidth = optimalResolution.width;
			curHeight = optimalResolution.height;
		}

		// The out values are written only on success. On false the caller keeps the size it passed
		// in.
		return somethingClosestIsInList;
	}

	/// <summary>
	/// Stays null until InitFrameRateOptions first runs. Start and InitFrameRateOptionsInstance
	/// pass it straight to the limiter dropdown.
	/// </summary>
	private static List<string> frameRateLimiterOptions = null;
	/// <summary>
	/// Rebuilds the frame-rate limiter choices from the display's refresh rates and the current
	/// VSync and fullscreen settings. If the stored choice is no longer offered, it replaces the
	/// choice, applies the new rate and saves it. It is called at load, on open, on tab change, on
	/// VSync change and when the fullscreen mode changes.
	/// </summary>
	public static void InitFrameRateOptions()
	{
		frameRateLimiterOptions = new List<string>();
		// A sorted set yields each refresh rate once, in ascending order. Several resolutions at
		// 60 Hz add a single "60".
		SortedSet<int> refreshRates = new SortedSet<int>();

		foreach (Resolution res in Screen.resolutions)
		{
			refreshRates.Add(res.refreshRate);
		}

		try
		{
			string preference = GetStringSettingValue(SettingsOptions.FramerateLimiter);
			// The list was just created, so this holds zero. The block below therefore runs
			// whenever at least one option was added.
			int removeAtIndex = frameRateLimiterOptions.Count;
			// The indexer throws KeyNotFoundException when the stored VSync text is not one of
			// vsyncOptions, and control then lands in the catch block.
			int vsyncValue = vsyncOptionToValueMapping[GetStringSettingValue(SettingsOptions.VSync)];
			FullScreenMode fsMode = GetCurrentFullScreenSetting();

			// unlimited requires using targetFrameRate to set a value
			if (vsyncValue == 0 || fsMode == FullScreenMode.ExclusiveFullScreen)
			{
				// Example: refresh rates 60 and 144 give the options "60", "144" and "Unlimited".
				// With VSync on in a windowed or borderless mode, the only option is "Monitor
				// Default".
				foreach (int rr in refreshRates)
				{
					frameRateLimiterOptions.Add(rr.ToString());
				}
				frameRateLimiterOptions.Add(FR_UNLIMITED);
			}
			else
			{
				// just put in monitor default
				frameRateLimiterOptions.Add(FR_DEFAULT);
			}

			// if the frame rate limiter options change, and preference is no longer in the list, set the preference to the first item
			if (frameRateLimiterOptions.Count != removeAtIndex)
			{
				// A stored choice that is still offered is kept unchanged and only saved again.
				string newPref = "";
				if (frameRateLimiterOptions.Contains(preference))
				{
					newPref = preference;
				}
				else
				{
					// something set in the options that no longer matches
					newPref = frameRateLimiterOptions[0];
					// -1 is kept for Unlimited. Unity reads a target frame rate of -1 as no
					// explicit target.
					int targetFramerate = -1;
					if (newPref != FR_UNLIMITED && newPref != FR_DEFAULT)
					{
						targetFramerate = int.Parse(newPref);
					}
					else if (newPref == FR_DEFAULT)
					{
						DisplayInfo display = Screen.mainWindowDisplayInfo;
						// The monitor's refresh rate is a rational number, so a 59.94 Hz display
						// rounds to 60.
						targetFramerate = (int)Mathf.Round((float)display.refreshRate.value);
					}
					// update the actual framerate limiter
					Screen.SetResolution(Screen.width, Screen.height, fsMode, targetFramerate);
					// The rate goes both to the display mode and to Application.targetFrameRate,
					// matching what SetResolution does.
					Application.targetFrameRate = targetFramerate;
				}

				// write out the new preference
				PlayerPrefs.SetString(SettingsMenu.SettingsOptionsKeys[(int)SettingsOptions.FramerateLimiter], newPref);
				PlayerPrefs.Save();
			}

			// instance could be null if not init yet, so the job is
			// done above if the game has not launched yet, and if
			// it has, do it again with this any time frame rates have
			// changed
			if (instance != null && instance.settingsLookup.Values.Count > 0)
			{
				// This static path can run before Start has filled the lookup. The dropdown is
				// refreshed only once the UI exists.
				instance.InitFrameRateOptionsInstance();
			}
		}
		catch
		{
			// Reached when the VSync lookup fails. Only the raw refresh rates are listed, with no
			// Unlimited or Monitor Default entry, and nothing is written back to PlayerPrefs.
			Debug.LogWarning("Missing vsyncOptionToValueMapping which means only native resolutions will be supported (until refreshed)");

			foreach (int rr in refreshRates)
			{
				frameRateLimiterOptions.Add(rr.ToString());
			}
		}
	}

	/// <summary>
	/// Pushes the rebuilt list into the limiter dropdown and refreshes its label. The gray overlay
	/// marks the limiter as not adjustable while "Monitor Default" is selected.
	/// </summary>
	private void InitFrameRateOptionsInstance()
	{
		SetDropdownOptions(SettingsOptions.FramerateLimiter, frameRateLimiterOptions, "");
		// The flag is saved and restored, not reset to false, so the label-only mode of an outer
		// RefreshLocsText stays in force after this call.
		bool oldOnlyUpdateLocalization = onlyUpdateLocalization;
		onlyUpdateLocalization = true;
		OnFramerateLimiterSettingChanged();
		onlyUpdateLocalization = oldOnlyUpdateLocalization;
		settingsLookup[SettingsOptions.FramerateLimiter].UI.grayOverlay.enabled = GetStringSettingValue(SettingsOptions.FramerateLimiter) == SettingsMenu.FR_DEFAULT;
	}

	private void Awake()
	{
		instance = this;
		// Shadows are switched off globally at Awake, and nothing in this class sets them again.
		QualitySettings.shadows = ShadowQuality.Disable;
	}

	/// <summary>
	/// The order matters here. The lookup and the audio VCAs must exist before the handlers are
	/// registered, because registration runs each handler at once. The dropdown lists must be
	/// filled before LoadAndInitSettings initializes the widgets from PlayerPrefs.
	/// </summary>
	private void Start()
	{
		UpdateControllerBasedCanvasGroups();

		for (int i = 0; i < numTabs; ++i)
		{
			// Copying the index gives each tab's lambda its own value. Capturing the loop variable
			// i would make every lambda see its final value.
			int captured = i;
			SettingsTab next = tabs[i];
			next.Init(() => SetTabIndex(captured));
			next.Set(i == selectedTabIndex);
		}

		// Dictionary.Add throws if two GameSetting entries share the same setting, so each option
		// may be configured only once.
		settingsLookup.Clear();
		for (int i = 0; i < settingCategories.Length; ++i)
		{
			for (int j = 0; j < settingCategories[i].settings.Length; ++j)
			{
				GameSetting gs = settingCategories[i].settings[j];
				settingsLookup.Add(gs.setting, gs);
			}
		}

		// The buses are looked up by FMOD Studio path, and each volume handler below sets its bus
		// directly.
		masterVca = RuntimeManager.GetVCA("vca:/Master VCA");
		musicVca = RuntimeManager.GetVCA("vca:/Music VCA");
		voMasterVca = RuntimeManager.GetVCA("vca:/VO VCA");
		ambienceVca = RuntimeManager.GetVCA("vca:/Ambience VCA");
		allSfxVca = RuntimeManager.GetVCA("vca:/All SFX");
		uiSfxVca = RuntimeManager.GetVCA("vca:/UI SFX VCA");
		machineSfxVca = RuntimeManager.GetVCA("vca:/Machine SFX VCA");
		toolSfxVca = RuntimeManager.GetVCA("vca:/Tool SFX VCA");
		playerSfxVca = RuntimeManager.GetVCA("vca:/Player SFX VCA");

		for(int i = 0; i < tabs.Count; i++)
		{
			tabs[i].RefreshLayout(settingCategories[i].settings);
		}

		// Raised for the registrations below so that applying each stored quality value does not
		// overwrite the stored preset with Custom.
		changingGraphicsPreset = true;

		InitFrameRateOptions();

		// The dropdown prefixes such as "Lang:" and "Res:" go to the dropdown's InitList. The
		// dropdowns with an empty prefix pass none.
		SetDropdownOptions(SettingsOptions.Language, LocalizationManager.GetAllLanguages(), "Lang:");

		SetDropdownOptions(SettingsOptions.Resolutions, GetResolutionsList(), "Res:");
		SetDropdownOptions(SettingsOptions.Fullscreen, fullscreenOptions, "");
		SetDropdownOptions(SettingsOptions.FramerateLimiter, frameRateLimiterOptions, "");
		SetDropdownOptions(SettingsOptions.TextureQuality, textureQualityOptions, "");
		SetDropdownOptions(SettingsOptions.VSync, vsyncOptions, "");
		SetDropdownOptions(SettingsOptions.GraphicsPreset, graphicsPresetOptions, "");
		SetDropdownOptions(SettingsOptions.TerrainTextureQuality, terrainTextureQualityOptions, "");
		SetDropdownOptions(SettingsOptions.ImageEnhancement, imageEnhancementOptions, "");
		SetDropdownOptions(SettingsOptions.LightQuality, lightQualityOptions, "");
		SetDropdownOptions(SettingsOptions.VoxelMeshQuality, voxelMeshQualityOptions, "");
		SetDropdownOptions(SettingsOptions.MPMode, mpModeOptions, "");
		SetDropdownOptions(SettingsOptions.InputMode, inputModeOptions, "");		

		// Loads or resets the stored values and, since instance is set by now, registers and
		// initializes every widget.
		LoadAndInitSettings();

		// Each registration below runs its handler at once, so the stored value is applied to the
		// engine and its label is written before the menu is shown.
		RegisterCallbackOnSettingChanged(SettingsOptions.YInversion, OnYInversionSettingChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.Fullscreen, OnFullscreenSettingChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.Sprint, OnSprintSettingChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.LookinputSmoothing, OnLookinputSettingChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.Autosave, OnAutosaveSettingChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.MPMode, OnMPModeChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.HUD, OnHudOptionChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.Volume_Master, OnMasterVolumeSettingChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.Volume_Music, OnMusicVolumeSettingChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.Volume_Sfx, OnSfxVolumeSettingChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.Volume_VO, OnVOVolumeChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.MouseSensitivity, OnMouseSensitivityChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.ControllerSensitivity, OnControllerSensitivityChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.Screen_Shake, OnScreenShakeChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.Fov, OnFOVChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.FirstPersonFov, OnFirstPersonFOVChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.MultiPlaceEnabled, OnMultiPlaceSettingChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.BeltAutoSplittingEnabled, OnBeltAutoSplittingSettingChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.DisableTutorialUI, OnDisableTutorialUISettingChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.TerrainDetiling, OnTerrainDetilingSettingChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.AnisotropicTextures, OnAnisotropicTextureSettingChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.VSync, OnVsyncSettingChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.ImageEnhancement, OnImageEnhancementSettingChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.FramerateLimiter, OnFramerateLimiterSettingChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.TextureQuality, OnTextureQualitySettingChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.TerrainTextureQuality, OnTerrainTextureQualitySettingChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.LightQuality, OnLightQualitySettingsChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.VoxelMeshQuality, OnVoxelMeshQualitySettingsChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.Antialiasing, OnAntialiasingSettingsChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.CoreMotion, OnCoreMotionSettingsChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.SmartSnapEnabled, OnSmartSnapOptionChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.BeltRidingEnabled, OnBeltRideOptionChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.Resolutions, OnResolutionChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.Language, OnLanguageChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.ScreenSizeX, OnScreenSizeXChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.ScreenSizeY, OnScreenSizeYChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.Volume_MachineSfx, OnMachineSfxVolumeSettingChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.Volume_ToolSfx, OnToolSfxVolumeSettingChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.Volume_UISfx, OnUISfxVolumeSettingChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.Volume_PlayerSfx, OnPlayerSfxVolumeSettingChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.Volume_Ambience, OnAmbienceVolumeSettingChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.MusicBreakDuration, OnMusicBreakDurationChanged);
		RegisterCallbackOnSettingChanged(SettingsOptions.InputMode, OnInputModeChanged);	
		// Registering Exit also calls HitExit once, which invokes exitCallback if one has already
		// been assigned.
		RegisterCallbackOnSettingChanged(SettingsOptions.Exit, HitExit);	

		// The graphics preset is registered only after this flag is lowered. Its immediate run
		// then applies the stored preset's values, unless the stored preset is Custom.
		changingGraphicsPreset = false;

		RegisterCallbackOnSettingChanged(SettingsOptions.GraphicsPreset, OnGraphicsPresetChanged); // do it again in case preset cached was modified

		// Removing the handler before adding it keeps a single subscription even if Start runs
		// again on a reused InputHandler.
		InputHandler.instance.ControlMapperClosed -= OnControlMapperClosed;
		InputHandler.instance.ControlMapperClosed += OnControlMapperClosed;

		// Forces every label through the localized format strings in label-only mode after all
		// values are in place.
		RefreshLocsText();
	}

	/// <summary>
	/// The handler lists are static, so each registration made in Start must be removed here.
	/// Otherwise the lists keep delegates bound to this destroyed component.
	/// </summary>
	private void OnDestroy()
	{
		UnregisterCallbackOnSettingChanged(SettingsOptions.YInversion, OnYInversionSettingChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.Fullscreen, OnFullscreenSettingChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.Sprint, OnSprintSettingChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.LookinputSmoothing, OnLookinputSettingChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.Autosave, OnAutosaveSettingChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.MPMode, OnMPModeChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.HUD, OnHudOptionChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.Volume_Master, OnMasterVolumeSettingChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.Volume_Music, OnMusicVolumeSettingChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.Volume_Sfx, OnSfxVolumeSettingChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.Volume_VO, OnVOVolumeChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.MouseSensitivity, OnMouseSensitivityChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.ControllerSensitivity, OnControllerSensitivityChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.Screen_Shake, OnScreenShakeChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.Fov, OnFOVChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.FirstPersonFov, OnFirstPersonFOVChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.MultiPlaceEnabled, OnMultiPlaceSettingChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.BeltAutoSplittingEnabled, OnBeltAutoSplittingSettingChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.TerrainDetiling, OnTerrainDetilingSettingChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.AnisotropicTextures, OnAnisotropicTextureSettingChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.VSync, OnVsyncSettingChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.ImageEnhancement, OnImageEnhancementSettingChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.FramerateLimiter, OnFramerateLimiterSettingChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.TextureQuality, OnTextureQualitySettingChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.TerrainTextureQuality, OnTerrainTextureQualitySettingChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.LightQuality, OnLightQualitySettingsChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.VoxelMeshQuality, OnVoxelMeshQualitySettingsChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.Antialiasing, OnAntialiasingSettingsChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.CoreMotion, OnCoreMotionSettingsChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.SmartSnapEnabled, OnSmartSnapOptionChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.BeltRidingEnabled, OnBeltRideOptionChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.Resolutions, OnResolutionChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.Language, OnLanguageChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.GraphicsPreset, OnGraphicsPresetChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.ScreenSizeX, OnScreenSizeXChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.ScreenSizeY, OnScreenSizeYChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.Volume_MachineSfx, OnMachineSfxVolumeSettingChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.Volume_ToolSfx, OnToolSfxVolumeSettingChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.Volume_PlayerSfx, OnPlayerSfxVolumeSettingChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.Volume_UISfx, OnUISfxVolumeSettingChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.MusicBreakDuration, OnMusicBreakDurationChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.Volume_Ambience, OnAmbienceVolumeSettingChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.InputMode, OnInputModeChanged);
		UnregisterCallbackOnSettingChanged(SettingsOptions.Exit, HitExit);
	}

	/// <summary>
	/// Throws KeyNotFoundException if the option has no configured GameSetting.
	/// </summary>
	private void SetDropdownOptions(SettingsOptions settingsOptions, IList<string> options, string namePrefix)
	{
		settingsLookup[settingsOptions].UI.dropdown.InitList(options, namePrefix);
	}

	/// <summary>
	/// The per-frame flow is: a gate on focus, then escape handling for the control mapper, a skip
	/// on the first frame after Open, a refresh when the controller mode changes, and finally stick
	/// navigation and submit.
	/// </summary>
	private void Update()
	{
		if(!hasFocus)
		{
			return;
		}

		// The exit press closes the remapper only when it was not waiting for a key on the
		// previous frame. The flag checked here is updated just below.
		if (InputHandler.instance.controlMapper.isOpen && !_isControlMappingSubMenuOpen && InputHandler.instance.ExitSubMenuDown)
		{
			InputHandler.instance.controlMapper.Close(false);
			return;
		}

		// Recorded after the check above, so the next frame sees whether the remapper was
		// capturing input on this frame.
		_isControlMappingSubMenuOpen = InputHandler.instance.controlMapper.isWaitingForInput;

		if (firstFrameOpen)
		{
			firstFrameOpen = false;
			return;
		}

		// Re-applies the mouse and controller visibility only when the mode actually flips, not on
		// every frame.
		if (lastShowingControllerMode != FlowManager.instance.useController)
		{
			UpdateControllerBasedCanvasGroups();
		}

		// While the remapper is open it owns the input, so the menu neither navigates nor submits.
		if (InputHandler.instance.controlMapper.isOpen)
		{
			return;
		}

		UpdateJoysticks();
		curTab.RefreshScrolling();

		if(InputHandler.instance.UISubmit)
		{
			Select();
		}
	}

	/// <summary>
	/// Shows the mouse-only objects and hides the controller canvas groups, or the reverse. It
	/// records the mode it applied and re-applies the selection highlight, which may change the
	/// Exit highlight.
	/// </summary>
	private void UpdateControllerBasedCanvasGroups()
	{
		foreach (GameObject go in mouseSpecificGOs)
		{
			go.SetActive(!FlowManager.instance.useController);
		}

		foreach (CanvasGroup cg in controllerCGs)
		{
			WELVEREL_Utils.ToggleEverything(cg, FlowManager.instance.useController);
		}
		lastShowingControllerMode = FlowManager.instance.useController;
		RefreshSelectionHighlight();
	}

	/// <summary>
	/// Reads through the key table. A missing key returns PlayerPrefs' default, so a bool reads
	/// false, a number reads 0 and a string reads empty.
	/// </summary>
	public static bool GetBoolSettingValue(SettingsOptions settingOption)
	{
		return PlayerPrefs.GetInt(SettingsOptionsKeys[(int)settingOption]) == 1;
	}
	public static int GetIntSettingValue(SettingsOptions settingOption)
	{
		return PlayerPrefs.GetInt(SettingsOptionsKeys[(int)settingOption]);
	}
	public static float GetFloatSettingValue(SettingsOptions settingOption)
	{
		return PlayerPrefs.GetFloat(SettingsOptionsKeys[(int)settingOption]);
	}
	public static string GetStringSettingValue(SettingsOptions settingOption)
	{
		return PlayerPrefs.GetString(SettingsOptionsKeys[(int)settingOption]);
	}

	/// <summary>
	/// Adds the handler to the option's list, creating the list on first use, and then calls the
	/// handler once. A caller's code therefore receives the current stored value immediately.
	/// </summary>
	public static void RegisterCallbackOnSettingChanged(SettingsOptions settingOption, SettingsChangedDelegate onChangedDelegate)
	{
		int option = (int)settingOption;
		if (settingsChangedDelegates[option] == null)
		{
			settingsChangedDelegates[option] = new List<SettingsChangedDelegate>();
		}
		settingsChangedDelegates[option].Add(onChangedDelegate);
		onChangedDelegate();
	}

	/// <summary>
	/// List.Remove drops only the first matching delegate, so a handler registered twice must be
	/// unregistered twice.
	/// </summary>
	public static void UnregisterCallbackOnSettingChanged(SettingsOptions settingOption, SettingsChangedDelegate onChangedDelegate)
	{
		if(settingsChangedDelegates == null || settingsChangedDelegates[(int)settingOption] == null)
		{
			return;
		}
		int option = (int)settingOption;
		settingsChangedDelegates[option].Remove(onChangedDelegate);
	}

	/// <summary>
	/// Runs every handler for the option in registration order. A delegate bound to an instance
	/// whose Target is null is logged instead of called.
	/// </summary>
	public void InvokeCallbacksFromSettingsChange(SettingsOptions settingOption)
	{
		int option = (int)settingOption;
		if (settingsChangedDelegates[option] != null)
		{
			// The count is read once before the loop, so handlers added while the loop runs are
			// not called this time.
			int count = settingsChangedDelegates[option].Count;
			for (int i = 0; i < count; ++i)
			{
				SettingsChangedDelegate del = settingsChangedDelegates[option][i];
				if (del.Target != null || del.Method.IsStatic)
				{
					del();
				}
				else
				{
					Debug.LogError($"Settings delegate target was null for settings options {settingOption}, make sure to call UnregisterCallbackOnSettingChanged when destroying");
				}
			}
		}
	}

	/// <summary>
	/// The value is written before the handlers run, because every handler reads the option back
	/// from PlayerPrefs rather than taking a parameter. A toggle is stored as 1 or 0.
	/// </summary>
	public void OnToggleChange(SettingsOptions option, bool value)
	{
		PlayerPrefs.SetInt(SettingsOptionsKeys[(int)option], value ? 1 : 0);
		InvokeCallbacksFromSettingsChange(option);
		PlayerPrefs.Save();
	}

	public void OnSliderChanged(SettingsOptions option, float value)
	{
		PlayerPrefs.SetFloat(SettingsOptionsKeys[(int)option], value);
		InvokeCallbacksFromSettingsChange(option);
		PlayerPrefs.Save();
	}

	public void OnDropdownChanged(SettingsOptions option, string value)
	{
		PlayerPrefs.SetString(SettingsOptionsKeys[(int)option], value);
		InvokeCallbacksFromSettingsChange(option);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Set by the owner of the menu. HitExit does nothing while it is null.
	/// </summary>
	public Action exitCallback;
	public void HitExit()
	{
		exitCallback?.Invoke();
	}

	/// <summary>
	/// After key remapping the two sensitivity widgets reload their values from PlayerPrefs. Each
	/// is refreshed only if that setting is configured.
	/// </summary>
	private void OnControlMapperClosed()
	{
		GameSetting sensMouse;
		if (settingsLookup.TryGetValue(SettingsOptions.MouseSensitivity, out sensMouse))
		{
			sensMouse.UI.RefreshValueFromPlayerPrefs();
		}
		GameSetting sensCon;
		if (settingsLookup.TryGetValue(SettingsOptions.ControllerSensitivity, out sensCon))
		{
			sensCon.UI.RefreshValueFromPlayerPrefs();
		}
	}

	/// <summary>
	/// State for the stick's auto-repeat: whether a direction is held, whether the shorter repeat
	/// interval is in use, and when the current interval began.
	/// </summary>
	private bool joystickPushed = false;
	private bool joystickUseShortWait = false;
	private float joystickStartTime;
	/// <summary>
	/// Runs only in controller mode. A page button switches tabs and returns. The vertical axis
	/// moves the selection or steps an open dropdown, and the horizontal axis steps a slider.
	/// </summary>
	private void UpdateJoysticks()
	{
		if (!FlowManager.instance.useController)
		{
			return;
		}

		if (InputHandler.instance.UIPageLeft)
		{
			// Wraps at both ends. With 4 tabs, left from tab 0 gives (0 - 1 + 4) % 4 = 3, and
			// right from tab 3 gives 0.
			int numTabs = this.numTabs;
			SetTabIndex((selectedTabIndex - 1 + numTabs) % numTabs);
			return;
		}
		else if (InputHandler.instance.UIPageRight)
		{
			int numTabs = this.numTabs;
			SetTabIndex((selectedTabIndex + 1) % numTabs);
			return;
		}
		else if (InputHandler.instance.UIShortcut1Pressed)
		{
			OpenControlRemapping();
		}
		// This check sits outside the else-if chain, so a reset can trigger on the same frame as
		// opening the remapper.
		if(InputHandler.instance.UIShortcut2Pressed)
		{
			ResetSettingsButtonPressed();
		}
		
		// determine desired scroll direction based on delta specifically (so you cant overdo it)
		Vector2 primary = InputHandler.instance.UIPrimaryAxes;
		Vector2 secondary = InputHandler.instance.UISecondaryAxes;
		Vector2 trueVec = primary;
		// Whichever stick has the larger vertical deflection drives the movement.
		if (Abs(primary.y) < Abs(secondary.y))
		{
			trueVec = secondary;
		}

		// A deflection of 0.1 or less counts as neutral. Vertical input is checked first, so a
		// diagonal push navigates instead of stepping a slider.
		if (Mathf.Abs(trueVec.y) > .1f)
		{
			bool shouldMove = false;
			// The first frame of a push acts at once and starts the repeat timer.
			if (!joystickPushed)
			{
				shouldMove = true;
				joystickPushed = true;
				joystickStartTime = Time.unscaledTime;
				joystickUseShortWait = false;
			}
			else
			{
				if (!joystickUseShortWait)
				{
					// While the direction is held, the first repeat waits 0.24 s and then switches
					// to the faster interval.
					if (UnscaledTimeElapsed(joystickStartTime, .240f) >= 1.0f)
					{
						joystickStartTime = Time.unscaledTime;

						joystickUseShortWait = true;
						shouldMove = true;
					}
				}
				else
				{
					// The faster interval is 0.1 s divided by the stick magnitude, so half tilt
					// repeats about every 0.2 s and full tilt every 0.1 s.
					if (UnscaledTimeElapsed(joystickStartTime, .1f / InputHandler.instance.UIPrimaryAxes.magnitude) >= 1.0f)
					{
						// carry over the time that elapsed past the repeat interval so repeats stay evenly spaced
						joystickStartTime = Time.unscaledTime - (UnscaledTimeElapsed(joystickStartTime, .1f / Mathf.Abs(trueVec.y)) - 1.0f) * .1f / Mathf.Abs(trueVec.y);
						shouldMove = true;
					}
				}
			}
			if (shouldMove)
			{
				// Stick down (negative y) moves the selection one entry down the list, and stick
				// up moves it one entry up.
				int amount = trueVec.y < 0 ? 1 : -1;
				// If the selected option's dropdown is open, the stick walks its entries instead
				// of leaving the option. The null-conditional covers options that have no
				// dropdown.
				if (curSelection != SettingsOptions.Exit && settingsLookup[curSelection].UI.dropdown?.ShowingOptions == true)
				{
					settingsLookup[curSelection].UI.dropdown.StepSelection(amount);
				}
				else
				{
					UpdateSelection(amount);
				}
			}
		}
		else if (Mathf.Abs(trueVec.x) > .1f)
		{
			// The horizontal axis uses the same first-press, 0.24 s delay and faster-repeat timing
			// as the vertical axis.
			bool shouldMove = false;
			if (!joystickPushed)
			{
				shouldMove = true;
				joystickPushed = true;
				joystickStartTime = Time.unscaledTime;
				joystickUseShortWait = false;
			}
			else
			{
				if (!joystickUseShortWait)
				{
					if (UnscaledTimeElapsed(joystickStartTime, .240f) >= 1.0f)
					{
						joystickStartTime = Time.unscaledTime;

						joystickUseShortWait = true;
						shouldMove = true;
					}
				}
				else
				{
					if (UnscaledTimeElapsed(joystickStartTime, .1f / InputHandler.instance.UIPrimaryAxes.magnitude) >= 1.0f)
					{
						// carry over the time that elapsed past the repeat interval so repeats stay evenly spaced
						joystickStartTime = Time.unscaledTime - (UnscaledTimeElapsed(joystickStartTime, .1f / Mathf.Abs(trueVec.x)) - 1.0f) * .1f / Mathf.Abs(trueVec.x);
						shouldMove = true;
					}
				}
			}

			// Steps the selected slider by one unit in the stick's direction. Options without a
			// slider, and Exit, ignore it.
			if (shouldMove && FlowManager.instance.useController && curSelection != SettingsOptions.Exit)
            {
                settingsLookup[curSelection].UI.slider?.StepValue(Sign(trueVec.x));
            }
		}
		else
		{
			// Releasing both axes resets the timing, so the next push acts immediately again.
			joystickPushed = false;
			joystickUseShortWait = false;
		}
	}

	/// <summary>
	/// Moves the highlight by diff entries in the current tab. Entries disabled for this platform
	/// are skipped, and index options.Length is the Exit row. If the walk ends on a disabled entry,
	/// the selection stays where it is.
	/// </summary>
	private void UpdateSelection(int diff)
	{
		int oldSelection = (int)curSelection;


		// The upper bound is the tab's option count, so one step past the last option can reach
		// the Exit row.
		int newSelection = Mathf.Clamp(curTab.optionSelectedInt + diff, 0, numCaratsInCurTab);

		if(newSelection < curTab.options.Length)
		{
			bool validSelection = curTab.options[newSelection].enabledForPlatform;
			if(!validSelection)
			{
				// Keeps stepping in the same direction past disabled entries, stopping at index 0
				// or past the end. Example: options 0 to 4 with option 2 disabled, moving down
				// from 1, lands on 3.
				for(;newSelection < curTab.options.Length && !curTab.options[newSelection].enabledForPlatform && newSelection != 0; newSelection += diff) { }
			}

			if(newSelection < curTab.options.Length)
			{
				validSelection = curTab.options[newSelection].enabledForPlatform;
			}
			else if(newSelection >= curTab.options.Length)
			{
				// Any index at or past the end is accepted as Exit.
				validSelection = true; // since it's exit
			}

			if(!validSelection)
			{
				return;
			}
		}

		curTab.SetSelectedCarat(newSelection);
		
		// The highlight is redrawn only when the selected option actually changed.
		if(oldSelection != (int)curSelection)
		{
			RefreshSelectionHighlight();
		}
	}

	#region Menu States
	/// <summary>
	/// Gives the menu focus, resets the selection to the tab's first entry and refreshes the
	/// layouts. It also rebuilds the frame-rate options in case the display changed while the menu
	/// was closed.
	/// </summary>
	public void Open()
	{
		hasFocus = true;
		firstFrameOpen = true;
		curTab.SetFirstSelected();
		curTab.Set(true);
		RefreshSelectionHighlight();
		for(int i = 0; i < tabs.Count; ++i)
		{
			tabs[i].RefreshLayout(settingCategories[i].settings);
		}

		InitFrameRateOptions();
	}

	/// <summary>
	/// Drops focus and lets every tab clean up, then closes any open dropdown so none remains
	/// visible on the next Open.
	/// </summary>
	public void Close()
	{
		hasFocus = false;
		for (int i = 0; i < tabs.Count; ++i)
		{
			tabs[i].OnMenuClose();
		}
		HideAllDropdownLists();
	}

	/// <summary>
	/// StopAllCoroutines also ends a pending SetTextureQualitySetting before it clears its flag.
	/// Without the restart, that flag would stay true and block every later texture quality change.
	/// </summary>
	public void NotifyVoxelandIsRebuilding(Voxeland voxeland)
	{
		// This stops every coroutine on the component. A pending texture-quality change is started again.
		StopAllCoroutines();
		if (changingHighResTextureSettings) StartCoroutine(SetTextureQualitySetting(textureQualityOptionToValueMapping[GetStringSettingValue(SettingsOptions.TextureQuality)]));
		StartCoroutine(WaitForVoxelandRebuild(voxeland));
	}

	/// <summary>
	/// Disables the confirm button until the terrain around the camera has loaded, then forces the
	/// switch and waits 0.15 s of real time. Realtime waiting keeps working while the game's time
	/// scale is zero.
	/// </summary>
	public IEnumerator WaitForVoxelandRebuild(Voxeland voxeland)
	{
		confirmButton.interactable = false;

		// The camera's voxel is converted into the terrain's coordinates by subtracting voxOffset.
		// The wait covers a cube 30 voxels in each direction around it.
		Vector3Int playerVoxel = WELVEREL_Utils.GetVoxel(Player.instance.cam.transform.position) - VoxelManager.instance.voxOffset;
		Vector3Int minRange = playerVoxel - 30 * Vector3Int.one;
		Vector3Int maxRange = playerVoxel + 30 * Vector3Int.one;
		while (!voxeland.CheckIfLoadedWithinBounds(minRange, maxRange))
		{
			yield return null;
		}

		// Once the area is loaded, one Update is forced with the immediate-switch flag set, so the
		// rebuilt terrain is applied right away.
		voxeland.forceImmediateSwitch = true;
		voxeland.Update();
		yield return new WaitForSecondsRealtime(.15f);
		
		confirmButton.interactable = true;
	}
	#endregion

	/// <summary>
	/// Submit on Exit closes the menu through HitExit. Any other option lets its widget handle the
	/// press.
	/// </summary>
	private void Select()
	{
		if(curSelection == SettingsOptions.Exit)
		{
			HitExit();
		}
		else
		{
			settingsLookup[curSelection].UI.Select();
		}
	}

	/// <summary>
	/// Re-applies the current carat and shows the Exit highlight only when Exit is the selection.
	/// </summary>
	private void RefreshSelectionHighlight()
	{
		curTab.SetSelectedCarat(curTab.optionSelectedInt);
		ToggleAlpha(exitSelectionCG, curSelection == SettingsOptions.Exit);
	}

	/// <summary>
	/// Reads the tab's selected option directly. It does not use curTab, so an invalid tab index
	/// throws here instead of logging.
	/// </summary>
	private SettingsOptions curSelection { get { return tabs[selectedTabIndex].optionSelected; } }
	private int numTabs { get { return tabs.Count; } }
	/// <summary>
	/// Logs and returns null for an out-of-range index. Callers such as Update and Open dereference
	/// the result without a check.
	/// </summary>
	public SettingsTab curTab
	{
		get
		{
			if(selectedTabIndex >= 0 && selectedTabIndex < numTabs)
			{
				return tabs[selectedTabIndex];
			}
			Debug.LogError($"Invalid tab index {selectedTabIndex}");
			return null;
		}
	}

	/// <summary>
	/// Zero when there is no valid tab, which clamps UpdateSelection to index 0.
	/// </summary>
	private int numCaratsInCurTab { get { if(curTab != null) { return curTab.numOptions; } return 0; } }

	// for each setting in all the sliders, fetch the default value, and make sure the matching setting exists.
	public static void LoadAndInitSettings()
	{
		// reinit frame rate options, start with monitor rate
		InitFrameRateOptions();

		// apply platform overrides first:
		ApplyPlatformOverrides();

		// then load the settings
		if (PlayerPrefs.HasKey(SettingsVersionNumberKey) && PlayerPrefs.GetInt(SettingsVersionNumberKey) == SettingsMenu.CURRENT_VERSION)
		{
			// Even when the version matches, values outside these ranges reset everything.
			// Examples are a master volume above 1, gamma at or below 0.02, and an FOV of 121 or
			// more, or at or below 0.1. A screen size X above 1 also triggers a reset, though that
			// check reads the static field and not PlayerPrefs.
			if (SettingsMenu.screenSizeX >= 1.01f || GetFloatSettingValue(SettingsOptions.Volume_Master) >= 1.01f || GetFloatSettingValue(SettingsOptions.GammaSlider) <= .02f || GetFloatSettingValue(SettingsOptions.Fov) >= 121 || GetFloatSettingValue(SettingsOptions.Fov) <= .1f)
			{
				Debug.Log($"Couldn't load settings version: {SettingsMenu.CURRENT_VERSION}, resetting settings to default");
				ResetAllSettings();
				PlayerPrefs.SetInt(SettingsVersionNumberKey, SettingsMenu.CURRENT_VERSION);
				PlayerPrefs.Save();
			}
			else
			{
				Debug.Log($"Successfully loaded settings version: {SettingsMenu.CURRENT_VERSION}");
			}
		}
		else
		{
			Debug.Log($"Couldn't load settings version: {SettingsMenu.CURRENT_VERSION}, resetting settings to default");
			ResetAllSettings();
			PlayerPrefs.SetInt(SettingsVersionNumberKey, SettingsMenu.CURRENT_VERSION);
			PlayerPrefs.Save();
		}

		// Runs after any reset and fills every key that is still missing, so later reads never
		// fall back to PlayerPrefs' zero or empty defaults.
		ApplyDefaultSettings();

		// Skipped when called before Awake. Start then reaches this path through its own call once
		// the instance exists.
		if(instance != null)
		{
			instance.InitSettingsUI();
		}

		// Converts older numeric fullscreen values into option text: "0" or empty becomes
		// Windowed, and "1" becomes Borderless Windowed Fullscreen. Any other value is saved
		// unchanged.
		string fsString = GetStringSettingValue(SettingsOptions.Fullscreen);
		if(fsString == "0" || fsString == "")
		{
			fsString = fullscreenOptions[0];
		}
		if(fsString == "1")
		{
			fsString = fullscreenOptions[1];
		}
		PlayerPrefs.SetString(SettingsOptionsKeys[(int)SettingsOptions.Fullscreen], fsString);
		PlayerPrefs.Save();
	}

	private static void ApplyPlatformOverrides()
	{
	}

	/// <summary>
	/// Deletes every key in the table but leaves the version key, which the callers rewrite
	/// themselves.
	/// </summary>
	private static void ResetAllSettings()
	{
		for(int i = 0; i < (int)SettingsOptions.Count; ++i)
		{
			PlayerPrefs.DeleteKey(SettingsOptionsKeys[i]);
		}
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Writes the default for every key that has none yet. The slots for UNUSED, Exit, Resolutions
	/// and MPMode are skipped because InitSettingsUI sets those itself. Language uses the system
	/// language instead of the table entry.
	/// </summary>
	private static void ApplyDefaultSettings()
	{
		for (int i = 0; i < (int)SettingsOptions.Count; ++i)
		{
			SettingsOptions option = (SettingsOptions)i;
			string optionString = SettingsMenu.SettingsOptionsKeys[(int)option];
			if(optionString == SettingsMenu.UNUSED || option == SettingsOptions.Exit || option == SettingsOptions.Resolutions || option == SettingsOptions.MPMode || PlayerPrefs.HasKey(optionString))
			{
				continue;
			}
			string defaultSetting = SettingsMenu.SettingsDefaults[i];

			if(option == SettingsOptions.Language)
			{
				defaultSetting = SettingsMenu.GetInitialLanguage();
			}

			int intResult;
			// The type comes from the text of the default. "0" and "1" store ints, "1.0" and
			// "67.0" fail the integer parse and store floats, and option text such as "Max" stores
			// a string. The getters must read each key with the matching type.
			if(int.TryParse(defaultSetting, NumberStyles.Integer, CultureInfo.InvariantCulture, out intResult))
			{
				// int
				PlayerPrefs.SetInt(optionString, intResult);
			}
			else
			{
				float floatResult;
				if(float.TryParse(defaultSetting, NumberStyles.Float, CultureInfo.InvariantCulture, out floatResult))
				{
					// float
					PlayerPrefs.SetFloat(optionString, floatResult);
				}
				else
				{
					// string
					PlayerPrefs.SetString(optionString, defaultSetting);
				}
			}
		}
	}

	/// <summary>
	/// Maps the stored text by its position in fullscreenOptions. Entry 1 gives FullScreenWindow,
	/// entry 2 gives ExclusiveFullScreen, and any other text gives Windowed.
	/// </summary>
	public static FullScreenMode GetCurrentFullScreenSetting()
	{
		string temp = GetStringSettingValue(SettingsOptions.Fullscreen);
		if(temp == fullscreenOptions[1])
		{
			return FullScreenMode.FullScreenWindow;
		}
		else if(temp == fullscreenOptions[2])
		{
			return FullScreenMode.ExclusiveFullScreen;
		}
		return FullScreenMode.Windowed;
	}

	/// <summary>
	/// Before each widget is bound and initialized from its key, this method fills in the values
	/// that ApplyDefaultSettings skips. These are the largest resolution, the multiplayer mode and
	/// the input mode fallback.
	/// </summary>
	private void InitSettingsUI()
    {
		foreach(KeyValuePair<SettingsOptions, GameSetting> kvp in settingsLookup) 
		{
			GameSetting setting = kvp.Value;
			SettingsOptions option = kvp.Key;
			string key = SettingsOptionsKeys[(int)option];

			if (key == SettingsMenu.UNUSED || option == SettingsOptions.Exit)
			{
				continue;
			}
			// With no stored resolution, the last string in the list is stored.
			if(option == SettingsOptions.Resolutions && !PlayerPrefs.HasKey(key))
			{
				List<string> availResolutions = GetResolutionsList();
				PlayerPrefs.SetString(key, availResolutions[availResolutions.Count - 1]);
			}

			// Without multiplayer permission the mode is forced to Private on every init, even
			// when a value is stored. With permission, only a missing value is filled from the
			// default.
			if(option == SettingsOptions.MPMode)
			{
				if(Platform.mgr.HasMultiplayerPermission())
				{
					if (!PlayerPrefs.HasKey(key))
					{
						string defaultLobbyTypeString = SettingsMenu.SettingsDefaults[(int)option];
						if (Enum.TryParse(defaultLobbyTypeString, out LobbyType lobType))
						{
							NetworkConnector.instance.playerLobbyPreference = lobType;
						}
						else
						{
							Debug.LogWarning("Failed to parse default value " + defaultLobbyTypeString + " as lobby type");
							NetworkConnector.instance.playerLobbyPreference = LobbyType.OpenToFriends;
						}
						// The lobby type's integer is used as an index into mpModeOptions, so the
						// order of that list must match the enum order.
						PlayerPrefs.SetString(SettingsOptionsKeys[(int)SettingsOptions.MPMode], mpModeOptions[(int)NetworkConnector.instance.playerLobbyPreference]);
					}
				}
				else
				{
					Debug.LogWarning("Doesn't have MP permission, overriding to private");
					NetworkConnector.instance.playerLobbyPreference = LobbyType.Private;
					PlayerPrefs.SetString(SettingsOptionsKeys[(int)SettingsOptions.MPMode], mpModeOptions[(int)NetworkConnector.instance.playerLobbyPreference]);
				}
			}
			
			if(option == SettingsOptions.InputMode)
			{
				// A stored Controller mode with no controller connected is saved back as
				// Autodetect.
				if(PlayerPrefs.HasKey(key) && PlayerPrefs.GetString(key) == inputModeOptions[2]
						&& !InputHandler.instance.IsControllerConnected())
				{
					// default it to autodetect if controller mode is set and no controller is connected
					PlayerPrefs.SetString(key, inputModeOptions[0]);
				}
			}

			// The three checks are independent. The widget's type alone decides which change
			// method it reports to, and that method writes PlayerPrefs and fires the handlers.
			if (setting.UI.settingType == GameSettingUI.SettingType.Toggle)
			{
				setting.UI.Register(setting.setting, OnToggleChange);
			}
			if (setting.UI.settingType == GameSettingUI.SettingType.Slider)
			{
				setting.UI.Register(setting.setting, OnSliderChanged);
			}
			if (setting.UI.settingType == GameSettingUI.SettingType.Dropdown)
			{
				setting.UI.Register(setting.setting, OnDropdownChanged);
			}

			// Init receives the PlayerPrefs key so the widget can show its stored value.
			setting.UI.Init(key);
		}
	}

	/// <summary>
	/// Redraws all tab text and then rewrites each value label in the current language. Because
	/// onlyUpdateLocalization is raised, the dropdown handlers return before applying anything. The
	/// Y-inversion, sprint and look-smoothing handlers have no such check, so they reapply their
	/// values here.
	/// </summary>
	public void RefreshLocsText()
	{
		if(settingsLookup.Count == 0)
		{
			return;
		}
		for (int i = 0; i < numTabs; ++i)
		{
			tabs[i].RefreshText();
		}
		onlyUpdateLocalization = true;
		OnVoxelMeshQualitySettingsChanged();        
		OnLightQualitySettingsChanged();
        OnVsyncSettingChanged();
        OnImageEnhancementSettingChanged();
        OnFullscreenSettingChanged();
		OnFramerateLimiterSettingChanged();
		OnTextureQualitySettingChanged();
		OnTerrainTextureQualitySettingChanged();
		OnGraphicsPresetChanged();
		OnMPModeChanged();
		OnInputModeChanged();
		// Skipped while no resolution is stored.
		if (!string.IsNullOrEmpty(GetStringSettingValue(SettingsOptions.Resolutions)))
		{
			OnResolutionChanged();
		}
		OnYInversionSettingChanged();
		OnSprintSettingChanged();
		OnLookinputSettingChanged();
		onlyUpdateLocalization = false;
	}

	/// <summary>
	/// An out-of-range index is logged and the previous tab stays selected, but the rest of the
	/// refresh still runs.
	/// </summary>
	public void SetTabIndex(int index)
	{
		if (index >= 0 && index < numTabs)
		{
			selectedTabIndex = index;
		}
		else
		{
			Debug.LogError($"invalid tab index {index} in settings menu");
		}

		for (int i = 0; i < numTabs; ++i)
		{
			tabs[i].Set(i == selectedTabIndex);
		}

		curTab.SetFirstSelected();
		// Switching tabs rebuilds the frame-rate options and relabels every option, and it closes
		// any dropdown left open on the old tab.
		InitFrameRateOptions();
		RefreshLocsText();
		HideAllDropdownLists();
	}

	/// <summary>
	/// Closes every dropdown in the lookup. Entries without a dropdown are skipped by the
	/// null-conditional.
	/// </summary>
	public static void HideAllDropdownLists()
	{
		foreach (GameSetting gs in instance.settingsLookup.Values)
		{
			gs.UI.dropdown?.Hide();
		}
	}

	/// <summary>
	/// Starts at 0, so the first tab is selected until SetTabIndex changes it.
	/// </summary>
	private int selectedTabIndex;

	public void OpenControlRemapping()
	{
		InputHandler.instance.controlMapper.Open();
	}

	/// <summary>
	/// Wipes and re-defaults every key and rebinds the widgets, then applies the default preset
	/// explicitly. The flag is held up throughout, so handlers fired along the way do not store
	/// Custom. Finally it moves to the last entry of the resolution list in the current fullscreen
	/// mode.
	/// </summary>
	public void ResetSettingsButtonPressed()
	{
		changingGraphicsPreset = true;
		ResetAllSettings();
		ApplyDefaultSettings();
		InitSettingsUI();

		// Have default graphics preset
		string gpKey = SettingsOptionsKeys[(int)SettingsOptions.GraphicsPreset];
		string defaultGP = SettingsDefaults[(int)SettingsOptions.GraphicsPreset];
		PlayerPrefs.SetString(gpKey, defaultGP);
		PlayerPrefs.Save();
		OnGraphicsPresetChanged();
		changingGraphicsPreset = false;

		// Set max resolution
		var resolutions = GetResolutionsList();
		// GetResolutionFromString's success flag is ignored. On a parse failure, w and h keep
		// whatever it wrote.
		GetResolutionFromString(resolutions[resolutions.Count - 1], out int w, out int h);
		SetResolution(w, h, GetCurrentFullScreenSetting());
	}

	/// <summary>
	/// True when any configured dropdown currently shows its option list.
	/// </summary>
	public bool IsDropdownOpen()
	{
		foreach (GameSetting gs in settingsLookup.Values)
		{
			if (gs.UI.dropdown?.ShowingOptions == true)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Applies a size and mode together with the stored frame-rate limit. A numeric limit is
	/// parsed, Monitor Default uses the display's rounded rate, and Unlimited uses -1. The same
	/// value goes to Application.targetFrameRate.
	/// </summary>
	private static void SetResolution(int w, int h, FullScreenMode fullScreen)
	{
		int newFrameRate = -1;

		// The limiter choices depend on the fullscreen mode. They are rebuilt before the limit is
		// read, so a choice that is no longer offered has been replaced first.
		if(Screen.fullScreenMode != fullScreen)
		{
			// redo the frame rate options list if fullscreen mode changed since some options are disabled as a result
			InitFrameRateOptions();
		}

		string desiredFramerateLimit = GetStringSettingValue(SettingsOptions.FramerateLimiter);
		// Any stored text other than the two special labels must parse as an integer, otherwise
		// int.Parse throws.
		if (desiredFramerateLimit != FR_UNLIMITED && desiredFramerateLimit != FR_DEFAULT)
		{
			newFrameRate = int.Parse(desiredFramerateLimit);
		}
		else if (desiredFramerateLimit == FR_DEFAULT)
		{
			// use monitor default, if possible
			DisplayInfo display = Screen.mainWindowDisplayInfo;
			newFrameRate = (int)Mathf.Round((float)display.refreshRate.value);
		}

		Debug.Log($"Setting resolution {w} {h} {fullScreen} {newFrameRate}");
		Screen.SetResolution(w, h, fullScreen, newFrameRate);
		Application.targetFrameRate = newFrameRate;

		// After the resolution changes, the player's outline pre-pass is reconfigured.
		if(Player.instance != null)
        {
            Player.instance.outlinePrePassCam.prePass.ConfigureOutlineSettings(forceEnableOff: false);
        }

		// Only runs once the menu exists. The current tab's layout is refreshed from its
		// scrollbar.
		if (instance != null)
		{
			instance.curTab.ForceLayoutUpdateFromScrollbar();
		}		
	}

	/// <summary>
	/// Stores the size in the same "WxH" form that GetResolutionString produces, then applies it in
	/// the stored fullscreen mode.
	/// </summary>
	public static void SetResolution(int w, int h)
	{
		PlayerPrefs.SetString(SettingsOptionsKeys[(int)SettingsOptions.Resolutions], GetResolutionString(w, h));
		PlayerPrefs.Save();

		SetResolution(w, h, GetCurrentFullScreenSetting());
	}

	/// <summary>
	/// Switches the live localization language and stores the name.
	/// </summary>
	public static void SetLanguage(string language)
	{
		LocalizationManager.CurrentLanguage = language;
		PlayerPrefs.SetString(SettingsOptionsKeys[(int)SettingsOptions.Language], language);
		PlayerPrefs.Save();
	}

	// scrolls the scrollbar so that the given element is centered in the viewport
	private static void RecenterScrollView(RectTransform xfm, RectTransform viewport, RectTransform content, Scrollbar bar, float entrySize = 30f, float scrollSpeed = 5f)
	{
		if (xfm == null)
		{
			return;
		}
		float currPos = xfm.localPosition.y;

		float desiredSize = content.sizeDelta.y;
		float viewportSize = viewport.rect.height;

		if(desiredSize <= viewportSize)
		{
			return;
		}


		float overshoot = desiredSize - viewportSize;

		// desired center of the thumb (the selected thing in the content): 0.5 * height
		// plus the amount traveled from the center of the viewport (which is the scrollbar's anchor)
		// then divide this by the possible distance traveled, which is the overshoot
		// eventually this is clamped
		float dist = Mathf.Clamp01((overshoot + .5f * viewportSize + currPos) / overshoot);
		bar.value = dist;
	}

	///// settings changes /////

	private static void GetUpdatedCurrentResolution(out int curWidth, out int curHeight)
	{
		curWidth = Screen.width;
		curHeight = Screen.height;
		// In fullscreen the display's current mode is used instead of the window size.
		if (Screen.fullScreen)
		{
			curWidth = Screen.currentResolution.width;
			curHeight = Screen.currentResolution.height;
		}
	}

	/// <summary>
	/// Example: 1920 and 1080 give "1920x1080". This is both the stored value and the text of a
	/// resolution entry.
	/// </summary>
	public static string GetResolutionString(int width, int height)
	{
		return $"{width}x{height}";
	}
	
	/// <summary>
	/// Parses the "WxH" form and tolerates a refresh-rate suffix. Defaults from the current display
	/// are written first, but a failed TryParse sets its output to 0.
	/// </summary>
	private bool GetResolutionFromString(string resolutionString, out int width, out int height)
	{
		Resolution defaultRes = Screen.currentResolution;
		width = defaultRes.width;
		height = defaultRes.height;

		// Example: "1920 x 1080 : 60Hz" loses "Hz" and spaces to become "1920x1080:60". The text
		// before ':' is then "1920x1080", which splits into 1920 and 1080.
		string correctFormatString = resolutionString.Replace("Hz", "").Replace(" ", "").Split(':')[0];
		string[] tokens = correctFormatString.Split('x');

		if(!int.TryParse(tokens[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out width))
		{
			Debug.LogError("SettingsMenu::OnDropdownChanged:Resolutions: Unable to parse width");
			return false;
		}

		if(!int.TryParse(tokens[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out height))
		{
			Debug.LogError("SettingsMenu::OnDropdownChanged:Resolutions: Unable to parse height");
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// Builds the dropdown strings from the supported resolutions, sorted and without duplicates.
	/// It drops entries below minResolution and makes sure the current size is included.
	/// </summary>
	private List<string> GetResolutionsList()
	{
		List<string> toReturn = new List<string>();
		GetUpdatedCurrentResolution(out int curWidth, out int curHeight);
		
		resList.Clear();

		bool containsNativeRes = false;
		HashSet<string> containsResolutions = new HashSet<string>();
		List<Resolution> sortedResolutions = new List<Resolution>(Screen.resolutions);
		// Sorted by width, then by height for equal widths. Only the size counts, so the same size
		// at several refresh rates collapses into one string.
		sortedResolutions.Sort((Resolution a, Resolution b) => (a.width.CompareTo(b.width) == 0) ? a.height.CompareTo(b.height) : a.width.CompareTo(b.width));
		foreach (Resolution res in sortedResolutions)
		{
			string str = GetResolutionString(res.width, res.height);
			if (containsResolutions.Contains(str) || res.width < minResolution.x || res.height < minResolution.y)
			{
				continue;
			}
			resList.Add(res);
			// The current size is inserted at the first sorted entry at least as wide as it. If
			// that entry is exactly the current size, nothing extra is added. Example: a current
			// size of 2560x1080 with supported sizes 1920x1080 and 3840x2160 adds 2560x1080 when
			// it reaches 3840x2160.
			if (!containsNativeRes && res.width >= curWidth)
			{
				if (res.width == curWidth && res.height == curHeight)
				{
					containsNativeRes = true;
				}
				else if (res.width > curWidth || res.height > curHeight)
				{
					containsNativeRes = true;
					resList.Add(new Resolution() { height = curHeight, width = curWidth });
					containsResolutions.Add(GetResolutionString(curWidth, curHeight));
				}
			}
			containsResolutions.Add(str);
		}
		// can happen with super wide monitors, add the native res
		if (!containsNativeRes)
		{
			// Reached when every supported width is smaller than the current one, or when all are
			// filtered out. The current size is then added.
			resList.Add(new Resolution() { height = curHeight, width = curWidth, refreshRate = Application.targetFrameRate });
			containsResolutions.Add(GetResolutionString(curWidth, curHeight));
		}
		// The dropdown strings come from the set, so they include the inserted current size.
		toReturn.AddRange(containsResolutions);
		return toReturn;
	}

	/// <summary>
	/// Pushes the stored flag to the input handler before the label check. A missing label skips
	/// only the text and never the effect.
	/// </summary>
	private void OnYInversionSettingChanged()
	{
		bool enabled = GetBoolSettingValue(SettingsOptions.YInversion);
		InputHandler.instance.invertY = enabled;

		TextMeshProUGUI label = settingsLookup[SettingsOptions.YInversion].UI.label;
		if (label == null)
		{
			return;
		}
		SetLocFormatString(label, yInversionFormatString, LocsUtility.TranslateString(enabled ? "< ON >" : "< OFF >"));
	}

	/// <summary>
	/// The stored flag selects between always-toggle sprinting and a toggle that applies only while
	/// moving. The label shows the translated name of the mode.
	/// </summary>
	private void OnSprintSettingChanged()
	{
		bool enabled = GetBoolSettingValue(SettingsOptions.Sprint);
		sprintModeToggle = enabled;

		TextMeshProUGUI label = settingsLookup[SettingsOptions.Sprint].UI.label;
		if (label == null)
		{
			return;
		}
		SetLocFormatString(label, sprintModeFormatString, LocsUtility.TranslateString(enabled ? "Toggle" : "Toggle While Moving"));
	}

	/// <summary>
	/// Like the other one-line handlers here, this copies the stored value into a static field that
	/// other code reads. The immediate run at registration makes the field match the stored value
	/// from startup.
	/// </summary>
	private void OnMultiPlaceSettingChanged()
	{
		multiPlaceToggle = GetBoolSettingValue(SettingsOptions.MultiPlaceEnabled);
	}

	private void OnBeltAutoSplittingSettingChanged()
	{
		autoSplitterToggle = GetBoolSettingValue(SettingsOptions.BeltAutoSplittingEnabled);
	}

	private void OnDisableTutorialUISettingChanged()
	{
		disableTutorialUI = GetBoolSettingValue(SettingsOptions.DisableTutorialUI);
	}

	private void OnLookinputSettingChanged()
	{
		lookinputSmoothingToggle = GetBoolSettingValue(SettingsOptions.LookinputSmoothing);
	}

	private void OnAutosaveSettingChanged()
	{
		autoSaveEnabled = GetBoolSettingValue(SettingsOptions.Autosave);
	}

	/// <summary>
	/// The stored text is turned into a LobbyType through its index in mpModeOptions, and unknown
	/// text maps to index 0, Private. A public mode without permission is stored as Private and
	/// permission is requested. The lobby preference is left unchanged in that case.
	/// </summary>
	private void OnMPModeChanged()
	{
		string mpModeString = GetStringSettingValue(SettingsOptions.MPMode);
		int mpModeInt = mpModeOptions.IndexOf(mpModeString);
		if(mpModeInt < 0)
		{
			mpModeInt = 0;
		}
		LobbyType mpMode = (LobbyType)mpModeInt;

		if (mpMode != LobbyType.Private)
		{
			if (!Platform.mgr.HasMultiplayerPermission())
			{
				PlayerPrefs.SetString(SettingsOptionsKeys[(int)SettingsOptions.MPMode], mpModeOptions[0]);
				Platform.mgr.AskForMultiplayerPermission();
				
				TextMeshProUGUI fallbackLabel = settingsLookup[SettingsOptions.MPMode].UI.label;
				if (fallbackLabel == null)
				{
					return;
				}
				SetLocFormatString(fallbackLabel, mpModeFormatString, LocsUtility.TranslateString(mpModeOptions[0]));
				return;
			}
		}

		TextMeshProUGUI label = settingsLookup[SettingsOptions.MPMode].UI.label;
		if (label != null)
		{
			SetLocFormatString(label, mpModeFormatString, LocsUtility.TranslateString(mpModeOptions[mpModeInt]));
		}
		
		// The preference is updated first. A lobby that already exists is then told to re-read its
		// type.
		NetworkConnector.instance.playerLobbyPreference = mpMode;

		if(NetworkConnector.instance.lobbyConnector != null)
		{
			NetworkConnector.instance.lobbyConnector.UpdateLobbyType();
		}
	}

    /// <summary>
    /// Each volume handler sets its FMOD VCA to the stored slider value as a linear gain, with a
    /// default of 1.0.
    /// </summary>
    private void OnMasterVolumeSettingChanged()
    {
		masterVca.setVolume(GetFloatSettingValue(SettingsOptions.Volume_Master));
	}

	private void OnMusicVolumeSettingChanged()
	{
		musicVca.setVolume(GetFloatSettingValue(SettingsOptions.Volume_Music));
	}

	private void OnSfxVolumeSettingChanged()
	{
		allSfxVca.setVolume(GetFloatSettingValue(SettingsOptions.Volume_Sfx));
	}

	private void OnVOVolumeChanged()
	{
		voMasterVca.setVolume(GetFloatSettingValue(SettingsOptions.Volume_VO));
	}

	private void OnMachineSfxVolumeSettingChanged()
	{
		machineSfxVca.setVolume(GetFloatSettingValue(SettingsOptions.Volume_MachineSfx));
	}

	private void OnUISfxVolumeSettingChanged()
	{
		uiSfxVca.setVolume(GetFloatSettingValue(SettingsOptions.Volume_UISfx));
	}

	private void OnPlayerSfxVolumeSettingChanged()
	{
		playerSfxVca.setVolume(GetFloatSettingValue(SettingsOptions.Volume_PlayerSfx));
	}

	private void OnToolSfxVolumeSettingChanged()
	{
		toolSfxVca.setVolume(GetFloatSettingValue(SettingsOptions.Volume_ToolSfx));
	}

	private void OnAmbienceVolumeSettingChanged()
	{
		ambienceVca.setVolume(GetFloatSettingValue(SettingsOptions.Volume_Ambience));
	}
	/// <summary>
	/// The FMOD global parameter receives half the stored value, so the default of 60 sets it to
	/// 30.
	/// </summary>
	private void OnMusicBreakDurationChanged()
	{
		RuntimeManager.StudioSystem.setParameterByName("parameter:/Music Silence Length", GetFloatSettingValue(SettingsOptions.MusicBreakDuration) / 2f);
	}

	/// <summary>
	/// The multiplier goes to the input handler. Rewired's user data store is saved when one
	/// exists.
	/// </summary>
	private void OnMouseSensitivityChanged()
	{
		float sensitivityMult = GetFloatSettingValue(SettingsOptions.MouseSensitivity);
		InputHandler.instance.SetMouseSensitivity(sensitivityMult);

		// workaround to fix a bug with rewired
		if(ReInput.userDataStore != null)
		{
			ReInput.userDataStore.Save();
		}
	}
	
	private void OnControllerSensitivityChanged()
    {
        float sensitivityMult = GetFloatSettingValue(SettingsOptions.ControllerSensitivity);
		InputHandler.instance.SetControllerSensitivity(sensitivityMult);

		// workaround to fix a bug with rewired
		if(ReInput.userDataStore != null)
		{
			ReInput.userDataStore.Save();
		}
	}

	private void OnScreenShakeChanged()
	{
		screenShakeIntensity = GetFloatSettingValue(SettingsOptions.Screen_Shake);
	}

	/// <summary>
	/// The stored float is rounded to a whole degree, and an existing player camera is told to
	/// recompute its FOV.
	/// </summary>
	private void OnFOVChanged()
	{
		fov = RoundToInt(GetFloatSettingValue(SettingsOptions.Fov));
        if (Player.instance != null)
        {
            Player.instance.camController.RefreshFov();
        }
    }

    private void OnFirstPersonFOVChanged()
    {
		firstPersonFov = RoundToInt(GetFloatSettingValue(SettingsOptions.FirstPersonFov));
		if (Player.instance != null)
		{
			Player.instance.camController.RefreshFov();
		}
	}

	/// <summary>
	/// Flips the static flag on each run instead of reading PlayerPrefs. When the flag then differs
	/// from the HUD's visibility, the HUD is toggled and the pause menu with its submenu is closed.
	/// </summary>
	private void OnHudOptionChanged()
	{
		hudEnabled = !hudEnabled;

		UIManager ui = UIManager.instance;
		if (ui != null)
		{
			if (ui.hud != null && ui.pauseMenu != null)
			{
				// HUD is listed in pause menu settings
				if(hudEnabled != ui.hud.isVisible)
				{
					ui.hud.ToggleHUD(hudEnabled);
					ui.pauseMenu.CloseSubMenu();
					ui.pauseMenu.Close();
				}
			}
		}
	}

	private void OnShadowSettingChanged()
	{
	}

	/// <summary>
	/// Switches a global shader keyword. Unless a preset is being applied, the preset is then
	/// stored as Custom, the last preset option.
	/// </summary>
	private void OnTerrainDetilingSettingChanged()
	{
		if (GetBoolSettingValue(SettingsOptions.TerrainDetiling))
		{
			Shader.EnableKeyword("_STOCHASTIC");
		}
		else
		{
			Shader.DisableKeyword("_STOCHASTIC");
		}

		// OnDropdownChanged stores Custom and runs the preset handler, which returns early for
		// Custom, so the manual choice is kept.
		if (!changingGraphicsPreset)
		{
			OnDropdownChanged(SettingsOptions.GraphicsPreset, graphicsPresetOptions[graphicsPresetOptions.Count - 1]);
		}
	}

	/// <summary>
	/// The keyword is inverted relative to the setting: turning the setting on disables
	/// "_DISABLE_CORE_MOTION".
	/// </summary>
	private void OnCoreMotionSettingsChanged()
    {
		if (GetBoolSettingValue(SettingsOptions.CoreMotion))
		{
			Shader.DisableKeyword("_DISABLE_CORE_MOTION");
		}
		else
		{
			Shader.EnableKeyword("_DISABLE_CORE_MOTION");
		}

		if (!changingGraphicsPreset)
		{
			OnDropdownChanged(SettingsOptions.GraphicsPreset, graphicsPresetOptions[graphicsPresetOptions.Count - 1]);
		}
	}

	/// <summary>
	/// A toggle value of 1 enables Unity's anisotropic filtering, and 0 disables it.
	/// </summary>
	private void OnAnisotropicTextureSettingChanged()
	{
		QualitySettings.anisotropicFiltering = GetBoolSettingValue(SettingsOptions.AnisotropicTextures) ? AnisotropicFiltering.Enable : AnisotropicFiltering.Disable;
		if (!changingGraphicsPreset)
		{
			OnDropdownChanged(SettingsOptions.GraphicsPreset, graphicsPresetOptions[graphicsPresetOptions.Count - 1]);
		}
	}

	/// <summary>
	/// Older numeric values and an empty value are replaced by the default, Single Buffer, and
	/// stored. The label is written before the label-only check, while the swap-interval change and
	/// the limiter rebuild happen only on a real change.
	/// </summary>
	private void OnVsyncSettingChanged()
	{
		string option = GetStringSettingValue(SettingsOptions.VSync);

		// if it's not one of the named options then use the default
		if (option == "0" || option == "1" || string.IsNullOrEmpty(option))
		{
			option = SettingsDefaults[(int)SettingsOptions.VSync];
			PlayerPrefs.SetString(SettingsOptionsKeys[(int)SettingsOptions.VSync], option);
		}

		TextMeshProUGUI label = settingsLookup[SettingsOptions.VSync].UI.label;
		if (label != null)
		{
			SetLocFormatString(label, vsyncFormatString, LocsUtility.TranslateString(option));
		}

		if (onlyUpdateLocalization)
		{
			return;
		}

		// The stored text is mapped to Unity's vSyncCount: Off gives 0, Single Buffer gives 1, and
		// Double Buffer gives 2.
		QualitySettings.vSyncCount = vsyncOptionToValueMapping[option];

		// update the framerate display list too, since double buffered vsync on + fullscreen don't mix
		InitFrameRateOptions();
	}

    /// <summary>
    /// Beyond the label, this handler only marks the preset as Custom. It sets no engine value
    /// itself.
    /// </summary>
    private void OnImageEnhancementSettingChanged()
    {
		string option = GetStringSettingValue(SettingsOptions.ImageEnhancement);

		TextMeshProUGUI label = settingsLookup[SettingsOptions.ImageEnhancement].UI.label;
		if (label != null)
		{
			SetLocFormatString(label, imageEnhancementFormatString, LocsUtility.TranslateString(option));
		}

		if (onlyUpdateLocalization)
		{
			return;
		}

		if (!changingGraphicsPreset)
		{
			OnDropdownChanged(SettingsOptions.GraphicsPreset, graphicsPresetOptions[graphicsPresetOptions.Count - 1]);
		}
	}

	/// <summary>
	/// After a mode change, the display's current resolution is snapped to a supported one and
	/// applied in the newly stored mode.
	/// </summary>
	private void OnFullscreenSettingChanged()
	{
		string option = GetStringSettingValue(SettingsOptions.Fullscreen);

		TextMeshProUGUI label = settingsLookup[SettingsOptions.Fullscreen].UI.label;
		if (label != null)
		{
			SetLocFormatString(label, fullscreenFormatString, LocsUtility.TranslateString(option));
		}

		if (onlyUpdateLocalization)
		{
			return;
		}

		int newWidth = Screen.currentResolution.width;
		int newHeight = Screen.currentResolution.height;
		ValidateResolution(ref newWidth, ref newHeight);

		SetResolution(newWidth, newHeight, GetCurrentFullScreenSetting());
	}

	public void OnFramerateLimiterSettingChanged()
	{
		string option = GetStringSettingValue(SettingsOptions.FramerateLimiter);

		string translation = option;
		// Numeric limits such as "144" are shown as they are. Only the special labels go through
		// translation.
		if (!int.TryParse(option, out int nonTranslateable))
		{
			translation = LocsUtility.TranslateString(option);
		}

		TextMeshProUGUI label = settingsLookup[SettingsOptions.FramerateLimiter].UI.label;
		if (label != null)
		{
			SetLocFormatString(label, frameRateLimiterFormatString, translation);
		}

		if (onlyUpdateLocalization)
		{
			return;
		}

		// re-apply current resolution with new frame rate
		int newWidth = Screen.currentResolution.width;
		int newHeight = Screen.currentResolution.height;
		// Re-applies the display's current resolution so the new frame-rate limit takes effect.
		SetResolution(newWidth, newHeight, GetCurrentFullScreenSetting());
	}

	/// <summary>
	/// Older values "0" and "1" are replaced by the default. Only the label is refreshed before
	/// that replacement.
	/// </summary>
	private void OnTextureQualitySettingChanged()
	{
		string textureQualityString = GetStringSettingValue(SettingsOptions.TextureQuality);

		TextMeshProUGUI label = settingsLookup[SettingsOptions.TextureQuality].UI.label;
		if (label != null)
		{
			SetLocFormatString(label, textureQualityFormatString, LocsUtility.TranslateString(textureQualityString));
		}

		if (onlyUpdateLocalization)
		{
			return;
		}

		if (textureQualityString == "0" || textureQualityString == "1")
		{
			textureQualityString = SettingsDefaults[(int)SettingsOptions.TextureQuality];
			PlayerPrefs.SetString(SettingsOptionsKeys[(int)SettingsOptions.TextureQuality], textureQualityString);
		}

		// While a change is still pending, no second coroutine starts and the pending coroutine
		// applies the value it was given.
		if (!changingHighResTextureSettings) StartCoroutine(SetTextureQualitySetting(textureQualityOptionToValueMapping[textureQualityString]));

		if (!changingGraphicsPreset)
		{
			OnDropdownChanged(SettingsOptions.GraphicsPreset, graphicsPresetOptions[graphicsPresetOptions.Count - 1]);
		}
	}

	/// <summary>
	/// Waits one frame before changing the global mipmap limit. The flag is cleared only at the
	/// end, which is why NotifyVoxelandIsRebuilding restarts it after stopping coroutines.
	/// </summary>
	private IEnumerator SetTextureQualitySetting(int setting)
	{
		changingHighResTextureSettings = true;
		yield return null;
		// The limit drops that many top mip levels. Max gives 0 for full resolution, and Medium
		// gives 2, which is a quarter of the width and height.
		QualitySettings.globalTextureMipmapLimit = setting;

		changingHighResTextureSettings = false;
	}

	/// <summary>
	/// Terrain texture quality is not applied by this handler. It updates the label and marks the
	/// preset as Custom.
	/// </summary>
	private void OnTerrainTextureQualitySettingChanged()
	{
		string textureQualityString = GetStringSettingValue(SettingsOptions.TerrainTextureQuality);

		TextMeshProUGUI label = settingsLookup[SettingsOptions.TerrainTextureQuality].UI.label;
		if (label != null)
		{
			SetLocFormatString(label, terrainTextureQualityFormatString, LocsUtility.TranslateString(textureQualityString));
		}

		if (onlyUpdateLocalization)
		{
			return;
		}

		if (!changingGraphicsPreset)
		{
			OnDropdownChanged(SettingsOptions.GraphicsPreset, graphicsPresetOptions[graphicsPresetOptions.Count - 1]);
		}
	}

	private void OnLightQualitySettingsChanged()
	{
		string lightQualityString = GetStringSettingValue(SettingsOptions.LightQuality);

		TextMeshProUGUI label = settingsLookup[SettingsOptions.LightQuality].UI.label;
		if (label != null)
		{
			SetLocFormatString(label, lightQualityFormatString, LocsUtility.TranslateString(lightQualityString));
		}

		if (onlyUpdateLocalization)
		{
			return;
		}

		// The per-pixel light count follows lightOptionToValueMapping: Max gives 1, High 2, Medium
		// 4 and Low 8.
		QualitySettings.pixelLightCount = lightOptionToValueMapping[lightQualityString];
		// Prop-light culling is enabled only when the Low option is selected.
		UL_Renderer.cullPropLights = lightQualityString == lightQualityOptions[3];

		if (!changingGraphicsPreset)
		{
			OnDropdownChanged(SettingsOptions.GraphicsPreset, graphicsPresetOptions[graphicsPresetOptions.Count - 1]);
		}
	}

	/// <summary>
	/// Like terrain texture quality, this handler sets only the label and the Custom preset marker.
	/// </summary>
	private void OnVoxelMeshQualitySettingsChanged()
    {
		string voxelQualityString = GetStringSettingValue(SettingsOptions.VoxelMeshQuality);

		TextMeshProUGUI label = settingsLookup[SettingsOptions.VoxelMeshQuality].UI.label;
		if (label != null)
		{
			SetLocFormatString(label, voxelMeshQualityFormatString, LocsUtility.TranslateString(voxelQualityString));
		}

		if (onlyUpdateLocalization)
		{
			return;
		}

		if (!changingGraphicsPreset)
		{
			OnDropdownChanged(SettingsOptions.GraphicsPreset, graphicsPresetOptions[graphicsPresetOptions.Count - 1]);
		}

	}

	/// <summary>
	/// This option has no label to refresh. Outside label-only mode, a change only marks the preset
	/// as Custom.
	/// </summary>
	private void OnAntialiasingSettingsChanged()
	{
		if (onlyUpdateLocalization)
		{
			return;
		}

		if (!changingGraphicsPreset)
		{
			OnDropdownChanged(SettingsOptions.GraphicsPreset, graphicsPresetOptions[graphicsPresetOptions.Count - 1]);
		}
	}

	/// <summary>
	/// Unparseable text is ignored entirely, so neither the label nor the display changes.
	/// </summary>
	private void OnResolutionChanged()
	{
		string resolutionString = GetStringSettingValue(SettingsOptions.Resolutions);

		int width, height;
		if (GetResolutionFromString(resolutionString, out width, out height))
		{
			TextMeshProUGUI label = settingsLookup[SettingsOptions.Resolutions].UI.label;
			if (label != null)
			{
				SetLocFormatString(label, resolutionFormatString, width, height);
			}

			if (onlyUpdateLocalization)
			{
				return;
			}

			// Stores the size in the canonical "WxH" form again and applies it in the stored
			// fullscreen mode.
			SetResolution(width, height);
		}
	}

	/// <summary>
	/// Applies the language before writing the label, so that TranslateString already uses the new
	/// language. RefreshLocsText then redraws every other label.
	/// </summary>
	private void OnLanguageChanged()
	{
		string language = GetStringSettingValue(SettingsOptions.Language);
		SetLanguage(language);

		TextMeshProUGUI label = settingsLookup[SettingsOptions.Language].UI.label;
		if (label != null)
		{
			SetLocFormatString(label, languageFormatString, LocsUtility.TranslateString(language));
		}
		RefreshLocsText();
	}

	/// <summary>
	/// For any preset except Custom, this writes each mapped option through its widget. Toggles are
	/// set on for positive values, and dropdowns are set to the option text at the mapped index.
	/// Every key in the preset must be configured in the lookup, and the stored preset must be a
	/// key of presetSettingMappings.
	/// </summary>
	private void OnGraphicsPresetChanged()
	{
		string graphicsPreset = GetStringSettingValue(SettingsOptions.GraphicsPreset);

		TextMeshProUGUI gpLabel = settingsLookup[SettingsOptions.GraphicsPreset].UI.label;
		if (gpLabel != null)
		{
			SetLocFormatString(gpLabel, graphicsPresetFormatString, LocsUtility.TranslateString(graphicsPreset));
		}

		if (onlyUpdateLocalization)
		{
			return;
		}
		// Choosing Custom changes nothing else, which is how handlers mark manual edits without
		// resetting them.
		if (graphicsPreset == graphicsPresetOptions[graphicsPresetOptions.Count - 1])
		{
			return;
		}

		// Raised during the loop, so any handlers reached through the widget setters do not store
		// Custom over the preset being applied.
		changingGraphicsPreset = true;
		foreach (KeyValuePair<SettingsOptions, int> kvp in presetSettingMappings[graphicsPreset])
		{
			GameSettingUI ui = settingsLookup[kvp.Key].UI;
			if (ui.settingType == GameSettingUI.SettingType.Toggle)
			{
				ui.toggle.Set(kvp.Value > 0);
			}
			else if (ui.settingType == GameSettingUI.SettingType.Dropdown)
			{
				// Only the four options in presetSettingOptionMappings can be dropdowns here.
				// Example: Medium's ImageEnhancement value 2 selects "Off".
				List<string> options = presetSettingOptionMappings[kvp.Key];
				ui.dropdown.Set(options[kvp.Value]);
			}
		}
		changingGraphicsPreset = false;
	}

	private void OnScreenSizeXChanged()
	{
		screenSizeX = GetFloatSettingValue(SettingsOptions.ScreenSizeX);
	}
	
	private void OnScreenSizeYChanged()
	{
		screenSizeY = GetFloatSettingValue(SettingsOptions.ScreenSizeY);
	}

	/// <summary>
	/// Fits a rect to the stored screen size. HUD elements are inset on both axes, while other
	/// elements are inset horizontally and scaled by the Y size. Example: a Y size of 0.8 gives a
	/// non-HUD rect full-height anchors and a scale of 0.8.
	/// </summary>
	public static void AdjustRectForScreenSize(RectTransform rectXfm, bool isHudElement = false)
	{
		Vector2 anchorMin = Vector2.zero;
		Vector2 anchorMax = Vector2.one;

		// Sizes outside 0.3 to 1 are reset to 1 in the static fields, so later calls see the
		// corrected value.
		if (screenSizeX > 1f || screenSizeX < .3f)
		{
			screenSizeX = 1f;
		}
		if (screenSizeY > 1f || screenSizeY < .3f)
		{
			screenSizeY = 1f;
		}

		// The rect is inset equally from both sides. Size 0.9 gives anchors from 0.05 to 0.95.
		// Non-HUD rects shrink by scale instead of by vertical anchors.
		anchorMin.x = (1f - screenSizeX) / 2f;
		anchorMax.x = 1f - anchorMin.x;

		if (isHudElement)
		{
			anchorMin.y = (1f - screenSizeY) / 2f;
			anchorMax.y = 1f - anchorMin.y;
		}

		rectXfm.anchorMin = anchorMin;
		rectXfm.anchorMax = anchorMax;
		if (!isHudElement)
		{
			rectXfm.localScale = Vector3.one * screenSizeY;
		}
		// A zero position and size delta make the rect exactly fill its anchor box.
		rectXfm.anchoredPosition = Vector2.zero;
		rectXfm.sizeDelta = Vector2.zero;
	}

	/// <summary>
	/// When Controller is chosen but no controller is connected, Autodetect is applied while the
	/// stored text stays unchanged. The three options map by position to Autodetect, MKB and
	/// Controller.
	/// </summary>
	private void OnInputModeChanged()
	{
		string inputMode = GetStringSettingValue(SettingsOptions.InputMode);

		TextMeshProUGUI label = settingsLookup[SettingsOptions.InputMode].UI.label;
		if (label != null)
		{
			SetLocFormatString(label, inputModeFormatString, LocsUtility.TranslateString(inputMode));
		}

		if (onlyUpdateLocalization)
		{
			return;
		}

		if(inputMode == inputModeOptions[2] && !InputHandler.instance.IsControllerConnected())
		{
			inputMode = inputModeOptions[0];
		}

		if (inputMode == inputModeOptions[0])
		{
			InputHandler.instance.SetInputDetectMode(InputHandler.InputDetectMode.Autodetect);
		}
		else if(inputMode == inputModeOptions[1])
		{
			InputHandler.instance.SetInputDetectMode(InputHandler.InputDetectMode.MKB);
		}
		else if(inputMode == inputModeOptions[2])
		{
			InputHandler.instance.SetInputDetectMode(InputHandler.InputDetectMode.Controller);
		}
	}

	private void OnSmartSnapOptionChanged()
	{
		smartSnapEnabled = GetBoolSettingValue(SettingsOptions.SmartSnapEnabled);
	}

	private void OnBeltRideOptionChanged()
	{
		beltRidingEnabled = GetBoolSettingValue(SettingsOptions.BeltRidingEnabled);
	}

	/// <summary>
	/// An equality comparer for the settings enum. It compares values directly and hashes by the
	/// enum's integer value.
	/// </summary>
	public struct EnumComparerSettingsOption : IEqualityComparer<SettingsOptions>
	{
		public bool Equals(SettingsOptions x, SettingsOptions y)
		{
			return x == y;
		}

		public int GetHashCode(SettingsOptions obj)
		{
			return (int)obj;
		}
	}

	///// string options /////

	private static readonly string[] SettingsOptionsKeys = new string[]
	{
		"SettingsYInversion",
		"SettingsIsFullscreen",
		"SettingsResolutionString",
		"SettingsMasterVolume",
		"SettingsMusicVolume",
		"SettingsAllSfxVolume",
		"SettingsVOVolume",
		"SettingsMouseSensitivity",
		"SettingsControllerSensitivity",
		"ScreenShakeIntensity",
		SettingsMenu.UNUSED, // Was shadow options
		"SettingsTextureQuality",
		"SettingsAnisotropicTextures",
		"SettingsVSync",
		"SettingsTerrainDetiling",
		"SettingsBloom",
		"SettingsSprintBehavior",
		"SettingsAutosave",
		"SettingsLanguage",
		"",
		"SettingsGamma",
		SettingsMenu.UNUSED, // Was diffusion profiles
		"SettingsGraphicsPreset",
		"SettingsDynamicResolution",
		"SettingsTerrainTextureQuality",
		"SettingsAmbientOcclusion",
		"SettingsImageEnhancement",
		SettingsMenu.UNUSED,
		"SettingsLightQuality",
		"SettingsFOV",
		"SettingsFirstPersonFOV",
		SettingsMenu.UNUSED,
		"SettingsVoxelMeshQuality",
		"SettingsPlayerNames",
		"ScreenSizeX",
		"ScreenSizeY",
		"SettingsResolutionScale",
		"SettingsMachineSfxVolume",
		"SettingsAmbienceVolume",
		"SettingsMPMode",
		"SettingsInputMode",
		"SettingsAntiAliasing",
		"SettingsCoreMotion",
		"SettingsMusicFrequency",
		"SettingsUISfxVolume",
		"SettingsToolSfxVolume",
		"SettingsPlayerSfxVolume",
		"SettingsSmartSnapMode",
		"BeltRiding",
		"FrameRateLimiter",
		"LookinputSmoothing",
		"SettingsMultiPlaceEnabled",
		"SettingsBeltAutoSplittingEnabled",
		"SettingsDisableTutorialUI",
		UNUSED
	};
	/// <summary>
	/// SettingsOptionsKeys above and SettingsDefaults below are both indexed by
	/// (int)SettingsOptions, so each position must match the enum's order. Every dropdown's stored
	/// value is the option text itself, which also serves as its translation key. Renaming an entry
	/// makes stored values miss the lookup tables that index by that text.
	/// </summary>
	public static readonly List<string> textureQualityOptions = new List<string> { "Max", "High", "Medium", "Low" };
	public static readonly List<string> vsyncOptions = new List<string> { "Off", "Single Buffer", "Double Buffer" };
	/// <summary>
	/// GetCurrentFullScreenSetting and LoadAndInitSettings address these entries by position, so
	/// their order is fixed.
	/// </summary>
	public static readonly List<string> fullscreenOptions = new List<string> { "Windowed", "Borderless Windowed Fullscreen", "Exclusive Fullscreen" };
	/// <summary>
	/// The last entry, Custom, is what individual quality handlers store. The other entries must be
	/// keys of presetSettingMappings.
	/// </summary>
	public static readonly List<string> graphicsPresetOptions = new List<string> { "Max", "High", "Medium", "Low", "Custom" };
	
	public static readonly List<string> terrainTextureQualityOptions = new List<string> { "Max", "High", "Medium", "Low" };
	public static readonly List<string> imageEnhancementOptions = new List<string> { "Max", "Performant", "Off" };
	public static readonly List<string> lightQualityOptions = new List<string> { "Max", "High", "Medium", "Low" };
	public static readonly List<string> voxelMeshQualityOptions = new List<string> { "High", "Low" };
	/// <summary>
	/// OnInputModeChanged and InitSettingsUI refer to these entries as 0, 1 and 2.
	/// </summary>
	public static readonly List<string> inputModeOptions = new List<string> { "Autodetect", "Mouse & Keyboard", "Controller" };
	/// <summary>
	/// The position of each entry is cast to LobbyType, so this order must follow that enum.
	/// </summary>
	public static readonly List<string> mpModeOptions = new List<string> { "Private", "Invite Only", "Open To Friends" };
	/// <summary>
	/// Both labels are compared by text in the limiter and resolution code, and any other limiter
	/// text is parsed as an integer.
	/// </summary>
	public static string FR_UNLIMITED = "Unlimited";
	public static string FR_DEFAULT = "Monitor Default";

	/// <summary>
	/// The values each preset applies. A toggle entry is 0 or 1, and a dropdown entry is an index
	/// into the option list named in presetSettingOptionMappings. Example: High sets TextureQuality
	/// to 1, which is "High".
	/// </summary>
	private static readonly Dictionary<string, Dictionary<SettingsOptions, int>> presetSettingMappings = new Dictionary<string, Dictionary<SettingsOptions, int>>
	{
		{
			"Max",
			new Dictionary<SettingsOptions, int>
			{
				{SettingsOptions.TextureQuality, 0 },
				{SettingsOptions.AnisotropicTextures, 1 },
				{SettingsOptions.TerrainDetiling, 1 },
				{SettingsOptions.DynamicResolution, 0 },
				{SettingsOptions.TerrainTextureQuality, 0 },
				{SettingsOptions.AmbientOcclusion, 1 },
				{SettingsOptions.ImageEnhancement, 0 },
				{SettingsOptions.LightQuality, 0 },
				{SettingsOptions.Antialiasing, 1 },
				{SettingsOptions.CoreMotion, 1 },
			}
		},
		{
			"High",
			new Dictionary<SettingsOptions, int>
			{
				{SettingsOptions.TextureQuality, 1 },
				{SettingsOptions.AnisotropicTextures, 1 },
				{SettingsOptions.TerrainDetiling, 0 },
				{SettingsOptions.DynamicResolution, 1 },
				{SettingsOptions.TerrainTextureQuality, 1 },
				{SettingsOptions.AmbientOcclusion, 1 },
				{SettingsOptions.ImageEnhancement, 1 },
				{SettingsOptions.LightQuality, 1 },
				{SettingsOptions.Antialiasing, 1 },
				{SettingsOptions.CoreMotion, 1 },
			}
		},
		{
			"Medium",
			new Dictionary<SettingsOptions, int>
			{
				{SettingsOptions.TextureQuality, 2 },
				{SettingsOptions.AnisotropicTextures, 0 },
				{SettingsOptions.TerrainDetiling, 0 },
				{SettingsOptions.DynamicResolution, 1 },
				{SettingsOptions.TerrainTextureQuality, 2 },
				{SettingsOptions.AmbientOcclusion, 0 },
				{SettingsOptions.ImageEnhancement, 2 },
				{SettingsOptions.LightQuality, 2 },
				{SettingsOptions.Antialiasing, 0 },
				{SettingsOptions.CoreMotion, 0 },
			}
		},
		{
			"Low",
			new Dictionary<SettingsOptions, int>
			{
				{SettingsOptions.TextureQuality, 3 },
				{SettingsOptions.AnisotropicTextures, 0 },
				{SettingsOptions.TerrainDetiling, 0 },
				{SettingsOptions.DynamicResolution, 1 },
				{SettingsOptions.TerrainTextureQuality, 3 },
				{SettingsOptions.AmbientOcclusion, 0 },
				{SettingsOptions.ImageEnhancement, 2 },
				{SettingsOptions.LightQuality, 3 },
				{SettingsOptions.Antialiasing, 0 },
				{SettingsOptions.CoreMotion, 0 },
			}
		},
	};

	/// <summary>
	/// Tells OnGraphicsPresetChanged which option list turns a preset index into dropdown text.
	/// </summary>
	private static Dictionary<SettingsOptions, List<string>> presetSettingOptionMappings = new Dictionary<SettingsOptions, List<string>>
	{
		{ SettingsOptions.TextureQuality, textureQualityOptions },
		{ SettingsOptions.TerrainTextureQuality, terrainTextureQualityOptions },
		{ SettingsOptions.ImageEnhancement, imageEnhancementOptions },
		{ SettingsOptions.LightQuality, lightQualityOptions }
	};

	///// settings defaults /////

	private static readonly string[] SettingsDefaults = new string[]
	{
		"0", // YInversion
		fullscreenOptions[2], // isFullscreen
		UNUSED, // handled outside of this system
		"1.0", // MasterVolume
		"1.0", // MusicVolume
		"1.0", // AllSfxVolume
		"1.0", // VoVolume
		"0.5", // Mouse sensitivity
		"0.5", // Controller sensitivity
		"1.0", // Screen Shake Intensity
		UNUSED, // Was shadow options
		textureQualityOptions[0], // Texture Quality
		"1", // Anisotropic Textures
		vsyncOptions[1], // VSync
		"1", // Terrain Detiling
		"1", // Bloom
		"1", // Sprinting Behavior
		"1", // Autosave
		"English", // Language
		"1", // not used
		"1.0", // Gamma
		UNUSED, // DIffusion profiles
		graphicsPresetOptions[0], // graphicsPreset
		"1", // Dynamic Resolution
		terrainTextureQualityOptions[0], // terrain texture quality
		"1", // ambient occlusion
		imageEnhancementOptions[0], // Image enhancement
		UNUSED, // no longer used basisAlignedShadowTransformQ
		lightQualityOptions[0], // Light quality
		"67.0", // FOV
		"50.0", // FPS FOV
		UNUSED, // no longer used nonBasisAlignedAtlasInfoQ
		voxelMeshQualityOptions[0], // Voxel mesh quality
		"1", // Show player names
		"1.0", // Screen Size X
		"1.0", // Screen Size Y
		"1.0", // Resolution Scale
		"1.0", // Machine SFX Volume
		"1.0", // Ambience Volume
		mpModeOptions[2], // mpMode
		inputModeOptions[0], // input mode
		"1", // Anti-aliasing
		"1", // Core motion
		"60.0", // music frequency
		"1.0", // UI sfx
		"1.0", // tool sfx
		"1.0", // player sfx
		"1", // Smart snap
		"1", // Belt riding
		FR_UNLIMITED,
		"1", // Look input smoothing
		"1", // multiplace value
		"1", // Auto splitting value
		"0", // disable tutorial ui
		UNUSED // sizeZ
	};

	/// <summary>
	/// Flipped by OnHudOptionChanged instead of being read from PlayerPrefs.
	/// </summary>
	public static bool hudEnabled = true;
	/// <summary>
	/// Resolved by path in Start. The volume handlers depend on them, so these handlers must not
	/// run before Start fetches them.
	/// </summary>
	private FMOD.Studio.VCA masterVca;
	private FMOD.Studio.VCA musicVca;
	private FMOD.Studio.VCA voMasterVca;
	private FMOD.Studio.VCA ambienceVca;
	private FMOD.Studio.VCA allSfxVca;
    private FMOD.Studio.VCA uiSfxVca;
    private FMOD.Studio.VCA machineSfxVca;
    private FMOD.Studio.VCA toolSfxVca;
    private FMOD.Studio.VCA playerSfxVca;
    /// <summary>
    /// Static mirrors of settings, kept current by the matching handlers. Their initial values hold
    /// only until Start registers those handlers.
    /// </summary>
    public static bool autoSaveEnabled = false;
	public static bool sprintModeToggle = false;
	public static bool lookinputSmoothingToggle = false;
	public static bool multiPlaceToggle = true;
	public static bool autoSplitterToggle = true;
	public static bool disableTutorialUI = false;
	public static float screenShakeIntensity = 0f;
	/// <summary>
	/// These match the stored defaults of 67.0 and 50.0, so other code sees the same FOVs before
	/// the first handler runs.
	/// </summary>
	public static int fov = 67;
	public static int firstPersonFov = 50;
	/// <summary>
	/// Written by the screen-size handlers and clamped by AdjustRectForScreenSize.
	/// LoadAndInitSettings also reads X in its sanity check.
	/// </summary>
	public static float screenSizeX = 1;
	public static float screenSizeY = 1;
	public static bool smartSnapEnabled;
	public static bool beltRidingEnabled;

	/// <summary>
	/// Maps stored VSync text to QualitySettings.vSyncCount. InitFrameRateOptions treats a result
	/// of 0 as VSync being off.
	/// </summary>
	private static readonly Dictionary<string, int> vsyncOptionToValueMapping = new Dictionary<string, int>()
	{
		{ vsyncOptions[0], 0 }, // do not sync
		{ vsyncOptions[1], 1}, // sync every vblank
		{ vsyncOptions[2], 2}, // sync every second vblank
	};
	/// <summary>
	/// Maps texture quality text to the number of mip levels dropped: 0 keeps full resolution, and
	/// each step halves the width and height.
	/// </summary>
	private static readonly Dictionary<string, int> textureQualityOptionToValueMapping = new Dictionary<string, int>()
	{
		{ textureQualityOptions[0], 0 },
		{ textureQualityOptions[1], 1 },
		{ textureQualityOptions[2], 2 },
		{ textureQualityOptions[3], 3 },
	};
	/// <summary>
	/// Maps light quality text to QualitySettings.pixelLightCount.
	/// </summary>
	private static readonly Dictionary<string, int> lightOptionToValueMapping = new Dictionary<string, int>()
	{
		{ lightQualityOptions[0], 1 },
		{ lightQualityOptions[1], 2 },
		{ lightQualityOptions[2], 4 },
		{ lightQualityOptions[3], 8 },
	};

	// Must increment this when updating what setting defaults are to force players to have the correct default settings
	private const int CURRENT_VERSION = 1;
	/// <summary>
	/// Holds the version written after a reset. LoadAndInitSettings compares it with
	/// CURRENT_VERSION.
	/// </summary>
	private const string SettingsVersionNumberKey = "SettingsVersionNumber";
	private const int DONT_SYNC = 0;
	private const int EVERY_V_BLANK = 1;
	/// <summary>
	/// Records whether the remapper was waiting for input on the previous frame. Update reads it
	/// before refreshing it.
	/// </summary>
	private bool _isControlMappingSubMenuOpen;

	/// <summary>
	/// Returns the static instance, which stays null until Awake has run.
	/// </summary>
	public static SettingsMenu Instance()
	{
		return instance;
	}
}
