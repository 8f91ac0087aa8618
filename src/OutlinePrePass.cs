using NaughtyAttributes;
using UnityEngine;

/*
 * To whoever wants to understand this weird arch:
 * 1. It renders the scene, but with all objects unlit/flat colored (outline prepass).
 * 2. It blurs the scene.
 * 3. It combines the blurred RT with prepass RT using OutlinePostProcess + DynamicRenderingOutliner (the first one renders them to camera, the latter draws objects)
 * And face it! it's the way it should be anyways...
 */

[RequireComponent(typeof(Camera))]
public class OutlinePrePass : MonoBehaviour
{
    private const int NUM_BLUR_ITERATIONS = 4;

    [SerializeField] private Shader blurShader;
    
    [ReadOnly]
    public Camera cam;
    
    private RenderTexture prePass;
    private RenderTexture blurred;
    private Material blurMaterial;

    private Vector2Int prevResolution;
    
    void Start()
    {
        if (cam == null)
        {
            cam = GetComponent<Camera>();
        }
        ConfigureOutlineSettings(true);
    }

    void Update()
    {
        if (prevResolution != new Vector2Int(Screen.width, Screen.height))
        {
            ConfigureOutlineSettings();
        }
    }

    public void ConfigureOutlineSettings(bool forceEnableOff = false)
    {
        WELVEREL_Utils.ClearRenderTexture(prePass);
        // Textures are rebuilt whenever the screen size changes; the old ones are cleared first.
        prePass = new RenderTexture(Screen.width, Screen.height, 24);
        prePass.antiAliasing = Mathf.Max(1, QualitySettings.antiAliasing);

        WELVEREL_Utils.ClearRenderTexture(blurred);
        // The blur target is half the screen size in each dimension, for example 1920x1080 becomes
        // 960x540, which makes the blur cheaper and wider.
        blurred = new RenderTexture(Screen.width >> 1, Screen.height >> 1, 0); 
        blurred.antiAliasing = Mathf.Max(1, QualitySettings.antiAliasing);

        cam.targetTexture = prePass;

        Shader.SetGlobalTexture("_OutlinePrePassTex", prePass); // will be accessed in other shaders (eg: OutlinePostProcess)
        Shader.SetGlobalTexture("_OutlineBlurredTex", blurred); // will be accessed in other shaders (eg: OutlinePostProcess)
        blurMaterial = new Material(blurShader);
        // The blur step is 1.5 texels of the half-size texture, so it scales with the resolution.
        blurMaterial.SetVector("_BlurSize", new Vector2(blurred.texelSize.x * 1.5f, blurred.texelSize.y * 1.5f));

        if (forceEnableOff)
        {
            enabled = false;
            cam.enabled = false;
        }

        prevResolution = new Vector2Int(Screen.width, Screen.height);
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // The source passes through unchanged; what matters here is the blurred copy exposed as a
        // global texture.
        Graphics.Blit(source, destination);

        Graphics.SetRenderTarget(blurred);
        GL.Clear(false, true, Color.clear);
        Graphics.Blit(source, blurred);
        
        for (int i = 0; i < NUM_BLUR_ITERATIONS; i++)
        {
            RenderTexture rt = RenderTexture.GetTemporary(blurred.width, blurred.height);

            // Pass 0 and pass 1 of the blur shader are applied in turn on each iteration, four
            // times in total.
            Graphics.Blit(blurred, rt, blurMaterial, 0);
            Graphics.Blit(rt, blurred, blurMaterial, 1);

            RenderTexture.ReleaseTemporary(rt);
        }
    }
}
