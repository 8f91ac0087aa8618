/*
 * Pushes graphics options from SettingsMenu onto the rendering components of this camera and of
 * the player arms object. Start caches the Camera, Beautify and PostProcessLayer on this
 * GameObject, plus the arms' PostProcessLayer, so playerCameraArms must be assigned. It then
 * registers one handler for each of five settings, and OnDestroy unregisters that same set. Each
 * handler takes no arguments and reads the current value from SettingsMenu itself, so it can run
 * at any time after Start.
 */
using UnityEngine;
using BeautifyEffect;
using UnityEngine.Rendering.PostProcessing;

public class CameraSettingsUpdater : MonoBehaviour
{
    private Camera cam;
    private Beautify beautify;
    private PostProcessLayer ppl;
    private PostProcessLayer armPpl;

    public GameObject playerCameraArms;

    void Start()
    {
        cam = GetComponent<Camera>();
        beautify = GetComponent<Beautify>();
        ppl = GetComponent<PostProcessLayer>();
        armPpl = playerCameraArms.GetComponent<PostProcessLayer>();

        // callbacks setup
        SettingsMenu.RegisterCallbackOnSettingChanged( SettingsOptions.Bloom, OnBloomChanged );
        SettingsMenu.RegisterCallbackOnSettingChanged( SettingsOptions.DynamicResolution, OnDynamicResolutionChanged );
        SettingsMenu.RegisterCallbackOnSettingChanged( SettingsOptions.ImageEnhancement, OnImageEnhancementSettingChanged );
        SettingsMenu.RegisterCallbackOnSettingChanged( SettingsOptions.GammaSlider, OnGammaSettingChanged );
        SettingsMenu.RegisterCallbackOnSettingChanged( SettingsOptions.Antialiasing, OnAntialiasingSettingsChanged );
    }

    private void OnDestroy()
    {
        SettingsMenu.UnregisterCallbackOnSettingChanged( SettingsOptions.Bloom, OnBloomChanged );
        SettingsMenu.UnregisterCallbackOnSettingChanged( SettingsOptions.DynamicResolution, OnDynamicResolutionChanged );
        SettingsMenu.UnregisterCallbackOnSettingChanged( SettingsOptions.ImageEnhancement, OnImageEnhancementSettingChanged );
        SettingsMenu.UnregisterCallbackOnSettingChanged( SettingsOptions.GammaSlider, OnGammaSettingChanged );
        SettingsMenu.UnregisterCallbackOnSettingChanged( SettingsOptions.Antialiasing, OnAntialiasingSettingsChanged );
    }

    private void OnBloomChanged()
    {
        bool isOn = SettingsMenu.GetBoolSettingValue( SettingsOptions.Bloom );
        // Bloom and anamorphic flares share the single Bloom switch, so both turn on or off
        // together.
        beautify.bloom = isOn;
        beautify.anamorphicFlares = isOn;
    }

    private void OnDynamicResolutionChanged()
    {
        // Whatever the DynamicResolution setting holds, this camera ends up with dynamic
        // resolution disabled.
        cam.allowDynamicResolution = false;
    }

    public void OnImageEnhancementSettingChanged()
    {
        string selection = SettingsMenu.GetStringSettingValue( SettingsOptions.ImageEnhancement );
        // The selection is matched by position in imageEnhancementOptions; a string that equals
        // none of the first three entries leaves Beautify untouched.
        if( selection == SettingsMenu.imageEnhancementOptions[ 0 ] ) // high
        {
            beautify.enabled = true;
            beautify.quality = BEAUTIFY_QUALITY.BestQuality;
        }
        else if( selection == SettingsMenu.imageEnhancementOptions[ 1 ] ) // low
        {
            beautify.enabled = true;
            beautify.quality = BEAUTIFY_QUALITY.Basic;
        }
        else if( selection == SettingsMenu.imageEnhancementOptions[ 2 ] ) // off
        {
            beautify.enabled = false;
        }
    }

    public void OnGammaSettingChanged()
    {
        float value = SettingsMenu.GetFloatSettingValue( SettingsOptions.GammaSlider );
        // The slider value is copied to Beautify brightness as is, with no scaling.
        beautify.brightness = value;
    }

    public void OnAntialiasingSettingsChanged()
    {
        // On selects FXAA and off selects no antialiasing; the same mode goes to both layers so
        // the arms render like the world.
        PostProcessLayer.Antialiasing val = SettingsMenu.GetBoolSettingValue( SettingsOptions.Antialiasing ) ? PostProcessLayer.Antialiasing.FastApproximateAntialiasing : PostProcessLayer.Antialiasing.None;
        ppl.antialiasingMode = val;
        armPpl.antialiasingMode = val;
    }
}
