using System;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// The attribute links these settings to the renderer below, runs it after the built-in stack and
/// allows it in the scene view.
/// </summary>
[Serializable]
[PostProcess(typeof(EraseModePostProcessPPSRenderer), PostProcessEvent.AfterStack, "EraseModePostProcess", true)]
public sealed class EraseModePostProcessPPSSettings : PostProcessEffectSettings
{
    [UnityEngine.Tooltip("Screen")] public TextureParameter _MainTex = new TextureParameter { };
    [UnityEngine.Tooltip("Speed")] public FloatParameter _Speed = new FloatParameter { value = -1f };
    [UnityEngine.Tooltip("Band Thickness")] public FloatParameter _BandThickness = new FloatParameter { value = 0.1361493f };
    [UnityEngine.Tooltip("Band Distance")] public FloatParameter _BandDistance = new FloatParameter { value = 0.44f };
    [UnityEngine.Tooltip("Distort Strength")] public FloatParameter _DistortStrength = new FloatParameter { value = 0.16f };
    [UnityEngine.Tooltip("Noise")] public TextureParameter _Noise = new TextureParameter { };
    [UnityEngine.Tooltip("Color")] public ColorParameter _Color = new ColorParameter { value = new UnityEngine.Color(1f, 0.4313832f, 0f, 1f) };
}

public sealed class EraseModePostProcessPPSRenderer : PostProcessEffectRenderer<EraseModePostProcessPPSSettings>
{
    public override void Render(PostProcessRenderContext context)
    {
        // The shader is looked up by name, so it must be included in the build.
        var sheet = context.propertySheets.Get(UnityEngine.Shader.Find("Erase Mode Post Process"));
        // Unassigned textures are skipped and not pushed to the sheet.
        if (settings._MainTex.value != null) sheet.properties.SetTexture("_MainTex", settings._MainTex);
        // Parameters convert implicitly to their current values.
        sheet.properties.SetFloat("_Speed", settings._Speed);
        sheet.properties.SetFloat("_BandThickness", settings._BandThickness);
        sheet.properties.SetFloat("_BandDistance", settings._BandDistance);
        sheet.properties.SetFloat("_DistortStrength", settings._DistortStrength);
        if (settings._Noise.value != null) sheet.properties.SetTexture("_Noise", settings._Noise);
        sheet.properties.SetColor("_Color", settings._Color);
        // Pass 0 draws the source into the destination with a single full-screen triangle.
        RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0);
    }
}
