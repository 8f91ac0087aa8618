/*
 * Keeps the bloom and ambient occlusion effects of one post-processing volume in step with the
 * boolean settings of the same names. Start applies the current values once and then registers
 * both handlers with SettingsMenu, so later changes are applied as they happen. OnDestroy removes
 * the same handlers so the menu stops calling into this component once it is gone.
 */
using UnityEngine.Rendering.PostProcessing;
using UnityEngine;

public class PostProcessingSettings : MonoBehaviour
{
	private void Start()
	{
		OnBloomChanged();
		OnAmbientOcclusionChanged(); 
		
		SettingsMenu.RegisterCallbackOnSettingChanged(SettingsOptions.Bloom, OnBloomChanged); 
		SettingsMenu.RegisterCallbackOnSettingChanged(SettingsOptions.AmbientOcclusion, OnAmbientOcclusionChanged); 
	}

	private void OnDestroy()
	{
		SettingsMenu.UnregisterCallbackOnSettingChanged(SettingsOptions.Bloom, OnBloomChanged); 
		SettingsMenu.UnregisterCallbackOnSettingChanged(SettingsOptions.AmbientOcclusion, OnAmbientOcclusionChanged); 
	}

	[SerializeField]
	private PostProcessVolume postProcessingVolume;

	private void OnBloomChanged()
	{
		// If the profile has no Bloom entry, TryGetSettings returns false and the setting change
		// has no effect.
		if (postProcessingVolume.profile.TryGetSettings<Bloom>(out var outSettings))
		{
			outSettings.active = SettingsMenu.GetBoolSettingValue(SettingsOptions.Bloom); 
		}
	}

	private void OnAmbientOcclusionChanged() 
	{
		if (postProcessingVolume.profile.TryGetSettings<AmbientOcclusion>(out var outSettings2))
		{
			outSettings2.active = SettingsMenu.GetBoolSettingValue(SettingsOptions.AmbientOcclusion); 
		}
	}
}
