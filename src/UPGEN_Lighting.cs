/*
 * Registers a post-processing effect that runs before the stack. It renders by writing the
 * intensity into a property sheet, passing the camera and sheet properties to
 * UL_Renderer.SetupForCamera, then blitting source to destination with pass 0.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

[Serializable]
[PostProcess(typeof(UPGEN_Lighting_Renderer), PostProcessEvent.BeforeStack, "Custom/UPGEN Lighting", true)]
public sealed class UPGEN_Lighting : PostProcessEffectSettings
{
    [Range(0, 5), Tooltip("Global effect intensity.")]
    public FloatParameter intensity = new FloatParameter { value = 1 };

    public override bool IsEnabledAndSupported(PostProcessRenderContext context)
    {
        // At zero intensity the effect is skipped entirely instead of being rendered.
        return enabled.value && intensity.value > 0;
    }
}

public sealed class UPGEN_Lighting_Renderer : PostProcessEffectRenderer<UPGEN_Lighting>
{
    const string SHADER = "Hidden/Shader/UPGEN_Lighting";
    static Shader _shader;

    public override void Init()
    {
        base.Init();
        // The shader is cached in a static field, so the lookup by name runs only once for all
        // renderer instances.
        if (_shader == null) _shader = Shader.Find(SHADER);
    }

    public override void Render(PostProcessRenderContext context)
    {
        var sheet = context.propertySheets.Get(_shader);
        var cam = context.camera;

        sheet.properties.SetFloat(ShaderIDManager.Intensity, settings.intensity.value);

        UL_Renderer.SetupForCamera(
            cam,
            sheet.properties
        );

        RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0);
    }
}
